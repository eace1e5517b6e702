using System;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Reporting.Exceptions
{
    /// <summary>
    /// An exception for a speech enabled UI element that cannot be bound or used; Reporting turns
    /// its reason into the public exception.
    /// </summary>
    [Serializable]
    internal class RSDKUIElementException : PELVOVANExceptionBase
    {
        internal enum UIElementExceptionReasons
        {
            Unknown,
            AlreadyBound,
            UnsupportedType,
            MissingName,
            SingleElementOnly,
            UnsupportedEditMode,
            WrongState,
            MixedEditorTypes,
            MECIsNotAllowedForWord,
            EmptyName,
            Duplicate,
            NotInitialized
        }

        /// <summary>
        /// Initialises a new instance for the UI element of the given type and name.
        /// </summary>
        internal RSDKUIElementException(Type uiElementType, string uiElementName, UIElementExceptionReasons reason)
            : base(string.Format("UI element {0} {1}: {2}", uiElementType, uiElementName, reason), null, true)
        {
            this.UIElementType = uiElementType;
            this.UIElementName = uiElementName;
            this.Reason = reason;
        }

        internal Type UIElementType { get; private set; }

        internal string UIElementName { get; private set; }

        internal UIElementExceptionReasons Reason { get; private set; }
    }
}
