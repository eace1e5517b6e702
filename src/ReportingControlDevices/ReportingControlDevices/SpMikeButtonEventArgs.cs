using System;

namespace ReportingControlDevices
{
    /// <summary>
	/// A structure to carry the arguments of the key pressed event sent to Zentevik SpeechMike client.
	/// </summary>
    public class SpMikeButtonEventArgs : EventArgs {
		public SpMikeEventId EventId { get; set; }		
	}
}
