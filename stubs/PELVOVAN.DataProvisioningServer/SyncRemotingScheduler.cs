// Stand-in for the data provisioning server's scheduler (the object behind ISyncRemotingScheduler,
// which is not in the tree). Every call is handed to the one SyncManagerImplementation the server got
// from SyncFactory.CreateSyncImplementation (its job results are kept in that instance), except
// DisableTimeout, whose flag the scheduler keeps itself (the implementation's DisableTimeout throws;
// its jobs end before their id is handed out, so nothing waits on a timeout here). The implementation
// works on the local cache and the central repository of this machine's settings (AppDataAccess);
// the data sites keep their connection per thread, so all its calls run on one thread of the scheduler.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Synchronization;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.DataProvisioningServer
{
    internal sealed class SyncRemotingScheduler : MarshalByRefObject, ISyncRemotingScheduler
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly ISyncManager implementation;
        private TcpChannel channel;

        private SyncRemotingScheduler()
        {
            new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = "Synchronization" }.Start();
            implementation = Run(() =>
            {
                AppDataAccess.Initialize();
                AppDataAccess.ConnectToServer();
                return SyncFactory.CreateSyncImplementation();
            });
        }

        /// <summary>
        /// The flag of the last DisableTimeout call.
        /// </summary>
        internal bool TimeoutDisabled { get; private set; }

        /// <summary>
        /// Registers a new scheduler with remoting on the channel (tcp, its port) and object URI that
        /// DataProvisioningUrl names.
        /// </summary>
        internal static SyncRemotingScheduler Host()
        {
            var address = new Uri(Configuration.DataManagement.DataProvisioningUrl);
            var scheduler = new SyncRemotingScheduler { channel = new TcpChannel(address.Port) };
            ChannelServices.RegisterChannel(scheduler.channel, false);
            RemotingServices.Marshal(scheduler, address.AbsolutePath.TrimStart('/'), typeof(ISyncRemotingScheduler));
            return scheduler;
        }

        /// <summary>
        /// Takes the scheduler off remoting and closes its data access.
        /// </summary>
        internal void Stop()
        {
            RemotingServices.Disconnect(this);
            ChannelServices.UnregisterChannel(channel);
            Run(() =>
            {
                implementation.Dispose();
                AppDataAccess.Close();
            });
            work.CompleteAdding();
        }

        /// <summary>
        /// The hosted object lives until Stop (a lease would disconnect it after a few idle minutes).
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Runs the call on the scheduler's thread and hands back its result or exception.
        /// </summary>
        private T Run<T>(Func<T> call)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { result = call(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }

            return result;
        }

        private void Run(Action call)
        {
            Run<object>(() => { call(); return null; });
        }

        public void DisableTimeout(bool forAcousticAdaptation) => TimeoutDisabled = forAcousticAdaptation;
        public uint CheckConnectivity() => Run(() => implementation.CheckConnectivity());
        public uint Synchronize() => Run(() => implementation.Synchronize());
        public uint SynchronizeUserResources(string userLogonName, InputDeviceType inputDeviceType, string reportingGroupName, SpeechEngineUsage usageFlags) => Run(() => implementation.SynchronizeUserResources(userLogonName, inputDeviceType, reportingGroupName, usageFlags));
        public uint DownloadUserResources() => Run(() => implementation.DownloadUserResources());
        public SyncRequestStatus WaitJob(uint jobId) => Run(() => implementation.WaitJob(jobId));
        public object GetResult(uint jobId) => Run(() => implementation.GetResult(jobId));
        public T GetResult<T>(uint jobId, T defaultValue) => Run(() => implementation.GetResult(jobId, defaultValue));
        public uint CleanActiveSessionData(double maxFileAgeDays) => Run(() => implementation.CleanActiveSessionData(maxFileAgeDays));
        public uint DownloadTextBlock(long textBlockId) => Run(() => implementation.DownloadTextBlock(textBlockId));
        public uint DownloadTextBlocks(string selectionTerm) => Run(() => implementation.DownloadTextBlocks(selectionTerm));
        public uint DownloadTextBlocks(long[] textBlockIds) => Run(() => implementation.DownloadTextBlocks(textBlockIds));
        public uint DownloadTextBlocks() => Run(() => implementation.DownloadTextBlocks());
        public uint SyncTextBlocks(SRLanguage language, string applicability) => Run(() => implementation.SyncTextBlocks(language, applicability));
        public uint UploadSubmittedRecognitionJobs(int maxCount) => Run(() => implementation.UploadSubmittedRecognitionJobs(maxCount));
        public uint DeleteRecognitionJob(Guid id) => Run(() => implementation.DeleteRecognitionJob(id));
        public uint UploadSubmittedAdaptationJobs(int maxCount) => Run(() => implementation.UploadSubmittedAdaptationJobs(maxCount));
        public uint PullAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType) => Run(() => implementation.PullAcousticProfile(userId, language, deviceType));
        public uint PushAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType) => Run(() => implementation.PushAcousticProfile(userId, language, deviceType));
        public uint PushLanguageModel(long reportingGroupId) => Run(() => implementation.PushLanguageModel(reportingGroupId));
        public uint PushLexicon(long reportingGroupId) => Run(() => implementation.PushLexicon(reportingGroupId));
        public void Dispose() => Run(() => implementation.Dispose());
    }
}
