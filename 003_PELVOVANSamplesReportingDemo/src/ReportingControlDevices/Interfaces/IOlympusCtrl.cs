using System;

namespace ReportingControlDevices.Interfaces
{
    /// <summary>
    /// Disposing an implementation terminates its device manager session.
    /// </summary>
    public interface IOlympusCtrl : IDisposable
    {
        bool PlayAndRecordToggleModeOn { get; set; }

        int NumberOfDevices { get; set; }

        bool RecordingIndicator { get; set; }

        bool PlaybackIndicator { get; set; }
    }
}
