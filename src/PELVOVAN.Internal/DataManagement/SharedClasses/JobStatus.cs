namespace PELVOVAN.Internal.Common
{
    using System;

    /// <summary>
    /// State of a background document processing job (deferred recognition, adaptation, data
    /// collection); stored as status in the job tables.
    /// </summary>
    [Serializable]
    public enum JobStatus
    {
        /// <summary>Filter value: any state.</summary>
        Any = -1,
        Pending = 0,
        Submitting = 1,
        Submitted = 2,
        Ready = 3,
        Assigned = 4,
        Downloading = 5,
        Downloaded = 6,
        AwaitingRecognition = 7,
        InProgress = 8,
        InRecognition = 9,
        InRecognitionPostprocessing = 10,
        AwaitingPostprocessing = 11,
        FinishedRecognition = 12,
        Finishing = 13,
        Finished = 14,
        Completed = 15,
        Canceled = 16,
        Failed = 17,
        Error = 18,
        InherentlyBad = 19,
        Diagnosed = 20
    }
}
