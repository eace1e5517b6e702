using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
	/// <summary>
	/// Describes replacing a run of elements, starting at FirstElement and spanning
	/// CountOfElements, with ReplacementText.
	/// </summary>
	[DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
	public class Replacement
	{
		public Replacement()
		{
			/* leer */
		}


		#region properties

		[DataMember]
		public string ReplacementText { get; set; }

		/// <summary>
		/// Index of the first element replaced; unsigned, so it can never be negative.
		/// </summary>
		[DataMember]
		public uint FirstElement { get; set; }

		[DataMember]
		public uint CountOfElements { get; set; }

		[DataMember]
		public DisplayAttributes TextDisplayAttributes { get; set; }

		#endregion
	}
}
