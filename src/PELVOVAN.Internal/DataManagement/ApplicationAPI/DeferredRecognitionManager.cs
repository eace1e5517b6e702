using PELVOVAN.Internal.Core;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Tables;


namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// Class for interface of the deferres recognition manager, enables to submit document for deferred recognition and to submit results of such recognition.
    /// </summary>
    internal class DeferredRecognitionManager : BackgroundJobManager<DeferredRecognitionJob>, IBackgroundJobManager<DeferredRecognitionJob>, IDeferredRecognitionManager
    {
        #region EXTERNAL_API
        public DeferredRecognitionManager(PELVOVANDataSite clientDataSite, PELVOVANDataSite serverDataSite)
            : base(clientDataSite, serverDataSite)
        {
            ClientTableAdapter = new DeferredRecognitionAdapter(clientDataSite);

            // Without a server data site no server adapter is created, so the job only has the
            // client adapter to work with.
            if (serverDataSite != null)
                ServerTableAdapter = new DeferredRecognitionAdapter(serverDataSite);
            else
                PELVOVANContainer.CurrentLog.Debug("Server data site not available.");
        }

        /// <summary>
        /// Submit document for the deferred recognition, returns job's data structure.
        /// </summary>
        /// <param name="document">Document for deferred recognition</param>
        /// <param name="priority">Job's priority</param>
        /// <param name="integrationString">String value defined by the client intended for filtering of deferred recognition queue</param>
        /// <param name="autoRetrieve">Value determines whether the result of recognition should be automatically retrieved to the client's server database or not</param>
        /// <returns>Job's data structure</returns>
        public DeferredRecognitionJob SubmitSpeechDocument(SpeechDocumentCore document, int priority, string integrationString, bool autoRetrieve)
        {
            // check whether the document is appropriate for deferred recognition
            if (!document.Header.ModificationHistory.IsAppropriateForDeferredRecognition())
                throw new PELVOVANDocumentIsNotAppropriateException(document.Header.DocumentID, "The document is not appropriate for deferred recognition.");

            var job = new DeferredRecognitionJob();
            // Metadata comes from the current entry of the modification history, the same entry
            // whose audio length is checked below.
            FillMetaData(job, document, document.Header.ModificationHistory.Current, autoRetrieve, ClientSite);
            job.Priority = priority;
            job.IntegrationDefinedString = integrationString;
            // The audio length check runs after the metadata is filled but before anything is
            // serialized or submitted, so a document with zero or negative audio length is
            // rejected without a job being queued.
            if (document.Header.ModificationHistory.Current.AudioLength <= 0)
                throw new PELVOVANDocumentIsNotAppropriateException(document.Header.DocumentID, "The document is not appropriate for deferred recognition.");

            // The whole document is serialized and handed to the base class together with the job;
            // the returned job carries the priority and integration string set above.
            var bytes = document.Serialize(true);
            SubmitJob(job, bytes);
            return job;
        }
        /// <summary>
        /// Submit result of previously submitted job with speech document for deferred recognition.
        /// </summary>
        /// <param name="job">Job to which the result belongs</param>
        /// <param name="bytes">Serialized result of the job in the form of speech document stored in the SpeechDocumentCore structure</param>
        public void SubmitRecognitionResult(DeferredRecognitionJob job, byte[] bytes)
        {
            // No validation happens here; the job and result bytes go straight to the base class.
            SubmitResult(job, bytes);
        }
        #endregion
    }
}
