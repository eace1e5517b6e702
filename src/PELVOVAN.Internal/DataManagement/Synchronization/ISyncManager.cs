using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Synchronization between the local cache and the central repository (see SyncManagerImplementation).
    /// </summary>
    internal interface ISyncManager
    {
        void DisableTimeout(bool forAcousticAdaptation);
        uint CheckConnectivity();
        uint Synchronize();
        uint SynchronizeUserResources(string userLogonName, InputDeviceType inputDeviceType, string reportingGroupName, SpeechEngineUsage usageFlags);
        uint DownloadUserResources();
        SyncRequestStatus WaitJob(uint jobId);
        object GetResult(uint jobId);
        T GetResult<T>(uint jobId, T defaultValue);
        uint CleanActiveSessionData(double maxFileAgeDays);
        uint DownloadTextBlock(long textBlockId);
        uint DownloadTextBlocks(string selectionTerm);
        uint DownloadTextBlocks(long[] textBlockIds);
        uint DownloadTextBlocks();
        uint SyncTextBlocks(SRLanguage language, string applicability);
        uint UploadSubmittedRecognitionJobs(int maxCount);
        uint DeleteRecognitionJob(Guid id);
        uint UploadSubmittedAdaptationJobs(int maxCount);
        uint PullAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType);
        uint PushAcousticProfile(string userId, SRLanguage language, InputDeviceType deviceType);
        uint PushLanguageModel(long reportingGroupId);
        uint PushLexicon(long reportingGroupId);
        void Dispose();
    }
}
