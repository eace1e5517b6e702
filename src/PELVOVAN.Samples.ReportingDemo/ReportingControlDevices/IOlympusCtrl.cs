/*
 * Defines Olympus button identifiers and a disposable controller contract that raises button
 * events, holds a play-and-record toggle flag and takes interop button notifications.
 */
#region

using System;
using interop.OlyAudCom;

#endregion

namespace ReportingControlDevices
{
    /// <summary>
    /// Members take implicit values 0 to 10 in declared order.
    /// </summary>
    public enum OlympusEventId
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
    public partial interface IOlympusCtrl : IDisposable
    {
        event EventHandler<OlympusButtonEventArgs> OlympusButtonEvent;
        bool PlayAndRecordToggleModeOn { get; set; }
        void OnButtonNotify(oaButtonID buttonID, oaFunctionID functionID, oaButtonEvent buttonEvent);
    }
}
