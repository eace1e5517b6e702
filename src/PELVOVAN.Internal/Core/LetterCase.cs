namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The letter case an anchor's text starts with (parsed from the anchor's "beginningcase" attribute).
    /// </summary>
    public enum LetterCase
    {
        Any
    }
}
