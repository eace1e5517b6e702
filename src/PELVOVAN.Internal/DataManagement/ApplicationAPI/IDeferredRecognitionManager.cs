using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// Deferred recognition jobs (see DeferredRecognitionManager).
    /// </summary>
    internal interface IDeferredRecognitionManager : IBackgroundJobManager<DeferredRecognitionJob>
    {
        DeferredRecognitionJob SubmitSpeechDocument(SpeechDocumentCore document, int priority, string integrationString, bool autoRetrieve);
        void SubmitRecognitionResult(DeferredRecognitionJob job, byte[] bytes);
    }
}
