/*
 * Finishes background adaptation jobs on the server side. SubmitResult marks a job Finished and,
 * when the server will not accept that, removes the job if it was canceled. CollectData records a
 * job's output as collected data and pushes its result file to the server. Server access goes
 * through ServerSite and ServerTableAdapter, inherited from BackgroundJobManager, and SubmitResult
 * holds a server connection open for all of its status changes. The job type is constrained to
 * AdaptationJob so these members can read its name, document path and speech document id.
 */
using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
  internal abstract class AdaptationManager<TJob>
  : BackgroundJobManager<TJob> where TJob : AdaptationJob
  {
    public AdaptationManager(PELVOVANDataSite clientSite, PELVOVANDataSite serverSite)
      : base( clientSite, serverSite) { }


    /// <summary>
    /// Returns true when the job ends up marked Finished, or when it could not be claimed but was
    /// found Canceled and removed along with its document file. Otherwise it logs a warning and
    /// returns false. The claimed out value is true only when a status change to Finished
    /// succeeded.
    /// </summary>
    protected virtual Boolean SubmitResult(TJob job, Boolean submitCollectedData, out Boolean claimed)
    {
      string description = string.Format("Submit results for {0}", job.JobName);

      using (PELVOVANDataSite.IDatabaseConnection serverConnection = ServerSite.CreateConnection(description))
      {
        // With collected data, a plain status update to Finished is tried first. Without collected
        // data, or if that update fails, the job is claimed through the conditional update that
        // names the current node and expects InProgress.
        if (!submitCollectedData || !ServerTableAdapter.UpdateStatus(job, JobStatus.Finished, false))
        {
          claimed = ServerTableAdapter.UpdateStatus(job, CurrentNode, JobStatus.InProgress, JobStatus.Finished, true, false);
        }
        else
        {
          claimed = true;
        }

        if (!claimed)
        {
          // Check if the job is due for removal, even though canceled.
          if (ServerTableAdapter.RemoveJob(job, JobStatus.Canceled))
          {
            ServerSite.RemoveFileCollection(new List<string>() { job.DocumentPath });
          }
          else
          {
            try
            {
              // If reading the status throws PELVOVANObjectNotFoundException, the warning carries
              // the job name instead of the status.
              var status = ServerTableAdapter.GetStatus(job);
              Common.PELVOVANContainer.CurrentLog.Warn(string.Format("Could not claim job({0}) as finished.", status));
            }
            catch (PELVOVANObjectNotFoundException e)
            {
              Common.PELVOVANContainer.CurrentLog.Warn(string.Format("Could not claim job({0}) as finished and could not remove it.", job.JobName), e);
            }

            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Returns early for a speech document the data collection table already reports as submitted,
    /// so it is not submitted again. Otherwise it inserts a CollectedData record as Finishing,
    /// transfers the file at documentPath with a description of \AdaptationData\ plus the job name,
    /// then moves the record to Finished. A transfer failure is logged and not rethrown, so the
    /// record still reaches Finished.
    /// </summary>
    protected void CollectData(TJob completedJob, string documentPath)
    {
      if (ServerSite.DataCollectionAdapter.IsDocumentSubmitted(completedJob.SpeechDocumentId))
      {
        Common.PELVOVANContainer.CurrentLog.Warn(string.Format("Skipping submission of duplicate document({0}) for adaptation job {1}.", completedJob.SpeechDocumentId, completedJob.Id));
        return;
      }

      // Validate.
      string dataLogInfo = string.Format("Collect Data - Job: {0}, DocumentPath = {1}, ProfileType = {2}", completedJob.Id, completedJob.DocumentPath, completedJob.ProfileType);

      Common.PELVOVANContainer.CurrentLog.Debug(string.Format("Collect Data - Validate - {0}", dataLogInfo));




      // Insert collected data log.
      CollectedData log = new CollectedData(completedJob);
      log.Status = JobStatus.Finishing;
      // Submit and last-change times are stored in UTC.
      log.SubmitDate = log.LastStatusChange = DateTime.UtcNow;
      ServerSite.DataCollectionAdapter.InsertObject(log, false);

      // Transfer result file.
      string destinationPath = @"\AdaptationData\" + log.JobName;
      try
      {
        TransferFile(completedJob, documentPath, log.DocumentPath, destinationPath);
      }
      catch (Exception ex)
      {
        Common.PELVOVANContainer.CurrentLog.Error(string.Format("Transfer AdaptationData: idAdaptationData = {0}, DocumentPath = {1}, destinationPath = {2}.", completedJob.Id, log.DocumentPath, destinationPath), ex);
      }

      ServerSite.DataCollectionAdapter.UpdateStatus(log, JobStatus.Finished, false);
    }

    /// <summary>
    /// Wraps one source-to-destination transfer in a FileSet and pushes it through ServerSite, so
    /// the file leaves the client in a single push.
    /// </summary>
    private void TransferFile(TJob job, string sourcePath, string destinationServerPath, string fileDescription)
    {
      try
      {
        FileSet files = new FileSet(string.Format("Transfer files for CollectedAdaptationData({0})", job.Id), true);
        FileSet.FileTransferInfo ft = new FileSet.FileTransferInfo
        {
          SourceFileSystemPath = sourcePath,
          DestinationServerPath = destinationServerPath,
          FileDescription = fileDescription
        };

        Common.PELVOVANContainer.CurrentLog.Info(string.Format("Transfer file: {0}.", ft));
        files.AddFileTransferInfo(ft);

        // Perform file push.
        try
        {
          // PELVOVAN exceptions pass through unchanged. Any other error is logged and rethrown as
          // PELVOVANExceptionBase without its inner exception.
          ServerSite.PushFileSet(ref files, true);
        }
        catch (PELVOVANExceptionBase)
        {
          throw;
        }
        catch (Exception ex)
        {
          string errMsg = string.Format("Unexpected error encountered while pushing FileSet({0})", files);
          Common.PELVOVANContainer.CurrentLog.Error(errMsg, ex);
          throw new PELVOVANExceptionBase(errMsg, null, true);
        }
      }
      catch (PELVOVANExceptionBase)
      {
        throw;
      }
    }

  }
}
