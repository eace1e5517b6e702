using System;
using System.Collections.Generic;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Stands for toolbar buttons integrated into the frame application (here the thumb buttons of
    /// the task bar): pressing one sends the matching control event to the engine.
    /// </summary>
    public class ReportingTaskbarExtension : IReportingControl
    {
        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState,
            List<ReportingControlItemTypes> itemsToDisable)
        {
        }

        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, object> item)
        {
        }

        /// <summary>Sends the press of the given button to the engine (record and play read the
        /// pressed state from the value).</summary>
        public void PressButton(ReportingControlItemTypes button)
        {
            var handler = ReportingControlEvent;
            if (handler != null)
            {
                handler(this, new ReportingControlEventArgs { Source = button, Value = ReportingControlItemStates.ToggleButtonPressed });
            }
        }

        /// <summary>Presses the stop button.</summary>
        public void Stop()
        {
            PressButton(ReportingControlItemTypes.StopButton);
        }
    }
}
