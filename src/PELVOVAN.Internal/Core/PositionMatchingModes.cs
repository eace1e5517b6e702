namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// How a text position between two words is matched to an audio offset.
    /// </summary>
    public enum PositionMatchingModes
    {
        Ambiguous,
        Backward
    }
}
