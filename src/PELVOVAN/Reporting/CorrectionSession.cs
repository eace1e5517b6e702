using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// A correction session: an existing speech document is opened, its audio played back and
    /// its text corrected. There is no recognizer and nothing is recorded.
    /// </summary>
    internal class CorrectionSession : Session
    {
        private bool isInitialized;

        public CorrectionSession(SoundControl soundControl)
            : base(SpeechDocumentEditReason.Correction, soundControl)
        {
            PELVOVANContainer.CurrentLog.Info("CorrectionSession Constructor");
        }

        public override bool IsFullyInitialized
        {
            get { return this.isInitialized; }
        }

        public override bool IsDictationActive
        {
            get { return false; }
        }

        internal override void HandleOpenDocument(SpeechDocumentCore speechDocument)
        {
            base.HandleOpenDocument(speechDocument);
            this.SpeechDocument.BeginEditing(this.RecognitionContextMetadata.AuthorName, this.RecognitionContextMetadata, this.EditReason, -1, -1);
        }

        protected override void HandleInitialize(string authorName, string reportingGroup)
        {
            this.RecognitionContextMetadata.AuthorName = authorName;
            this.RecognitionContextMetadata.ReportingGroupName = reportingGroup;
            this.isInitialized = true;
        }

        /// <summary>
        /// A correction session does not record.
        /// </summary>
        protected override bool HandleRecord()
        {
            throw new PELVOVANInternalErrorException("A correction session does not record.");
        }
    }
}
