using System;
using System.Collections.Generic;
using PELVOVAN.ReportingInternal;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Asks the reporting controls to show a value on one of their items: the key names what is
    /// set (Constants.ReportingControlKeys), the value is what is shown.
    /// </summary>
    internal class SetControlItemValueEventArgs : EventArgs
    {
        public PELVOVAN.Reporting.ReportingControlItemTypes ReportingControlItemType { get; set; }

        public KeyValuePair<string, object> KeyValue { get; set; }
    }
}
