/*
 * Reports a speech document, identified by a Guid, whose content was found inappropriate, and
 * carries that Id in SpeechDocumentId. The caller supplies the reason text, which is appended to
 * the message. Only the Id is serialized beyond the base data.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANDocumentIsNotAppropriateException : PELVOVANExceptionBase
    {
        private Guid documentId;

        /// <summary>
        /// inappropriateAmount follows the words has an, so a value such as invalid word count
        /// gives ... has an invalid word count. The caller's text therefore has to read on
        /// naturally from an.
        /// </summary>
        public PELVOVANDocumentIsNotAppropriateException(Guid documentId, string inappropriateAmount)
            : base(String.Format("The Json Document with Id: {0} has an {1}", documentId,inappropriateAmount), null, true)
        {
            SpeechDocumentId = documentId;
        }

        internal PELVOVANDocumentIsNotAppropriateException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANDocumentIsNotAppropriateException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            // The cast to Guid unboxes the value that GetObjectData wrote under this same key.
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
