using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
	/// <summary>
	/// Serialized as a WCF data contract; only members marked DataMember cross the wire, so new
	/// state needs the attribute.
	/// </summary>
	[DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
	public class RecognizerStateChangeEventArgs : System.EventArgs
	{
		/// <summary>
		/// Parameterless constructor is kept for serializers and event raisers.
		/// </summary>
		public RecognizerStateChangeEventArgs()
		{
			/* leer */
		}


		#region properties

		[DataMember]
		public bool Active { get; set; }

		#endregion


		public override string ToString()
		{
			return
				string.Format(
					"{0}, Active: {1}"
					, base.ToString()
					, Active
				);
		}
	}
}
