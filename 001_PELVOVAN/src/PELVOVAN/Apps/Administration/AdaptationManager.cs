using System;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// The adaptation store as the Administration program shows it (AdaStoreDetailsviewControl,
    /// AdaStoreGridLayoutProvider).
    /// </summary>
    public static class AdaptationManager
    {
        /// <summary>
        /// One entry of the adaptation store: an adaptation job submitted for a speech document.
        /// </summary>
        public sealed class AdaptationStoreObject
        {
            public Guid Id { get; set; }
            public Guid SpeechDocumentId { get; set; }
            public SpeechRecognitionLanguage Language { get; set; }
            public DateTime SubmitDate { get; set; }
            public DateTime LastStatusChange { get; set; }
            public JobStatus Status { get; set; }
            public string User { get; set; }
            public string ReportingGroup { get; set; }
            public InputDevice DeviceTyp { get; set; }
            public bool DataCollection { get; set; }
            public ProfileType Type { get; set; }
        }
    }
}
