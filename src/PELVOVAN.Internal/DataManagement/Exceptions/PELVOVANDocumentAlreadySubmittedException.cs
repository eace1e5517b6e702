/*
 * Signals either that a speech document job was submitted again or that its processing is already
 * done, and keeps the job in SubmittedJob. Two public constructors choose between these two
 * messages. Both read job.SpeechDocumentId, and the first also names the job's runtime type. The
 * job is written and read back under the SubmittedJob key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANDocumentAlreadySubmittedException : PELVOVANExceptionBase
    {
        private DocumentProcessingJob submittedJob;

        /// <summary>
        /// Used when trying to submit a SpeechDocument again
        /// </summary>
        public PELVOVANDocumentAlreadySubmittedException(DocumentProcessingJob job)
            :base(String.Format("SpeechDocument with Id: {0} has already been submitted to {1}",job.SpeechDocumentId,job.GetType().Name), null, true)
        {
            SubmittedJob = job;
        }
        /// <summary>
        /// Used when processing on this document has already been done
        /// </summary>
        public PELVOVANDocumentAlreadySubmittedException(DocumentProcessingJob job,CollectedData collectedData)
            : base(String.Format("Processing for the SpeechDocument with Id: {0} has already been done. Please submit the SpeechDocument for reprocessing.", job.SpeechDocumentId), null, true)
        {
            SubmittedJob = job;
        }

        internal PELVOVANDocumentAlreadySubmittedException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        protected PELVOVANDocumentAlreadySubmittedException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            // Casts whatever was stored under SubmittedJob. GetObjectData must keep writing that
            // key, or this read throws SerializationException.
            SubmittedJob = (DocumentProcessingJob)info.GetValue("SubmittedJob", typeof(DocumentProcessingJob));
        }

        public DocumentProcessingJob SubmittedJob
        {
            get { return submittedJob; }
            private set { submittedJob = value; }
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("SubmittedJob", SubmittedJob);
        }
    }
}
