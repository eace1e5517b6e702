using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Tables;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// Background document processing jobs of one kind (see BackgroundJobManager{TJob}).
    /// </summary>
    internal interface IBackgroundJobManager<TJob> where TJob : DocumentProcessingJob
    {
        BackendNode CurrentNode { get; }
        UniqueObjectCollection<TJob, long> GetJobs();
        UniqueObjectCollection<TJob, long> GetJobs(JobStatus status, int takeCount, long minId);
        UniqueObjectCollection<TJob, long> GetJobsForRecovery(JobStatus status, int minutes);
        UniqueObjectCollection<TJob, long> GetLocalJobs(JobStatus status, int takeCount);
        void AbortJob(TJob job);
        void SkipJob(TJob job);
        void RecoverJob(TJob job, JobStatus recoveredStatus);
        void ReportError(TJob job, Exception exc);
        void ReportError(TJob job, string error);
        TemporaryFile PickJob(TJob job);
        bool RenewJobTimeStamp(TJob job);
        byte[] GetSpeechDocument(TJob job);
        void GetSpeechDocument(TJob job, string file);
    }
}
