using System;

using PELVOVAN.Internal.Common;

using PELVOVAN.Internal.Core;

using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
	/// <summary>
	/// The acoustic adaptation queue: speech documents submitted to adapt the acoustic model of
	/// their author (see ReportingGroupAdaptationManager for the reporting group queue).
	/// </summary>
	class AcousticAdaptationManager : AdaptationManager<AcousticAdaptationJob>, IBackgroundJobManager<AcousticAdaptationJob>
	{
		private readonly SapiManagement sapiManagement;

		public AcousticAdaptationManager(PELVOVANDataSite clientSite, PELVOVANDataSite serverSite, SapiManagement sapiManagement)
			: base(clientSite, serverSite)
		{
			this.sapiManagement = sapiManagement;

			// Initialize Adapters depending on the site...
			this.ClientTableAdapter = new AcousticAdaptationAdapter(clientSite);

			if (serverSite != null)
			{
				this.ServerTableAdapter = new AcousticAdaptationAdapter(serverSite);
			}
			else
			{
				PELVOVANContainer.CurrentLog.Debug("Did not create ServerAdapter due to null reference to ServerSite.");
			}
		}

		/// <summary>
		/// The method is used to submit the speech document to the acoustic adaptation queue
		/// </summary>
		/// <param name="doc">Speech document on which AcousticAdaptation should be applied</param>
		/// <param name="collectData">True if data is to be stored in the queue.</param>
		/// <param name="accuracyLimitType">accuracy limit type</param>
		/// <returns>the queued job</returns>
		public AcousticAdaptationJob SubmitDocument(SpeechDocumentCore doc, bool collectData, bool accuracyLimitType)
		{
			AcousticAdaptationJob newJob = new AcousticAdaptationJob();

			newJob.CollectData = collectData;

			// The session of the first author that the acoustic model is adapted with
			SpeechDocumentEditInfo editInfo = doc.Header.ModificationHistory.GetEditInfoForAcousticAdaptation();
			if (editInfo == null)
			{
				throw new PELVOVANDocumentIsNotAppropriateException(doc.Header.DocumentID, "No recognition or training session of the first author is suitable for acoustic adaptation.");
			}

			try
			{
				this.FillMetaData(newJob, doc, editInfo, accuracyLimitType, this.ServerSite);
			}
			catch (System.Data.SqlClient.SqlException ex)
			{
				PELVOVANContainer.CurrentLog.Warn(string.Format("Could not connect to SQL Server ({0}). GetJobMetadata will be called on the client...", ex));
				this.FillMetaData(newJob, doc, editInfo, accuracyLimitType, this.ClientSite);
			}

			// The lock needs to be freed before queuing the job
			if (editInfo.EditReason == SpeechDocumentEditReason.Training)
			{
				doc.EndEditing(true, null);
			}

			byte[] rsdBytes = doc.Serialize(true);
			SubmitJob(newJob, rsdBytes);

			return newJob;
		}
	}
}
