/*
 * Defines SpeechMike button identifiers and a disposable controller contract that raises button
 * events, holds a play-and-record toggle flag and takes device events.
 */
#region

using System;

#endregion

namespace ReportingControlDevices
{
    /// <summary>
    /// Same member order as the Olympus enum, so each matching button shares its value from 0 to
    /// 10.
    /// </summary>
    public enum SpMikeEventId
    {
        Record,
        Play,
        FastForward,
        FastRewind,
        Stop,
        EOL,
        F1,
        F2,
        F3,
        F4,
        InsOvr
    }
}

namespace ReportingControlDevices.Interfaces
{
    public interface ISpeechMikeCtrl : IDisposable
    {
        event EventHandler<SpMikeButtonEventArgs> SpMikeButtonEvent;
        bool PlayAndRecordToggleModeOn { get; set; }
        void SpMikeSpmEventButton(int deviceId, OBTAFEN.SpMikeCtrl.spmControlDeviceEvent eventId);
    }
}
