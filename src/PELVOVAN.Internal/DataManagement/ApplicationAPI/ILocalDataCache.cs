using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// The local data cache of the applications (see LocalDataCache).
    /// </summary>
    internal interface ILocalDataCache
    {
        Guid GetLocalSystemId();
        PELVOVANDataSite.IDatabaseConnection CreateConnection(string auditTrailIdentifier);
        AuthenticationResult AuthenticateUser(string userName, string password, out User user);
        AcousticProfileCollection GetAcousticModelAssignments(String userName);
        AcousticProfileCollection GetAcousticModelAssignments(User user);
        ReportingGroupCollection GetReportingGroups();
        ReportingGroup GetReportingGroup(long reportingGroupId);
        UserCollection GetAssignedUsers(ReportingGroup reportingGroup);
        ReportingGroupCollection GetAssignedReportingGroupsByObject(User user, bool useAutomaticFallback);
        ReportingGroupCollection GetAssignedReportingGroups(String userName, bool useAutomaticFallback, out User user);
        ReportingGroupCollection GetAssignedReportingGroups(long userId, bool useAutomaticFallback, out User user);
        ReportingGroupCollection GetAssignedReportingGroups(User user);
        String GetTopicName(Guid topicPackageId);
        SRLanguage GetTopicLanguage(Guid topicPackageId);
        ActiveSessionInfo SetUpActiveSessionData(String userLogonName, InputDeviceType inputDeviceType, String reportingGroupName, ProfileType profileType);
        ISpeechEngine GetSpeechEngine(Guid speechEngineId);
        void SynchronizeLocalDBCache();
        DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository();
        DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository(JobStatus jobStatus);
        DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository(System.Guid backendNodeId);
        DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository(String propertyName, object propertyValue);
        DeferredRecognitionJob GetDeferredRecognitionJobFromCentralRepository(System.Guid deferredRecognitionDocumentId);
        User GetUserFromCentralRepository(long userId);
        UserCollection GetUsersFromCentralRepository();
        byte[] RetrieveDeferredRecognitionDocument(DeferredRecognitionJob drJob);
        void UpdateDeferredRecognitionJobStatus(DeferredRecognitionJob job, JobStatus newstatus, bool isFinalStatus);
        void RemoveDeferredRecognitionDocument(DeferredRecognitionJob deferredRecognitionJob);
        int GetNumberOfFrontendRemoteConnections();
        TextBlockCollection GetUnavailableTextBlocks(IEnumerable<TextBlock> textBlocks);
        List<TextBlockWithContent> GetTextBlocks(SRLanguage language, String topicName);
    }
}
