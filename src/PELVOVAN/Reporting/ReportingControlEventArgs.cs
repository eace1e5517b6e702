/*
 * Carries the payload of a control event: Source names the control item that raised it, and Value
 * holds an untyped value whose type the receiver has to know. Both are freely settable.
 */
namespace PELVOVAN.Reporting
{
    using System;
    
    public sealed class ReportingControlEventArgs : EventArgs
    {
        #region Fields

        /// <summary>The source</summary>
        private ReportingControlItemTypes _source;

        /// <summary>The value</summary>
        private object _value;

        #endregion

        #region Properties

        /// <summary>Source of the event</summary>
        public ReportingControlItemTypes Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>The value of the event</summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion
    }
}
