namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This class contains constants that are used in the Word helper class in order to recognise which type of error
    /// has occurred.
    /// </summary>
    public static class OfficeInteropConstants
    {
        #region Public Constants
        /// <summary>
        /// The edit to the selection could not be done, because this would have the effect that the selection function
        /// would return inconsistent results when it called the next time.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const int EDIT_NOT_ALLOWED_BECAUSE_SELECTION_IS_PROTECTED = -2146822164;

        /// <summary>
        /// The method or the property is not available because the object is disconnected or does not exist.
        /// </summary>
        public const int MethodOrPropertyNotAvailable = -2146823683;

        /// <summary>
        /// The specified object is not contained within this collection object.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const int REQUESTED_MEMBER_OF_THE_COLLECTION_DOES_NOT_EXIST = -2146822347;

        /// <summary>
        /// The password is incorrect.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const int THE_PASSWORD_IS_INCORRECT = -2146822803;

        /// <summary>
        /// This command is not available.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const int COMMAND_NOT_AVAILABLE = -2146823683;

        /// <summary>
        /// MK_E_UNAVAILABLE is returned by the ProgID or name used to connect to this object has not been registered.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const int MK_E_UNAVAILABLE = -2147221021;

        /// <summary>
        /// The document is already unprotected. Note that the errorcode is identical with the errorcode of not available members, but with an different substatus code.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const int DOCUMENT_ALREADY_UNPROTECTED = -2146823683;

        /// <summary>
        /// The RPC is Unavailable
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const long RPC_SRV_NOTAVAILABLE = -2147023174L;

        /// <summary>
        /// The object has been disconnected from the client but the server is still working.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "If we don't use them, then the readability is bad. We had to trade here between the easyness to read and understand the constant meaning and the so-called Naming rules of StyleCop, which are not always beneficial")]
        public const long RPC_E_DISCONNECTED = -2147549448L;

        /// <summary>
        /// The object has been deleted.
        /// </summary>
        public const int ErrorObjectDeleted = -2146822463;

        /// <summary>
        /// Error Property unavailable.
        /// </summary>
        public const int ErrorPropertyUnavailable = -2146822397;

        /// <summary>
        /// The property is unavailable because the document is protected.
        /// </summary>
        public const int ErrorPropertyUnavailableDueToProtection = -2146823683;

        /// <summary>
        /// The RPC server is unavailable.
        /// </summary>
        public const int RpcServerUnavailable = -2147023174;

        /// <summary>
        /// Object has been deleted.
        /// </summary>
        public const int ObjectHasBeenDeleted = -2146822463;

        /// <summary>
        /// Value is outside range.
        /// </summary>
        public const int ValueOutOfRange = -2146823680;

        /// <summary>
        /// The command failed.
        /// </summary>
        public const int CommandFailed = -2146824090;

        /// <summary>
        /// Cannot insert at this position.
        /// </summary>
        public const int CantInsertAtPosition = -2146822143;

        #endregion
    }
}
