/*
 * Reports that a speech document Guid was not found in the data layer, and keeps that Guid in
 * SpeechDocumentId. String.Format places the Guid in the message, and it round-trips through
 * serialization under the SpeechDocumentId key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANDocumentNotFoundException : PELVOVANExceptionBase
    {
        private Guid documentId;

        /// <summary>
        /// String.Format renders the Guid in its default hyphenated form of 32 hex digits, so the
        /// message can be matched against logged Ids.
        /// </summary>
        public PELVOVANDocumentNotFoundException(Guid documentId)
            : base(String.Format("The Json Document with Id: {0} was not found in the Data Layer", documentId), null, true)
        {
            SpeechDocumentId = documentId;
        }

        internal PELVOVANDocumentNotFoundException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANDocumentNotFoundException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            // This key name must stay identical to the one used in GetObjectData below.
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
