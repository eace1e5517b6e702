/*
 * Event arguments that pair the reporting control item type named in Source with an untyped Value.
 * Both are settable, Value stays null until assigned, and handlers cast it themselves.
 */
using System;
using PELVOVAN.ReportingInternal;

namespace PELVOVAN.ReportingInternal
{
    internal class ReportingControlEventArgs : EventArgs
    {
        private PELVOVAN.Reporting.ReportingControlItemTypes _source;

        private object _value;

        public ReportingControlEventArgs()
        {
        }

        public PELVOVAN.Reporting.ReportingControlItemTypes Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
