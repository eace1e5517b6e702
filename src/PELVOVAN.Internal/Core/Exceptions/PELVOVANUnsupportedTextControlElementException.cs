/*
 * Exception for an unsupported text control element. It keeps the control type in a read-only
 * property.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANUnsupportedTextControlElementException : PELVOVANExceptionBase
    {
        private TextControlType controlType;

        public PELVOVANUnsupportedTextControlElementException(TextControlType controlType, string message)
            : base(message, null, false)
        {
            SetControlType(controlType);
        }

        /// <summary>
        /// With only a message, ControlType keeps its default value.
        /// </summary>
        internal PELVOVANUnsupportedTextControlElementException(string message) : base(message) { }

        public TextControlType ControlType
        {
            get { return this.controlType; }
        } private void SetControlType(TextControlType value) { controlType = value; }
    }
}
