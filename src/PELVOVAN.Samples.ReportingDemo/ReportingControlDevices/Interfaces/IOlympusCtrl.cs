/*
 * Contract for a disposable device controller with a device count and two indicator flags.
 */
using System;

namespace ReportingControlDevices.Interfaces
{
    public partial interface IOlympusCtrl : IDisposable
    {
        int NumberOfDevices { get; set; }

        bool RecordingIndicator { get; set; }

        bool PlaybackIndicator { get; set; }
    }
}
