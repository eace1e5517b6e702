namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// How the text of a document part came about.
    /// </summary>
    public enum TextTypes
    {
        None,
        Recognized,
        CorrectedRecognized,
        TypedCorrected
    }
}
