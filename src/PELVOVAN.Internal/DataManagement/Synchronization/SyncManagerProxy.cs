using System;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// The synchronization jobs as a client runs them: every call goes to the data provisioning
    /// server over remoting (SyncFactory.GetRemoteScheduler), which runs the jobs
    /// (SyncManagerImplementation) and hands out their results.
    /// </summary>
    internal sealed class SyncManagerProxy : ISyncManager
    {
        private ISyncRemotingScheduler scheduler;

        private ISyncRemotingScheduler Scheduler => scheduler ?? (scheduler = SyncFactory.GetRemoteScheduler());

        public void DisableTimeout(bool forAcousticAdaptation) => Scheduler.DisableTimeout(forAcousticAdaptation);
        public uint CheckConnectivity() => Scheduler.CheckConnectivity();
        public uint Synchronize() => Scheduler.Synchronize();
        public uint SynchronizeUserResources(string userLogonName, InputDeviceType inputDeviceType, string reportingGroupName, SpeechEngineUsage usageFlags) => Scheduler.SynchronizeUserResources(userLogonName, inputDeviceType, reportingGroupName, usageFlags);
        public uint DownloadUserResources() => Scheduler.DownloadUserResources();
        public SyncRequestStatus WaitJob(uint jobId) => Scheduler.WaitJob(jobId);
        public object GetResult(uint jobId) => Scheduler.GetResult(jobId);
        public T GetResult<T>(uint jobId, T defaultValue) => Scheduler.GetResult(jobId, defaultValue);
        public uint CleanActiveSessionData(double maxFileAgeDays) => Scheduler.CleanActiveSessionData(maxFileAgeDays);
        public uint DownloadTextBlock(long textBlockId) => Scheduler.DownloadTextBlock(textBlockId);
        public uint DownloadTextBlocks(string selectionTerm) => Scheduler.DownloadTextBlocks(selectionTerm);
        public uint DownloadTextBlocks(long[] textBlockIds) => Scheduler.DownloadTextBlocks(textBlockIds);
        public uint DownloadTextBlocks() => Scheduler.DownloadTextBlocks();
        public uint SyncTextBlocks(SRLanguage language, string applicability) => Scheduler.SyncTextBlocks(language, applicability);
        public uint UploadSubmittedRecognitionJobs(int maxCount) => Scheduler.UploadSubmittedRecognitionJobs(maxCount);
        public uint DeleteRecognitionJob(Guid id) => Scheduler.DeleteRecognitionJob(id);
        public uint UploadSubmittedAdaptationJobs(int maxCount) => Scheduler.UploadSubmittedAdaptationJobs(maxCount);
        public uint PullAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType) => Scheduler.PullAcousticProfile(userId, language, deviceType);
        public uint PushAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType) => Scheduler.PushAcousticProfile(userId, language, deviceType);
        public uint PushLanguageModel(long reportingGroupId) => Scheduler.PushLanguageModel(reportingGroupId);
        public uint PushLexicon(long reportingGroupId) => Scheduler.PushLexicon(reportingGroupId);

        /// <summary>
        /// Drops the connection to the server; the next call opens a new one.
        /// </summary>
        public void Dispose()
        {
            scheduler = null;
        }
    }
}
