namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The languages of the user interface inside the SDK; callers convert the public
    /// PELVOVAN.UILanguages to it by member name.
    /// </summary>
    public enum UILanguages
    {
        de_DE,
        en_US,
        fr_FR
    }
}
