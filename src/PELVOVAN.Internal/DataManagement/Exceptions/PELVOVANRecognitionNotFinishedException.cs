/*
 * Reports that speech recognition has not yet finished for a document, and keeps the document's
 * Guid in SpeechDocumentId. The Guid goes into the message and is written and read back under the
 * SpeechDocumentId key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANRecognitionNotFinishedException : PELVOVANExceptionBase
    {
        private Guid documentId;

        /// <summary>
        /// String concatenation calls the Guid's ToString, which gives the same hyphenated form as
        /// String.Format.
        /// </summary>
        public PELVOVANRecognitionNotFinishedException(Guid documentId)
            : base("Recognition not yet finished for the SpeechDocument with Id: " + documentId, null, true)
        {
            SpeechDocumentId = documentId;
        }

        internal PELVOVANRecognitionNotFinishedException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANRecognitionNotFinishedException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            // Unboxes the Guid stored by GetObjectData, so the key here must match exactly.
            SpeechDocumentId = (Guid)info.GetValue("SpeechDocumentId", typeof(Guid));
        }

        public Guid SpeechDocumentId
        {
            get { return documentId; }
            private set { documentId = value; }
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("SpeechDocumentId", SpeechDocumentId);
        }
    }
}
