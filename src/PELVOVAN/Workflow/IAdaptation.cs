/*
 * Declares training flags and an adaptation contract that takes either a speech document or raw
 * training data, given in memory or as file paths.
 */
using System;

namespace PELVOVAN.Workflow
{
    /// <summary>
    /// Flags combine, so a value of 3 requests both acoustic and reporting group training.
    /// </summary>
    [Flags]
    public enum TrainingFlags
    {
        None = 0,
        DoAcousticTraining = 1,
        DoReportingGroupTraining = 2
    }
}

namespace PELVOVAN.Workflow.Interfaces
{
    public interface IAdaptation
    {
        void Submit(Reporting.SpeechDocument speechDocument);
        void SubmitTrainingDataFromMemory(string authorName, string reportingGroupName, TrainingFlags trainingFlags, string referenceTextData, byte[] waveData, bool isTelephonyData);
        void SubmitTrainingDataFromFile(string authorName, string reportingGroupName, TrainingFlags trainingFlags, string referenceTextFilePath, string waveFilePath, bool isTelephonyFile);
    }
}
