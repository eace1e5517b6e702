namespace PELVOVAN.Internal.Common
{
    using System;

    /// <summary>
    /// The background work a backend node does; a node may do several.
    /// </summary>
    [Flags]
    public enum BackendActivity
    {
        None = 0,
        DeferredRecognition = 0x01,
        AcousticAdaptation = 0x02,
        ReportingGroupAdaptation = 0x04,
        FrontendRemote = 0x08
    }
}
