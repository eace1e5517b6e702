namespace PELVOVAN.Internal.Common
{
    using System;

    /// <summary>
    /// What a recognition profile (and the job using it) is for.
    /// </summary>
    [Serializable]
    public enum ProfileType
    {
        Unspecified = 0,
        Standard = 1,
        FrontendRecognition = 2,
        FrontendRemoteRecognition = 3,
        DeferredRecognition = 4,
        AcousticAdaptation = 5,
        ReportingGroupAdaptation = 6,
        Remote = 7,
        Raw = 8
    }
}
