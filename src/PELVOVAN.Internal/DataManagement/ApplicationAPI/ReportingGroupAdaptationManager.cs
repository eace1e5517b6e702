using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using PELVOVAN.Internal.Common;

using PELVOVAN.Internal.Core;

using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.DataManagement.Collections;

using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using UnknownWord = PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
	class ReportingGroupAdaptationManager : AdaptationManager<ReportingGroupAdaptationJob>, IBackgroundJobManager<ReportingGroupAdaptationJob>, IReportingGroupAdaptationManager
	{
		public ReportingGroupAdaptationManager(PELVOVANDataSite clientSite, PELVOVANDataSite serverSite)
			:base(clientSite, serverSite)
		{
			// Initialize Adapters depending on the site...
			this.ClientTableAdapter = new ReportingGroupAdaptationAdapter(clientSite);

			if (serverSite != null)
			{
				this.ServerTableAdapter = new ReportingGroupAdaptationAdapter(serverSite);
			}
			else
			{
				PELVOVANContainer.CurrentLog.Debug("Did not create ServerAdapter due to null reference to ServerSite.");
			}
		}

		/// <summary>
		/// The method is used to submit the speech document to the reporting group adaptation queue
		/// </summary>
		/// <param name="doc">Speech document on which ReportingGroupAdaptation should be applied</param>
		/// <param name="collectData">True if data is to be stored in the queue (default: false).</param>
		/// <param name="accuracyLimitType">accuracy limit type</param>
		/// <returns>RGAJob</returns>
		public ReportingGroupAdaptationJob SubmitDocument(SpeechDocumentCore doc, bool collectData, bool accuracyLimitType)
		{
			// This is the job that is submitted to the adaptation queue
			ReportingGroupAdaptationJob newJob = new ReportingGroupAdaptationJob();

			newJob.CollectData = collectData;

			// get the adaptation type from speechdocument editinfo
			SpeechDocumentEditInfo editInfo = doc.Header.ModificationHistory.GetEditInfoForReportingGroupAdaptation(doc.Header.DocumentID);

			//if RGARequired is not previously logged then get the last Recognition or Training edit info
			if (editInfo == null)
			{
				editInfo = doc.Header.ModificationHistory.GetLastRecognitionOrTrainingSession();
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

			// And queue the Job...
			if (doc.Header.ModificationHistory.GetLastRecognitionOrTrainingSession() == null)
			{
				throw new PELVOVANDocumentIsNotAppropriateException(doc.Header.DocumentID, "The last recognition or training session entry is missing.");
			}

			// The lock needs to be freed before queuing the job
			if (editInfo.EditReason == SpeechDocumentEditReason.Training)
			{			
				doc.EndEditing(true, null); // so that components cease their work and we can stream everything
			}

			// Serialize the RSD document (due to the usage of compiled language information, this only works on the client) and queue the Job
			byte[] rsdBytes = doc.Serialize(true);
			SubmitJob(newJob, rsdBytes);

			return newJob;
		}

		public void SubmitUnknownWordDetectionResult(ReportingGroupAdaptationJob Job, IEnumerable<PELVOVAN.Internal.Core.DataTransferObjects.UnknownWordOccurrence> unknownWordOccurrences,
			SpeechDocumentCore doc, SpeechDocumentEditInfo edit, string fileName, bool uwDetectionAborted, out bool jobFinished)
		{
			var userId = Job.UserId;
			var jobId = Job.Id;
			var sdId = Job.SpeechDocumentId;
			var reportingGroupId = Job.ReportingGroupId;

			var transactionName = string.Format("RGA - adding UW that were found in job {0} for {1}", Job.Id, Job.SpeechDocumentId);
			using (PELVOVANDataSite.IDatabaseTransaction tx = ServerSite.CreateTransaction(transactionName, false))
			{
				// An aborted detection records no words but still stores the edit info and submits
				// the job result.
				if (!uwDetectionAborted)
				{
					foreach (var unknownWordOccurrence in unknownWordOccurrences)
					{
						// Eligibility is a flag set; a word is processed only when the Eligible
						// bit is set.
						if ((unknownWordOccurrence.Eligibility & UWEligibility.Eligible) != UWEligibility.Eligible)
						{
							PELVOVANContainer.CurrentLog.Info(String.Format("RGA - Skipping '{0}' in job {1} for {2}", unknownWordOccurrence.Grapheme, Job.Id, Job.SpeechDocumentId, unknownWordOccurrence.Eligibility));
							continue;
						}

						UnknownWord uw = ServerSite.UnknownWordAdapter.GetUnknownWord(reportingGroupId, unknownWordOccurrence.Grapheme);

						if (uw == null)
						{
							uw = new UnknownWord(unknownWordOccurrence.Grapheme);
							uw.ReportingGroupId = reportingGroupId;
							uw.Status = UnknownWordStatus.Detected;
							uw.IsValid = true;

							try
							{
								PELVOVANContainer.CurrentLog.Debug(string.Format("RGA - Inserting new UW {0} detected by {1} {2}", uw, jobId, sdId));
								// If the insert fails the word is still counted and updated below,
								// so uw.Id may not point to a stored row.
								ServerSite.UnknownWordAdapter.InsertObject(uw, false);
							}
							catch (Exception ex)
							{
								PELVOVANContainer.CurrentLog.Error(ex.Message);
							}
						}

						if (uw.Status != UnknownWordStatus.Ignore)
						{
							// A word previously added to the master and later removed by a user is
							// queued again as ToBeAdded.
							if (uw.Status == UnknownWordStatus.Added)
							{
								//if present set L&S as ToBeAdded
								PELVOVANContainer.CurrentLog.Debug(string.Format("RGA - setting status {0} to ToBeAdded, since it has been removed from master by a user...",unknownWordOccurrence));
								uw.Status = UnknownWordStatus.ToBeAdded;
							}

							// Count grows once per occurrence, so a word seen three times in one
							// document rises by three.
							uw.Count++;
							var now = DateTime.UtcNow;
							uw.LastTimeDetected = now;
							uw.LastStatusChange = now;
							var uwo = new SharedClasses.UnknownWordOccurrence
							{
								UnknownWordId = uw.Id, SpeechDocumentId = sdId, TextSurrounding = unknownWordOccurrence.TextSurrounding,
								TextPosition = unknownWordOccurrence.TextPosition, UserId = userId
							};
							PELVOVANContainer.CurrentLog.Debug(string.Format("RGA - creating new UWO {0}: job {1} sd {2} text [{3}] at index {4}", uw.Grapheme,
								jobId, sdId, uwo.TextSurrounding, uwo.TextPosition));
							try
							{
								ServerSite.UnknownWordOccurrenceAdapter.InsertObject(uwo, false);
							}
							catch (Exception ex)
							{
								PELVOVANContainer.CurrentLog.Error(String.Format("RGA - Could not create {0}!", uw.Grapheme), ex);
							}

							try
							{
								ServerSite.UnknownWordAdapter.UpdateObject(uw);
							}
							catch (Exception ex)
							{
								PELVOVANContainer.CurrentLog.Error(String.Format("RGA - Could not create {0}!", uw.Grapheme), ex);
							}
						}
					}
					// The unhandled count is recomputed after all inserts so the reporting group
					// figures read below reflect this job.
					ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(reportingGroupId);
				}

				var reportingGroup = ServerSite.ReportingGroupAdapter.GetObject(reportingGroupId);
				edit.UnhandledUnknownWordCount = reportingGroup.UnhandledUnknownWordCount;
				edit.AdaptedUnknownWordCount = reportingGroup.AddedUnknownWordCount;

				/* insert the UW Info for user log with eligibility status */
				UnknownWordInfoForSpeechDocumentEditInfo uwInfo;
				// Edit info gets one entry per distinct grapheme, including ineligible ones, so
				// UnknownWordsFoundInSD counts distinct words, not occurrences.
				foreach (var unknownWord in unknownWordOccurrences)
				{
					uwInfo = edit.UnknownWords.Find(tn => tn.Grapheme == unknownWord.Grapheme);
					bool wordIsNew = uwInfo == null;
					if (wordIsNew)
						edit.UnknownWords.Add(new UnknownWordInfoForSpeechDocumentEditInfo(unknownWord.Grapheme, unknownWord.Eligibility));
				}

				edit.UnknownWordsFoundInSD = edit.UnknownWords.Count;

				edit.EndDate = DateTime.UtcNow;

				doc.Header.ModificationHistory.Add(edit);
				// The result is submitted inside the transaction, so jobFinished is set before the
				// document file is written.
				SubmitResult(Job, uwDetectionAborted, out jobFinished);
				tx.Succeed();
			}

			if (jobFinished)
			{
				doc.Serialize(fileName, true, true);
			}
		}

		/// <summary>
		/// Gets a collection of unknown words that are flagged as ToBeAdded, they are the current 
		/// speaker's current unknown words available to be used to create ApplicationLexicon.
		/// </summary>
		/// <param name="count">Max number of unknown words</param>
		/// <param name="reportingGroupId">The reporting group id available for deploying apps lexicon</param>
		/// <param name="hasTimedOut">If the batch was timed out or if there are enough records</param>
		public UnknownWordCollection GetUnknownWordsToAdd(int count, long reportingGroupId, out bool hasTimedOut)
		{
			var unknownWordCollection = ServerSite.UnknownWordAdapter.GetUnknownWordsToAdd(reportingGroupId, count);
			// A full batch of exactly count rows sets hasTimedOut to true, signalling more words
			// may remain; this is checked before ineligible words are removed, so the returned
			// collection can be smaller.
			hasTimedOut = unknownWordCollection.Count == count ? true : false;

			// Check for UW which should not be in ToBeAdded state
			var uwToRemove = unknownWordCollection.FindAll(uw => AdaptationContext.WordEligibilityForAdding(uw.Grapheme) != UWEligibility.Eligible);

			if (uwToRemove.Count > 0)
			{
				PELVOVANContainer.CurrentLog.Warn("UW found which are not supposed to be in ToBeAdded status. Fixing up...");
				foreach( UnknownWord uw in uwToRemove)
				{
					unknownWordCollection.Remove(uw);
					try
					{
						ServerSite.UnknownWordAdapter.RemoveObject(uw.Id);
						PELVOVANContainer.CurrentLog.Warn(string.Format("RGA - removing UW '{0}'.", uw.Grapheme));
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Error(string.Format("RGA - could not remove UW '{0}'.", uw.Grapheme), ex);
					}
				}
			}

			PELVOVANContainer.CurrentLog.Debug(String.Format("RGA - returning {0} unknown words to add (except for those to be ignored)", unknownWordCollection.Count));
			return unknownWordCollection;
		}

		/// <summary>
		/// Gets a collection of unknown words that are flagged as ok, pending or be added, they are the 
		/// unknown words available to be used to create all the phonetic descriptions (including new set of unknown words to add) 
		/// across all users for a particular Reporting Group ID.
		/// </summary>
		/// <param name="reportingGroupId">The reporting group id available for deploying apps lexicon</param>
		/// <returns>UnknownWordCollection</returns>
		public UnknownWordCollection GetUnknownWordsForPhoneticTranscription(long reportingGroupId)
		{
			UnknownWordCollection unknownWordCollection;
			unknownWordCollection = ServerSite.UnknownWordAdapter.GetUnknownWordsForPhoneticTranscription(reportingGroupId);

			PELVOVANContainer.CurrentLog.Debug(String.Format("RGA - returning {0} unknown words to add (except for those to be ignored)", unknownWordCollection.Count));
			return unknownWordCollection;
		}

		/// <summary>
		/// Checks if the generation of application lexicon is required or not.
		/// If we have no phonetics and no new UWs or adaptation jobs in progress the method after returns false.
		/// </summary>
		/// <param name="reportingGroupId">The id of reporting group.</param>
		/// <returns>true if generation is required; otherwise false.</returns>
		public bool AppLexGenerationIsNecessary(long reportingGroupId)
		{
			var uwCount = ServerSite.UnknownWordAdapter.GetCountOfUnknownWordsToAdd(reportingGroupId);
			var jobCount = ServerSite.ReportingGroupAdaptationAdapter.GetObjectCount(reportingGroupId, JobStatus.Pending);

			// Either pending words to add or pending adaptation jobs make generation necessary;
			// both zero returns false.
			return uwCount + jobCount > 0;
		}

		/// <summary>
		/// Gets a collection of unknown words that are flagged as ok, pending or be added, they are the 
		/// unknown words available to be used to create an application lexicon across all users for a 
		/// particular Reporting Group ID.
		/// </summary>
		/// <param name="reportingGroupId">The reporting group id available for deploying apps lexicon</param>
		/// <returns>UnknownWordCollection</returns>
		public UnknownWordCollection GetUnknownWordsForAppLexGeneration(long reportingGroupId)
		{
			UnknownWordCollection unknownWordCollection;
			unknownWordCollection = ServerSite.UnknownWordAdapter.GetUnknownWordsForAppLexGeneration(reportingGroupId);

			PELVOVANContainer.CurrentLog.Debug(String.Format("RGA - returning {0} unknown words to add (except for those to be ignored)", unknownWordCollection.Count));

			return unknownWordCollection;
		}

		/// <summary>
		/// Update the method status of the unknown word record.
		/// </summary>
		/// <param name="unknownWord">UnknownWord for which the status is to be changed to Added</param>
		public void MarkUWAsAdded(UnknownWord unknownWord)
		{
			AppDataAccess.ServerSite.UnknownWordAdapter.UpdateStatus(unknownWord, UnknownWordStatus.Added);
		}

		/// <summary>
		/// Update the method status of the unknown word record.
		/// </summary>
		/// <param name="unknownWord">UnknownWord for which the status is to be changed to Ignore</param>
		public void MarkUWAsIgnored(UnknownWord unknownWord)
		{
			AppDataAccess.ServerSite.UnknownWordAdapter.UpdateStatus(unknownWord, UnknownWordStatus.Ignore);
		}

		/// <summary>
		/// Used when called from uwds, when a UnknownWordAdded metalignfile couldn't have been distributed. 
		/// </summary>
		/// <param name="unknownWord">UnknownWord for which the status is to be changed to Detected</param>
		public void MarkUWAsDetected(UnknownWord unknownWord)
		{
			AppDataAccess.ServerSite.UnknownWordAdapter.UpdateStatus(unknownWord, UnknownWordStatus.Detected);
		}

		public void DeleteUnknownWordFromDB(UnknownWord unknownWord)
		{
			// Words already in Added state are refused, since deleting them would hide that they
			// are in the lexicon.
			if (unknownWord.Status == UnknownWordStatus.Added)
			{
				throw new InvalidOperationException(string.Format("Cannot remove UW with status {0}", unknownWord.Status));
			}

			// Occurrences are removed before the word itself and the unhandled count is refreshed
			// in between; a failed word removal throws after those steps have already run.
			AppDataAccess.ServerSite.UnknownWordOccurrenceAdapter.RemoveOccurrences(unknownWord.Id);
			AppDataAccess.ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(unknownWord.ReportingGroupId);
			bool success = AppDataAccess.ServerSite.UnknownWordAdapter.RemoveObject(unknownWord.Id);

			if (! success)
			{
				throw new Exception(string.Format("Could not delete UW '{0}'", unknownWord.Grapheme));
			}
		}

		public void SetFinished(ReportingGroupAdaptationJob job, bool jobHasTimedOut,out bool jobFinished)
		{
			SubmitResult(job, jobHasTimedOut, out jobFinished);
		}

		public void CollectDataRGA(ReportingGroupAdaptationJob job, string sdFilePath)
		{
			CollectData(job, sdFilePath);
		}
		
		public void DeleteJobRGA(ReportingGroupAdaptationJob job)
		{
			DeleteJob(job);
		}
	}
}
