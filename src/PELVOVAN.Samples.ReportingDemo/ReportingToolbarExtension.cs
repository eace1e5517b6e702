using System;
using System.Collections.Generic;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// A reporting control without a surface of its own: it follows the audio position and length
    /// the engine reports for the seek bar, and lets the demo's menus send control events (stop,
    /// audio cut) to the engine as a toolbar button would.
    /// </summary>
    public class ReportingToolbarExtension : IReportingControl
    {
        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        /// <summary>Current audio position in ms, as last reported by the engine.</summary>
        public long AudioPosition { get; private set; }

        /// <summary>Audio length in ms, as last reported by the engine.</summary>
        public long AudioLength { get; private set; }

        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState,
            List<ReportingControlItemTypes> itemsToDisable)
        {
        }

        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, object> item)
        {
            if (controlType != ReportingControlItemTypes.AudioPositionIndicator)
                return;

            switch (item.Key)
            {
                case "position":
                    AudioPosition = Convert.ToInt64(item.Value);
                    break;
                case "length":
                    AudioLength = Convert.ToInt64(item.Value);
                    break;
            }
        }

        /// <summary>Sends a control event with the given source and value to the engine.</summary>
        public void RaiseReportingControlEvent(ReportingControlItemTypes source, object value)
        {
            var handler = ReportingControlEvent;
            if (handler != null)
            {
                handler(this, new ReportingControlEventArgs { Source = source, Value = value });
            }
        }

        /// <summary>Stops recording or playback, as the stop button does.</summary>
        public void Stop()
        {
            RaiseReportingControlEvent(ReportingControlItemTypes.StopButton, null);
        }
    }
}
