using System;

namespace PELVOVAN.Internal.Core
{
	/// <summary>
	/// Carries the purpose of a recording that is about to start; not a data contract, so it is
	/// never serialized.
	/// </summary>
	internal class RecordingStartingEventArgs : EventArgs
	{
		public RecordingStartingEventArgs()
		{
			/* leer */
		}


		#region properties

		private RecordingPurpose purpose;
		public RecordingPurpose Purpose
		{
			get { return purpose; }
			set { purpose = value; }
		}

		#endregion
	}
}
