/*
 * Exposes the data collection store of the central repository: it lists the speech document IDs of
 * the stored records, downloads one document's content into a SpeechDocument, and deletes the job
 * behind a document. Each data call runs as a lambda inside
 * ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping, with results passed out through
 * captured locals. The enabled flag bypasses the data API and reads or writes SystemConfiguration
 * directly.
 */
using PELVOVAN.CentralRepository.Interfaces;
using System;
using System.Collections.Generic;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Linq;
using PELVOVAN.Exceptions;

namespace PELVOVAN.CentralRepository
{
    internal class DataCollectionAdministrationInternal : AdministrationInternal, Interfaces.IDataCollection
    {
        private readonly PELVOVAN.Internal.DataManagement.ManagementAPI.IDataCollection dataCollection;

        internal DataCollectionAdministrationInternal(PELVOVAN.Internal.DataManagement.ManagementAPI.IDataCollection dataCollection, User myself) : base(myself)
        {
            this.dataCollection = dataCollection;
        }

        public bool IsDataCollectionEnabled
        {
            get
            {
               PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Get IsDataCollectionEnabled.");
               // Neither getter nor setter runs inside the ManagementApiCheck wrapper or uses the
               // data collection API.
               return SystemConfiguration.DataCollectionEnabled;
            }

            set
            {
                PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"Setting DataCollectionEnabled to {value}.");
                SystemConfiguration.SetDataCollectionEnabled(value);
            }
        }

        public List<Guid> GetItems()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"GetItem.");

            // Assigned only inside the lambda; it stays null if the wrapped call does not reach
            // the assignment.
            List<Guid> result = null;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                var data = dataCollection.GetRecords();

                // Only the SpeechDocumentId of each record is returned, in the order the data API
                // delivers them.
                result = data.Select(x => x.SpeechDocumentId).ToList();
            }, "GetItems");

            return result;
        }

        public PELVOVAN.Reporting.SpeechDocument Retrieve(Guid documentID)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"GetItem with documentID {documentID}.");

            bool result = false;
            PELVOVAN.Reporting.SpeechDocument resultDocument = null;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                var job = dataCollection.GetJobForDocument(documentID);

                if (job == null)
                {
                    // A missing job is reported as an exception, which is distinct from a failed
                    // download, which yields null.
                    throw new PELVOVANDocumentNotFoundException($"The requested document '{documentID}' was not found within the backend.");
                }

                byte[] content = null;
                // The download reports success by its return value; on false no SpeechDocument is
                // built and Retrieve returns null.
                result = dataCollection.DownloadFileContent(job, out content);

                resultDocument = result ? new PELVOVAN.Reporting.SpeechDocument(content) : null;
            }, "Retrieve");

            return result == false ? null : resultDocument;
        }

        public void Delete(Guid documentId)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"DeleteDocumentCollectionData for {documentId}");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                var job = dataCollection.GetJobForDocument(documentId);

                if (job == null)
                {
                    throw new PELVOVANDocumentNotFoundException($"The requested document '{documentId}' was not found within the backend.");
                }

                // The document is looked up by its job, and the job as a whole is what gets
                // removed.
                dataCollection.Remove(job);
            }, "Delete");
        }
    }
}
