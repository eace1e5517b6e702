using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
	/// <summary>
	/// Reports how a recording ended; Exception is set when the stop was caused by a failure.
	/// </summary>
	[DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
	internal class RecordingStoppedEventArgs : EventArgs
	{
		public RecordingStoppedEventArgs()
		{
			/* leer */
		}


		#region properties

		[DataMember]
		public Exception Exception { get; set; }

		[DataMember]
		public TimeSpan RecordingTime { get; set; }

		[DataMember]
		public long RecordedBytes { get; set; }

		#endregion
	}
}
