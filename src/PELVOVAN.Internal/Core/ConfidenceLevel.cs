namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The engine's confidence in a recognized rule (its EngineConfidence -1, 0, 1).
    /// </summary>
    public enum ConfidenceLevel
    {
        Undefined,
        LowConfidence,
        NormalConfidence,
        HighConfidence
    }
}
