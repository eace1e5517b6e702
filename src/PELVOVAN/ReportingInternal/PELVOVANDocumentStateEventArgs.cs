/*
 * Event arguments that carry one DocumentStates value through a settable State property. The
 * parameterless constructor leaves State at the enum's default until a caller assigns it.
 */
using System;

namespace PELVOVAN.ReportingInternal
{
    internal class PELVOVANDocumentStateEventArgs : EventArgs
    {
        #region Private Variables
        private DocumentStates _state;
        #endregion

        #region Constructors
        public PELVOVANDocumentStateEventArgs()
        {
        }
        #endregion

        #region Public Properties
        public DocumentStates State
        {
            get { return _state; }
            set { _state = value; }
        }
        #endregion

    }
}
