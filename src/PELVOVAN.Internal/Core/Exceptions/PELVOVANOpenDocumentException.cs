/*
 * Exception raised when a document cannot be opened. It carries a PELVOVANOpenDocumentError reason
 * that every constructor sets, explicitly or as Unknown. The reason is written under the key
 * "Reason" and read back by the protected constructor, so it survives serialization.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANOpenDocumentException : PELVOVANExceptionBase
    {
        public enum PELVOVANOpenDocumentError
        {
            /// <summary>
            /// Unknown is the first member and so the enum's default value 0; a reason field that
            /// is never set also reads as Unknown.
            /// </summary>
            Unknown,
            /// <summary>
            /// UI element that was selected or passed in via #SetAsActiveDocument is missing
            /// </summary>
            MissingUiElement,
            PrerequisitesNotFulfilled,
            /// <summary>
            /// Windows UI does not support the editor type
            /// </summary>
            InvalidEditorType,
            PELVOVANElementsAreUnBound,
            ControlsNotBound,
            BindUIElementsFailed,
            TextControlApplicationFailed,
            DataFormatNotSupported,
            UIElementCountMismatch,
            UIElementNameMismatch,
            UIElementTypeMismatch
        }

        private PELVOVANOpenDocumentError reason;
        /// <summary>
        /// The reason defaults to Unknown when it is left out.
        /// </summary>
        public PELVOVANOpenDocumentException(string message, PELVOVANOpenDocumentError reason = PELVOVANOpenDocumentError.Unknown)
            : base(message)
        {
            this.SetReason(reason);
        }

        /// <summary>
        /// With an inner exception but no reason, the reason is Unknown.
        /// </summary>
        public PELVOVANOpenDocumentException(string message, System.Exception innerException)
            : base(message, innerException)
        {
            this.SetReason(PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.Unknown);
        }

        public PELVOVANOpenDocumentException(string message, PELVOVANOpenDocumentException.PELVOVANOpenDocumentError reason, Exception innerException) : base(message, innerException)
        {
            this.SetReason(reason);
        }

        /// <summary>
        /// A call with only a message binds to this constructor rather than the one with an
        /// optional reason, because overload resolution prefers a match without omitted optional
        /// parameters. The reason stays at its default, Unknown, in both cases.
        /// </summary>
        internal PELVOVANOpenDocumentException(string message) : base(message) { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANOpenDocumentException(SerializationInfo info, StreamingContext context): base(info, context)
        {
            // The key must match the one written in GetObjectData.
            this.SetReason((PELVOVANOpenDocumentException.PELVOVANOpenDocumentError)info.GetValue("Reason", typeof(PELVOVANOpenDocumentException.PELVOVANOpenDocumentError)));
        }

        public PELVOVANOpenDocumentException.PELVOVANOpenDocumentError Reason
        {
            get { return this.reason; }
        } private void SetReason(PELVOVANOpenDocumentException.PELVOVANOpenDocumentError value) { reason = value; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Reason", this.Reason);
        }
    }
}
