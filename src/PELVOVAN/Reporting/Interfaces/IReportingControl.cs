/*
 * Defines a control that raises its own events, learns of reporting state changes and takes values
 * for single control items.
 */
using System;
using System.Collections.Generic;

namespace PELVOVAN.Reporting.Interfaces
{
    public interface IReportingControl
    {
        /// <summary>
        /// There is a reporting control event. <see cref="ReportingControlEventArgs"/>
        /// </summary>
        event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        /// <summary>
        /// Gets the old and new state together with the item types to disable.
        /// </summary>
        void ReportingStateChanged(ReportingStates oldState, ReportingStates newState,
            List<ReportingControlItemTypes> itemsToDisable);

        void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, object> item);
    }
}
