using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using UnknownWord = PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord;
using PELVOVAN.Internal.DataManagement.Tables;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// Reporting group adaptation jobs (see ReportingGroupAdaptationManager).
    /// </summary>
    internal interface IReportingGroupAdaptationManager : IBackgroundJobManager<ReportingGroupAdaptationJob>
    {
        ReportingGroupAdaptationJob SubmitDocument(SpeechDocumentCore doc, bool collectData, bool accuracyLimitType);
        void SubmitUnknownWordDetectionResult(ReportingGroupAdaptationJob Job, IEnumerable<PELVOVAN.Internal.Core.DataTransferObjects.UnknownWordOccurrence> unknownWordOccurrences, SpeechDocumentCore doc, SpeechDocumentEditInfo edit, string fileName, bool uwDetectionAborted, out bool jobFinished);
        UnknownWordCollection GetUnknownWordsToAdd(int count, long reportingGroupId, out bool hasTimedOut);
        UnknownWordCollection GetUnknownWordsForPhoneticTranscription(long reportingGroupId);
        bool AppLexGenerationIsNecessary(long reportingGroupId);
        UnknownWordCollection GetUnknownWordsForAppLexGeneration(long reportingGroupId);
        void MarkUWAsAdded(UnknownWord unknownWord);
        void MarkUWAsIgnored(UnknownWord unknownWord);
        void MarkUWAsDetected(UnknownWord unknownWord);
        void DeleteUnknownWordFromDB(UnknownWord unknownWord);
        void SetFinished(ReportingGroupAdaptationJob job, bool jobHasTimedOut,out bool jobFinished);
        void CollectDataRGA(ReportingGroupAdaptationJob job, string sdFilePath);
        void DeleteJobRGA(ReportingGroupAdaptationJob job);
    }
}
