using PELVOVAN.CentralRepository;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.ExceptionServices;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
     /// <summary>
     /// Defines interface of the object that provides methods to manage the background jobs (e.g. executed by the Audio Processing Service).
     /// </summary>
     /// <typeparam name="TJob">Type of the job to manage.</typeparam>
     internal abstract class BackgroundJobManager<TJob> : AppDataProvider, IBackgroundJobManager<TJob>
          where TJob : DocumentProcessingJob
     {
          /// <summary>
          /// Start of the names of the temporary files and file sets of a job.
          /// </summary>
          private const string TempDirectoryPrefix = "Job_";

          /// <summary>
          /// Initializes a new instance of the job manager connected to the client and the server.
          /// </summary>
          protected internal BackgroundJobManager(PELVOVANDataSite clientSite, PELVOVANDataSite serverSite) : base(clientSite)
          {
               this.ServerSite = serverSite;
          }

          /// <summary>
          /// Gets information about the current cluster node.
          /// </summary>
          public BackendNode CurrentNode
          {
               get
               {
                    if (currentNode == null)
                    {
                         currentNode = this.ServerSite.BackendNodeAdapter.GetCurrentNode();
                    }

                    return currentNode;
               }
          }

          /// <summary>
          /// Gets the server that the job manager is connected to.
          /// </summary>
          protected PELVOVANDataSite ServerSite { get; }

          /// <summary>
          /// Gets or sets the adapter of the jobs table on the client.
          /// </summary>
          protected DocumentProcessingJobAdapter<TJob> ClientTableAdapter { get; set; }

          /// <summary>
          /// Gets or sets the adapter of the jobs table on the server.
          /// </summary>
          protected DocumentProcessingJobAdapter<TJob> ServerTableAdapter { get; set; }

          /// <summary>
          /// Gets the queue of jobs.
          /// </summary>
          /// <returns>Jobs found in the queue.</returns>
          public virtual UniqueObjectCollection<TJob, long> GetJobs()
          {
               return ServerTableAdapter.GetObjects();
          }

          /// <summary>
          /// Gets specified kind of jobs from the queue.
          /// </summary>
          /// <param name="status">Job status.</param>
          /// <param name="takeCount">Max number of jobs to get.</param>
          /// <param name="minId">Minimum job ID.</param>
          /// <returns>Jobs found in the queue.</returns>
          public virtual UniqueObjectCollection<TJob, long> GetJobs(JobStatus status, int takeCount, long minId)
          {
               return ServerTableAdapter.GetObjects(status, minId, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, takeCount);
          }

          /// <summary>
          /// Gets specified kind of jobs older than X minutes, from the queue.
          /// </summary>
          /// <param name="status">Job status.</param>
          /// <param name="minutes">Current timestamp allowed duration between timestamp update.</param>
          public UniqueObjectCollection<TJob, long> GetJobsForRecovery(JobStatus status, int minutes)
          {
               // The cutoff is the current UTC time minus the given minutes, so minutes = 30 at
               // 12:00 selects jobs with the given status whose timestamp is before 11:30.
               return ServerTableAdapter.GetObjectsForRecovery(status, DateTime.UtcNow.AddMinutes(-minutes));
          }

          /// <summary>
          /// Gets the queue of jobs.
          /// </summary>
          /// <returns>Jobs found in the queue.</returns>
          public virtual UniqueObjectCollection<TJob, long> GetLocalJobs(JobStatus status, int takeCount)
          {
               return ClientTableAdapter.GetObjects(status, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, takeCount);
          }

          /// <summary>
          /// Aborts the job. Marks the status of the job as Canceled if the job is not completed, otherwise it is removed from the queue.
          /// </summary>
          /// <param name="job">The job to abort.</param>
          public void AbortJob(TJob job)
          {
               PELVOVANContainer.CurrentLog.Info(string.Format("Aborting job {0}", job.JobName));

               JobStatus jobStatus;
               try
               {
                    jobStatus = this.ServerTableAdapter.GetStatus(job);
               }
               catch (PELVOVANObjectNotFoundException exc)
               {
                    PELVOVANContainer.CurrentLog.Warn(string.Format("Could not abort job for SD:{0} (Id:{1}). Job does not exist.", job.SpeechDocumentId, job.Id), exc);
                    return;
               }

               // A job that a node may be working on is only marked Canceled, so that node can see
               // the cancellation at its next conditional status update and remove the job itself.
               // Jobs in any other status are deleted together with their document.
               switch (jobStatus)
               {
                    case JobStatus.Assigned:
                    case JobStatus.InProgress:
                    case JobStatus.Finishing:
                         this.ServerTableAdapter.UpdateStatus(job, JobStatus.Canceled, false);
                         break;

                    default:
                         this.DeleteJob(job);
                         break;
               }
          }

          /// <summary>
          /// Skips the job. Marks the status of the job as Finished if the job is assigned to an audio processing service, otherwise it is removed from the queue.
          /// </summary>
          /// <param name="job">The job to skip.</param>
          public void SkipJob(TJob job)
          {
               PELVOVANContainer.CurrentLog.Info(string.Format("Skipping job {0}", job.JobName));

               JobStatus jobStatus;
               try
               {
                    jobStatus = this.ServerTableAdapter.GetStatus(job);
               }
               catch (PELVOVANObjectNotFoundException exc)
               {
                    PELVOVANContainer.CurrentLog.Warn(string.Format("Could not skip job for SD:{0} (Id:{1}). Job does not exist.", job.SpeechDocumentId, job.Id), exc);
                    return;
               }

               // Only an Assigned job is marked Finished. Every other status, including
               // InProgress, deletes the job and its document.
               switch (jobStatus)
               {
                    case JobStatus.Assigned:
                         this.ServerTableAdapter.UpdateStatus(job, JobStatus.Finished, false);
                         break;

                    default:
                         this.DeleteJob(job);
                         break;
               }
          }

          /// <summary>
          /// Keep the job status either in Canceled or Failed status.
          /// </summary>
          /// <param name="job">The job to recover.</param>
          /// <param name="recoveredStatus">The status to check if its either Canceled or Failed.</param>
          public void RecoverJob(TJob job, JobStatus recoveredStatus)
          {
               PELVOVANContainer.CurrentLog.Info(string.Format("Recovering job {0} with status {1} to a status {2}", job.JobName, job.Status, recoveredStatus));

               JobStatus jobStatus;
               try
               {
                    jobStatus = this.ServerTableAdapter.GetStatus(job);
               }
               catch (PELVOVANObjectNotFoundException exc)
               {
                    PELVOVANContainer.CurrentLog.Warn(string.Format("Could not recover job to original status for SD:{0} (Id:{1}). Job does not exist.", job.SpeechDocumentId, job.Id), exc);
                    return;
               }

               // The recovered status is applied only while a node holds the job. Jobs in any
               // other status are left unchanged.
               switch (jobStatus)
               {
                    case JobStatus.Assigned:
                    case JobStatus.InProgress:
                    case JobStatus.Finishing:
                         this.ServerTableAdapter.UpdateStatus(job, recoveredStatus, false);
                         break;
               }
          }




          /// <summary>
          /// Reports an exception preventing the job from being processed properly.
          /// </summary>
          /// <param name="job">The job that failed.</param>
          /// <param name="exc">Exception leading to the failure.</param>
          public void ReportError(TJob job, Exception exc)
          {
               string message = string.Format("Processing of job {0} failed. {1}: {2}", job.JobName, exc.GetType().Name, exc.Message);
               ReportError(job, message, exc);
          }

          /// <summary>
          /// Reports an error preventing the job from being processed properly.
          /// </summary>
          /// <param name="job">The job that failed.</param>
          /// <param name="error">The message describing the error.</param>
          public void ReportError(TJob job, string error)
          {
               string message = string.Format("Processing of job {0} failed. {1}", job.JobName, error);
               ReportError(job, message, null);
          }


          /// <summary>
          /// Moves the job from the Pending to Assigned state and downloads its document.
          /// </summary>
          /// <returns>The temporary file with the job document, or null if the job could not be picked.</returns>
          public TemporaryFile PickJob(TJob job)
          {
               string connectionName = string.Format("pickup job {0}", job.JobName);
               using (PELVOVANDataSite.IDatabaseConnection connection = this.ServerSite.CreateConnection(connectionName))
               {
                    // The Pending-to-Assigned update is conditional on the current status, so when
                    // several nodes race for the same job only one of them succeeds; the losers
                    // get false and return null without downloading anything.
                    bool statusUpdate = this.ServerTableAdapter.UpdateStatus(job, this.CurrentNode, JobStatus.Pending, JobStatus.Assigned, false, false);
                    if (!statusUpdate)
                    {
                         PELVOVANContainer.CurrentLog.Debug(string.Format("Job {0} is not in {1} status, cannot update status from {1} to {2}.", job.JobName, JobStatus.Pending, JobStatus.Assigned));
                         return null;
                    }

                    // The temporary file is created only after the job is claimed, so a node that
                    // loses the race never touches the disk.
                    TemporaryFile documentFile = new TemporaryFile(TempDirectoryPrefix + job.JobName, typeof(TJob).Name);
                    try
                    {
                         // A pull result other than Success is turned into an exception so that it
                         // shares the cleanup path below with real download failures.
                         if (this.ServerSite.PullFile(documentFile.FullName, job.DocumentPath) != PullFileResult.Success)
                         {
                              throw new PELVOVANInternalErrorException(string.Format("Cannot pull the file {0} from the server.", job.DocumentPath));
                         }
                    }
                    catch (Exception excDownload)
                    {
                         // The temporary file is disposed before rethrowing because the caller
                         // never receives it on this path. The job stays in Assigned status and is
                         // left for the recovery pass.
                         documentFile.Dispose();
                         documentFile = null;
                         PELVOVANContainer.CurrentLog.Error(string.Format("An error occured when downloading job document {0} to client.", job.JobName), excDownload);
                         throw;
                    }

                    try
                    {
                         // The second conditional update moves the job from Assigned to
                         // InProgress. It fails when the job was cancelled or taken away while the
                         // document was downloading, and in that case the downloaded file must not
                         // be handed out.
                         if (this.ServerTableAdapter.UpdateStatus(job, this.CurrentNode, JobStatus.Assigned, JobStatus.InProgress, true, false))
                         {
                              return documentFile;
                         }
                    }
                    catch (Exception excUpdate)
                    {
                         documentFile.Dispose();
                         documentFile = null;
                         PELVOVANContainer.CurrentLog.Error(string.Format("An error occured when updating {0} status to {1}. Will rethrow exception", job, JobStatus.InProgress), excUpdate);
                         throw;
                    }
                    
                   

                    // This point is reached only when the Assigned-to-InProgress update returned
                    // false, so the downloaded document is discarded.
                    if (documentFile != null)
                    {
                         documentFile.Dispose();
                         documentFile = null;
                    }

                    // RemoveJob with a status removes the job only if it is still Canceled. A job
                    // cancelled during pickup is cleaned up here, together with its document on
                    // the server.
                    bool removedCanceledJob = this.ServerTableAdapter.RemoveJob(job, JobStatus.Canceled);
                    if (removedCanceledJob)
                    {
                         PELVOVANContainer.CurrentLog.Info(string.Format("Job {0} was canceled and has been removed from the queue.", job.JobName));
                         this.ServerSite.RemoveFileCollection(new List<string> { job.DocumentPath });
                    }
                    else
                    {
                         // Someone else has already taken the job.

                         try
                         {
                              // The status is read again only for the log. The job may already be
                              // gone, which shows up as PELVOVANObjectNotFoundException and is
                              // only logged.
                              JobStatus status = this.ServerTableAdapter.GetStatus(job);
                              PELVOVANContainer.CurrentLog.Warn(string.Format("... job was taken by someone else, it has been assigned a status {0}", status));
                         }
                         catch (PELVOVANObjectNotFoundException exc)
                         {
                              PELVOVANContainer.CurrentLog.Warn(string.Format("Cannot get the current status of job {0}, probably removed by someone else.", job.JobName), exc);
                         }
                    }
               }

               return null;
          }

          /// <summary>
          /// Updates job TimeStamp
          /// </summary>
          public bool RenewJobTimeStamp(TJob job)
          {
               string connectionName = string.Format("renew job timestamp {0}", job.JobName);
               using (PELVOVANDataSite.IDatabaseConnection connection = this.ServerSite.CreateConnection(connectionName))
               {
                    // The status is updated from InProgress to InProgress with the flag set to
                    // true, which only refreshes the job's timestamp. This keeps the job out of
                    // GetJobsForRecovery, which selects jobs whose timestamp is older than the
                    // given number of minutes. A false result means the job has left InProgress,
                    // for example through cancellation.
                    if (!this.ServerTableAdapter.UpdateStatus(job, this.CurrentNode, JobStatus.InProgress, JobStatus.InProgress, true, false))
                    {
                         PELVOVANContainer.CurrentLog.Error(string.Format("Cannot renew {0} timestamp to {1}.", job.JobName, JobStatus.InProgress));
                         return false;
                    }
               }

               return true;
          }


          /// <summary>
          /// Gets a document on which the job is based.
          /// </summary>
          /// <param name="job">The job to find speech document for.</param>
          /// <returns>The found speech document.</returns>
          public byte[] GetSpeechDocument(TJob job)
          {
               return this.ServerSite.PullFile(job.DocumentPath);
          }

          /// <summary>
          /// Gets a document on which the job is based.
          /// </summary>
          /// <param name="job">The job to find speech document for.</param>
          /// <param name="file">Path to the file to that'll contain the speech document.</param>
          public void GetSpeechDocument(TJob job, string file)
          {
               if (this.ServerSite.PullFile(file, job.DocumentPath) != PullFileResult.Success)
               {
                    throw new PELVOVANInternalErrorException(string.Format("Cannot pull the file {0} from the server.", job.DocumentPath));
               }
          }

          /// <summary>
          /// Uploads jobs to speech server.
          /// </summary>
          /// <param name="takeCount">Maximum number of jobs to upload.</param>
          /// <returns>True if all jobs were uploaded, False otherwise.</returns>
          internal bool UploadSubmittedJobs(int takeCount)
          {
               UniqueObjectCollection<TJob, long> submittedJobs = this.ClientTableAdapter.GetObjects(JobStatus.Submitted, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, takeCount);

               int totalCount = submittedJobs.Count;

               TJob jobCopy = null;
               foreach (TJob job in submittedJobs)
               {
                    jobCopy = null;
                    // The copy is built by type name, so a TJob outside these four cases leaves
                    // jobCopy null. The copy keeps the local values, since SubmitJob changes the
                    // status of the original job before inserting it on the server.
                    switch (typeof(TJob).Name)
                    {
                         case nameof(DeferredRecognitionJob):
                              jobCopy = new DeferredRecognitionJob(job) as TJob;
                              break;
                         case nameof(AcousticAdaptationJob):
                              jobCopy = new AcousticAdaptationJob(job) as TJob;
                              break;
                         case nameof(ReportingGroupAdaptationJob):
                              jobCopy = new ReportingGroupAdaptationJob(job) as TJob;
                              break;
                         case nameof(CollectedData):
                              jobCopy = new CollectedData(job) as TJob;
                              break;
                    }

                    try
                    {
                         this.SubmitJob(job, jobCopy as TJob);
                    }
                    catch (PELVOVANDocumentAlreadySubmittedException exc)
                    {
                         PELVOVANContainer.CurrentLog.Warn(string.Format("Speech document {0} has been already submitted, removing job from the local database.", job), exc);

                         try
                         {
                              this.ClientTableAdapter.RemoveObject(jobCopy as TJob);
                         }
                         catch (Exception exc2)
                         {
                              PELVOVANContainer.CurrentLog.Error(string.Format("Cannot remove job for speech document {0}.", job), exc2);
                         }
                    }
                    catch (Exception exc)
                    {
                         PELVOVANContainer.CurrentLog.Error(string.Format("Cannot submit job {0} to the speech server.", job), exc);
                    }
               }

               // The result is true only when a full batch was fetched, which signals that more
               // submitted jobs may be waiting. It does not depend on whether the uploads
               // succeeded; for example, takeCount 20 with 20 fetched returns true even if every
               // upload failed.
               return totalCount == takeCount;
          }

          /// <summary>
          /// Submits the job.
          /// </summary>
          protected virtual void SubmitJob(TJob jobToSubmit, byte[] speechDocumentFile)
          {
               JobStatus originalStatus = jobToSubmit.Status;
               string connectionName = string.Format("create job {0}", jobToSubmit.JobName);
               try
               {
                     // After a failed connection attempt the server is not tried again for 10
                     // minutes, and jobs go straight to the local store. This avoids waiting for a
                     // connection timeout on every submission while the server is down.
                     if (DateTime.UtcNow - LocalDataCache.JobSubmissionLastFailedConnectionAttemptToServer > TimeSpan.FromMinutes(10))
                     {
                         using (this.ServerSite.CreateConnection(connectionName))
                         {
                              this.DoSubmitJob(jobToSubmit, speechDocumentFile, originalStatus, JobStatus.Pending, this.ServerSite, this.ServerTableAdapter, connectionName);
                         }
                    }
                    else
                    {
                         PELVOVANContainer.CurrentLog.Info(string.Format("The last attempt to submit a job to a server failed {0} minutes ago, don't try to connect to a server again. Last try was at {1}.", 10, LocalDataCache.JobSubmissionLastFailedConnectionAttemptToServer));

                         using (this.ClientSite.CreateConnection(connectionName))
                         {
                              this.DoSubmitJob(jobToSubmit, speechDocumentFile, originalStatus, JobStatus.Submitted, this.ClientSite, this.ClientTableAdapter, connectionName);
                         }
                    }
               }
               catch (SqlException)
               {
                    LocalDataCache.JobSubmissionLastFailedConnectionAttemptToServer = DateTime.UtcNow;

                    PELVOVANContainer.CurrentLog.Info("Cannot connect to a server, work locally.");

                    using (this.ClientSite.CreateConnection(connectionName))
                    {
                         this.DoSubmitJob(jobToSubmit, speechDocumentFile, originalStatus, JobStatus.Submitted, this.ClientSite, this.ClientTableAdapter, connectionName);
                    }
               }
          }

          /// <summary>
          /// Submits the job.
          /// </summary>
          protected virtual void SubmitJob(TJob jobToSubmit, string speechDocumentFile)
          {
               SubmitJob(jobToSubmit, File.ReadAllBytes(speechDocumentFile));
          }

          /// <summary>
          /// Finishes job processing by saving the result of the job processing on the server.
          /// </summary>
          /// <param name="job">The job to finish.</param>
          /// <param name="resultFile">The document after job processing.</param>
          /// <returns>True if the file sync succeeds, false if it fails.</returns>
          protected bool SubmitResult(TJob job, byte[] resultFile)
          {
               if (resultFile == null)
               {
                    PELVOVANContainer.CurrentLog.Error("Cannot submit results of the asynch job, data pointer is null.");
                    throw new ArgumentNullException("resultFile"); 
               }

               string connectionName = string.Format("submit result {0}", job.JobName);
               using (PELVOVANDataSite.IDatabaseConnection connection = ServerSite.CreateConnection(connectionName))
               {
                    // The result is stored only if this node still holds the job in InProgress
                    // status. The final move to Finished runs as the file set's Action, so the job
                    // becomes Finished only together with the stored file.
                    if (this.ServerTableAdapter.UpdateStatus(job, this.CurrentNode, JobStatus.InProgress, JobStatus.Finishing, true, false))
                    {
                         FileSet fileSet = new FileSet(TempDirectoryPrefix + job.JobName, true);
                         fileSet.Action = () => this.ServerTableAdapter.UpdateStatus(job, this.CurrentNode, JobStatus.Finishing, JobStatus.Finished, true, false);
                         fileSet.AddFileTransferInfo
                         (
                              new FileSet.FileTransferInfo
                              {
                                   SourceFileContent = resultFile,
                                   DestinationServerPath = job.DocumentPath,
                                   FileDescription = job.JobName
                              }
                         );
                         try
                         {
                              // A failed push is logged and reported as false. The job is not
                              // moved back and keeps its Finishing status.
                              this.ServerSite.PushFileSet(ref fileSet, true);
                              return true;
                         }
                         catch (Exception exc)
                         {
                              string msg = string.Format("Cannot save the result to {0}.", job.DocumentPath);
                              PELVOVANContainer.CurrentLog.Error(msg, exc);
                              return false;
                         }
                    }
                    
                    // The job was no longer InProgress. If it was cancelled, it and its document
                    // are removed here, and that still counts as success for the caller.
                    string removedCanceledDatabaseJob = string.Format("remove canceled database job {0}", job.JobName);
                    using (PELVOVANDataSite.IDatabaseConnection removeDeadlockJobconnection = ServerSite.CreateConnection(removedCanceledDatabaseJob))
                    {
                         if (this.ServerTableAdapter.RemoveJob(job, JobStatus.Canceled))
                         {
                              this.ServerSite.RemoveFileCollection(new List<string> { job.DocumentPath });
                              PELVOVANContainer.CurrentLog.Info(string.Format("Job {0} was canceled and has been removed from the queue.", job.JobName));
                              return true;
                         }
                    }
                  
                    try
                    {
                         JobStatus status = this.ServerTableAdapter.GetStatus(job);
                         PELVOVANContainer.CurrentLog.Warn(string.Format("Could not update the status from InProgress to Finishing, the job status is {0}.", status));
                    }
                    catch (PELVOVANObjectNotFoundException exc)
                    {
                         PELVOVANContainer.CurrentLog.Warn(string.Format("Cannot get the current status of job {0}, probably removed by someone else.", job.JobName), exc);
                    }
               }

               return false;
          }

          /// <summary>
          /// Finishes job processing by saving the result of the job processing on the server.
          /// </summary>
          /// <param name="job">The job to finish.</param>
          /// <param name="resultFile">The document after job processing.</param>
          /// <returns>True if the file sync succeeds, false if it fails.</returns>
          protected bool SubmitResult(TJob job, string resultFile)
          {
               // Null and empty paths are rejected here, before the file is read.
               if (string.IsNullOrEmpty(resultFile))
               {
                    PELVOVANContainer.CurrentLog.Error("Cannot submit results of the asynch job, data pointer is null.");
                    throw new ArgumentException("The file path cannot be null or empty.", resultFile);
               }

               return this.SubmitResult(job, File.ReadAllBytes(resultFile));
          }

          /// <summary>
          /// Deletes the job for good no matter which status it has been assigned.
          /// </summary>
          /// <param name="job">The job to remove.</param>
          protected void DeleteJob(TJob job)
          {
               // The row is removed regardless of its status, and then the job's document is
               // removed from the server.
               this.ServerTableAdapter.RemoveJob(job);
               this.ServerSite.RemoveFileCollection(new List<string> { job.DocumentPath });
          }


          /// <summary>
          /// Fills all the entries in the job related to the passed speech document.
          /// </summary>
          /// <param name="job">The job that must be filled.</param>
          /// <param name="speechDocument">The speech document that is the base of the job.</param>
          /// <param name="metaData">Speech document meta-data.</param>
          /// <param name="canOverwriteAdmissionEditReason">If true, the method will not throw an exception if PELVOVAN detects that edit reason is set to admission.</param>
          /// <param name="siteToUse">An PELVOVAN site to use.</param>
          /// <returns>The speech document edit info, updated and verified.</returns>
          protected SpeechDocumentEditInfo FillMetaData(TJob job, SpeechDocumentCore speechDocument, SpeechDocumentEditInfo metaData, bool canOverwriteAdmissionEditReason, PELVOVANDataSite siteToUse)
          {
               if (metaData == null)
               {
                    throw new PELVOVANDocumentIsNotAppropriateException(speechDocument.Header.DocumentID, "No edit help comes with the speech document being submitted.");
               }

               string connectionName = string.Format($"adding job {job}");
               using (PELVOVANDataSite.IDatabaseConnection connection = siteToUse.CreateConnection(connectionName))
               {
                    // The author named in the metadata has to exist on the site that is being
                    // used.
                    var user = siteToUse.UserAdapter.GetUser(metaData.AuthorName);
                         if (user == null)
                         {
                              throw new PELVOVANUserNotFoundException(metaData.AuthorName, canOverwriteAdmissionEditReason);
                         }

                         // For Training documents the header is rewritten to match the user found
                         // by name. For any other edit reason, the author id already in the
                         // metadata has to match that user.
                         if (metaData.EditReason.Equals(SpeechDocumentEditReason.Training))
                         {
                              speechDocument.Header.ModificationHistory.Current.AuthorGender = user.Gender;
                              speechDocument.Header.ModificationHistory.Current.AuthorId = user.Guid;
                         }
                         else if (metaData.AuthorId != user.Guid) /*The document must be first be fixed to comply with new author name if edit reason is Training*/
                         {
                              throw new PELVOVANUserNotFoundException(metaData.AuthorId, user.LogonName, canOverwriteAdmissionEditReason);
                         }

                         if (!user.IsAuthor)
                         {
                              string message =
                                   string.Format("User '{0}' he does not have the Author access right.", metaData.AuthorName);
                              throw new PELVOVANInvalidUserRoleException(message, user, UserRoles.Author, canOverwriteAdmissionEditReason);
                         }

                         var reportingGroup = siteToUse.ReportingGroupAdapter.GetReportingGroup(metaData.ReportingGroupName);
                         if (reportingGroup == null)
                         {
                              throw new PELVOVANReportingGroupNotFoundException(metaData.ReportingGroupName, true);
                         }

                         // The same rule applies to the reporting group: Training documents take
                         // the group's id, language and topic, while other edit reasons require
                         // the group id in the metadata to match.
                         if (metaData.EditReason.Equals(SpeechDocumentEditReason.Training))
                         {
                              speechDocument.Header.ModificationHistory.Current.ReportingGroupId = reportingGroup.Guid;
                              speechDocument.Header.ModificationHistory.Current.Language = reportingGroup.Language;
                              speechDocument.Header.ModificationHistory.Current.TopicName = siteToUse.TopicPackageAdapter.GetTopicByProductId(reportingGroup.TopicPackageId).Name;
                         }
                         else if (metaData.ReportingGroupId != reportingGroup.Guid) /*The document must be first be fixed to comply with new rg name if edit reason is Training*/
                         {
                              throw new PELVOVANReportingGroupNotFoundException(metaData.ReportingGroupId);
                         }

                         var reportingGroupAssignment = siteToUse.ReportingGroupAssignmentAdapter.GetAssignment(user.Id, reportingGroup.Id);
                         if (reportingGroupAssignment == null)
                         {
                              throw new PELVOVANUserIsNotAssignedToReportingGroupException(user.LogonName, metaData.ReportingGroupName);
                         }

                         // This default profile is always replaced by one of the lookups below.
                         // The metadata device type decides whether the lookup filters by device.
                         var acousticProfile = new AcousticProfile(user, reportingGroup.Language, InputDeviceType.NotSpecified, 0, 0);

                         if (metaData.AudioInputDeviceType == InputDeviceType.NotSpecified)
                         {
                              acousticProfile = siteToUse.AcousticProfileAdapter.GetUserProfile(user, metaData.Language);
                         }
                         else
                         {
                              acousticProfile = siteToUse.AcousticProfileAdapter.GetUserProfile(user, metaData.Language, metaData.AudioInputDeviceType);
                         }

                         if (acousticProfile == null)
                         {
                              throw new PELVOVANAcousticProfileNotAssignedException(user.LogonName, metaData.Language, metaData.AudioInputDeviceType);
                         }

                         job.AcousticProfileId = acousticProfile.Id;
                         job.DeviceType = acousticProfile.DeviceType;
                         job.Language = acousticProfile.Language;
                         job.ReportingGroupId = reportingGroup.Id;
                         job.SpeechDocumentId = speechDocument.Header.DocumentID;
                         job.UserId = user.Id;
                         // The submit date and the last status change receive the same UTC
                         // timestamp.
                         DateTime submitDate = DateTime.UtcNow;
                         DateTime lastStatusChange = submitDate;
                         job.LastStatusChange = lastStatusChange;
                         job.SubmitDate = submitDate;

                         return metaData;
               }
          }

          private void SubmitJob(TJob jobToSubmit, TJob jobCopy)
          {
               // Only jobs that were stored locally with Submitted status may be uploaded.
               if (jobToSubmit.Status != JobStatus.Submitted)
               {
                    string message = string.Format("Cannot submit speech document. Its status '{0}' does not indicate it is in Submitted state.", jobToSubmit.Status);
                    PELVOVANContainer.CurrentLog.Error(message);
                    throw new ArgumentException(message);
               }

               string connectionName = string.Format("sync job {0}", jobToSubmit.JobName);
               // Both the server connection and the client connection stay open for the whole
               // transfer, so the checks, the insert and the file synchronisation all use them.
               using (PELVOVANDataSite.IDatabaseConnection serverConnection = this.ServerSite.CreateConnection(connectionName))
               {
                    using (PELVOVANDataSite.IDatabaseConnection clientConnection = this.ClientSite.CreateConnection(connectionName))
                    {
                         try
                         {
                              // These checks repeat on the server what FillMetaData checked on the
                              // client, because users, groups or assignments may have changed
                              // while the job waited locally.
                              if (ServerTableAdapter.IsDocumentSubmitted(jobToSubmit.SpeechDocumentId))
                              {
                                   throw new PELVOVANDocumentAlreadySubmittedException(jobToSubmit);
                              }

                              User user = ServerSite.UserAdapter.GetObject(jobToSubmit.UserId);
                              if (ServerSite.UserAdapter.GetObject(jobToSubmit.UserId) == null)
                              {
                                   throw new PELVOVANUserNotFoundException(jobToSubmit.UserId, true);
                              }

                              ReportingGroup reportingGroup = ServerSite.ReportingGroupAdapter.GetObject(jobToSubmit.ReportingGroupId);
                              if (reportingGroup == null)
                              {
                                   throw new PELVOVANReportingGroupNotFoundException(jobToSubmit.ReportingGroupId);
                              }

                              ReportingGroupAssignment reportingGroupAssignment = ServerSite.ReportingGroupAssignmentAdapter.GetAssignment(jobToSubmit.UserId, jobToSubmit.ReportingGroupId);
                              if (reportingGroupAssignment == null)
                              {
                                   throw new PELVOVANUserIsNotAssignedToReportingGroupException(user.LogonName, reportingGroup.Name);
                              }
                         }
                         catch (Exception e)
                         {
                              string message = string.Format("Cannot sync server to local database for file {0} (Job '{1}').", jobCopy.DocumentPath, jobCopy);
                              PELVOVANContainer.CurrentLog.Error(message, e);

                              // When a check rejects the job, the local job is dropped before rethrowing, so
                              // a job that can never be accepted is not retried again and again.
                              if (e is PELVOVANDocumentAlreadySubmittedException || e is PELVOVANUserNotFoundException || e is PELVOVANReportingGroupNotFoundException || e is PELVOVANUserIsNotAssignedToReportingGroupException)
                              {
                                   this.RemoveLocalDatabaseJob(jobCopy);
                              }

                              throw;
                         }

                         bool insertedOnServer = false;
                         try
                         {
                              FileSet fileSet = new FileSet(connectionName, false);

                              // The server row is first inserted with IsValid false. The file
                              // set's Action sets it to true only after the document has been
                              // copied, so a half-finished upload never appears as a valid Pending
                              // job.
                              jobToSubmit.Status = JobStatus.Pending;
                              jobToSubmit.IsValid = false;
                              ServerTableAdapter.InsertObject(jobToSubmit, true);
                              insertedOnServer = true;
                              fileSet.Action = () =>
                              {
                                   jobToSubmit.IsValid = true;
                                   ServerTableAdapter.UpdateStatus(jobToSubmit, jobToSubmit.Status, true); //changes the IsValid to true
                                   return true;
                              };
                              fileSet.AddFileTransferInfo
                              (
                                   new FileSet.FileTransferInfo
                                   {
                                        SourceServerPath = jobCopy.DocumentPath,
                                        DestinationServerPath = jobToSubmit.DocumentPath,
                                        FileDescription = jobToSubmit.JobName
                                   }
                              );
                              ClientSite.SynchronizeFileSet(ref fileSet, this.ServerSite);
                         }
                         catch (PELVOVANExceptionBase)
                         {
                              if (insertedOnServer)
                              {
                                   this.RemoveIncompleteServerJob(jobToSubmit);
                              }
                              throw;
                         }
                         catch (Exception exc)
                         {
                              string message = string.Format("Cannot upload file {0} to a server.", jobCopy);
                              PELVOVANContainer.CurrentLog.Error(message, exc);
                              if (insertedOnServer)
                              {
                                   this.RemoveIncompleteServerJob(jobToSubmit);
                              }
                              throw;
                         }

                         PELVOVANContainer.CurrentLog.Info(string.Format("File {0} has been successfully uploaded to a server as {1}.", jobToSubmit.DocumentPath, jobToSubmit));
                         // The local job and its document are removed only after the server copy
                         // is complete.
                         RemoveLocalDatabaseJob(jobCopy);
                    }
               }
          }

          private void RemoveIncompleteServerJob(TJob serverJob)
          {
               try
               {
                    this.ServerTableAdapter.RemoveJob(serverJob);
                    this.ServerSite.RemoveFileCollection(new List<string> { serverJob.DocumentPath });
               }
               catch (Exception exc)
               {
                    PELVOVANContainer.CurrentLog.Error(string.Format("Cannot remove the incomplete job {0} from the server.", serverJob), exc);
               }
          }

          private void RemoveLocalDatabaseJob(TJob localJob)
          {
               try
               {
                    // A false result from RemoveObject is turned into
                    // PELVOVANInternalErrorException. The outer catch logs it, so no exception
                    // leaves this method through that path.
                    if (this.ClientTableAdapter.RemoveObject(localJob.Id))
                    {
                         PELVOVANContainer.CurrentLog.Info(string.Format("Removed the job {0} from the local database.", localJob));
                    }
                    else
                    {
                         string message = string.Format("Could not remove the job {0} from the local database.", localJob);
                         throw new PELVOVANInternalErrorException(message);
                    }

                    try
                    {
                         // A failure to delete the local document is only logged, because the
                         // database row is already gone.
                         this.ClientSite.RemoveFileCollection(new List<string> { localJob.DocumentPath });
                         PELVOVANContainer.CurrentLog.Info(string.Format("Removed the file {0} with job {1} from the local device.", localJob.DocumentPath, localJob));
                    }
                    catch (Exception exc)
                    {
                         PELVOVANContainer.CurrentLog.Error(string.Format("Could not remove the file {0} with job {1} from the device dir.", localJob.DocumentPath, localJob), exc);
                    }
               }
               catch (PELVOVANExceptionBase exc)
               {
                    PELVOVANContainer.CurrentLog.Error(string.Format("Cannot remove the job {0} from the local database.", localJob), exc);
               }
          }

          private void ReportError(TJob job, string message, Exception exc)
          {
               if (exc == null)
               {
                    PELVOVANContainer.CurrentLog.Error(message);
               }
               else
               {
                    PELVOVANContainer.CurrentLog.Error(message, exc);
               }

               string connectionName = string.Format("failed job {0}", job.JobName);
               using (PELVOVANDataSite.IDatabaseConnection connection = this.ServerSite.CreateConnection(connectionName))
               {
                    // If there was an exception when an ASR worker was finishing asynch job, job status is already 'Finished'. 
                    // Original job status has been success, so we should stick with the result.
                    JobStatus jobStatus = JobStatus.InProgress;

                    try
                    {
                         jobStatus = this.ServerTableAdapter.GetStatus(job);
                    }
                    catch (PELVOVANObjectNotFoundException exc2)
                    {
                         PELVOVANContainer.CurrentLog.Error(string.Format("Cannot update status of job {0} to failed.", job.JobName), exc2);
                         return;
                    }

                    switch (jobStatus)
                    {
                         // A job that already reached Finished keeps that status even if an error
                         // is reported afterwards. Every other status becomes Failed.
                         case JobStatus.Finished:
                              PELVOVANContainer.CurrentLog.Info(string.Format("Ignoring error reported for job {0}, job has been successfully finished anyway.", job.JobName));
                              break;

                         default:
                              this.ServerTableAdapter.UpdateStatus(job, JobStatus.Failed, false);
                              break;
                    }
               }
          }

          private void DoSubmitJob(TJob jobToSubmit, byte[] speechDocumentFile, JobStatus originalStatus, JobStatus targetStatus, IRSDKDataSite site, DocumentProcessingJobAdapter<TJob> tableAdapter, string connectionName)
          {
               // A document can be submitted only once per table, and an existing file at the
               // destination path also blocks the submission.
               if (tableAdapter.IsDocumentSubmitted(jobToSubmit.SpeechDocumentId))
               {
                    throw new PELVOVANDocumentAlreadySubmittedException(jobToSubmit);
               }

               if (site.FileExists(jobToSubmit.DocumentPath))
               {
                    throw new PELVOVANAlreadyExistsException(jobToSubmit.DocumentPath);
               }

               jobToSubmit.SubmitDate = DateTime.UtcNow;
               // The job is inserted with Submitting status. Only the file set's Action sets the
               // target status, together with IsValid, after the file has been stored.
               jobToSubmit.Status = JobStatus.Submitting;
               try
               {
                    tableAdapter.InsertObject(jobToSubmit, false);
               }
               catch (PELVOVANExceptionBase)
               {
                    throw;
               }
               catch (Exception e)
               {
                    // If the insert fails with a non-library exception, the caller's status is
                    // restored before the wrapped exception is thrown.
                    jobToSubmit.Status = originalStatus;
                    throw new PELVOVANInternalErrorException(string.Format("Cannot insert job {0} to a database.", jobToSubmit.JobName), e, true);
               }

               FileSet fileSet = new FileSet(connectionName, false);
               fileSet.Action = () =>
               {
                    jobToSubmit.IsValid = true;
                    tableAdapter.UpdateStatus(jobToSubmit, targetStatus, true); //changes the IsValid to true
                    return true;
               };
               fileSet.AddFileTransferInfo
               (
                     new FileSet.FileTransferInfo
                     {
                          SourceFileContent = speechDocumentFile,
                          DestinationServerPath = jobToSubmit.DocumentPath,
                          FileDescription = jobToSubmit.JobName
                     }
               );
               Exception pushError = null;
               try
               {
                    // On success the in-memory job gets the target status, matching the stored
                    // row.
                    site.PushFileSet(ref fileSet, true);
                    jobToSubmit.Status = targetStatus;
                    return;
               }
               catch (Exception e)
               {
                    string message = string.Format("Cannot upload file {1} for job {0} to a server.", jobToSubmit, fileSet);
                    PELVOVANContainer.CurrentLog.Error(message, e);
                    pushError = e;
               }

               // After a failed push, the status is restored and both the file and the row are
               // removed on a best-effort basis, so a later retry is not blocked by the duplicate
               // checks above. The original failure is then rethrown to the caller.
               jobToSubmit.Status = originalStatus;

               try
               {
                    site.RemoveFileCollection(new List<string> { jobToSubmit.DocumentPath });
               }
               catch { }

               tableAdapter.RemoveJob(jobToSubmit);
               ExceptionDispatchInfo.Capture(pushError).Throw();
          }

          /// <summary>
          /// Local cache of the <see cref="CurrentNode"/>.
          /// </summary>
          static private BackendNode currentNode;
     }
}
