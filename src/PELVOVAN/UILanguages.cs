namespace PELVOVAN
{
    /// <summary>
    /// Languages supported by the PELVOVAN user interface.
    /// </summary>
    public enum UILanguages
    {
        /// <summary>
        /// Deutsch
        /// </summary>
        de_DE,
        /// <summary>
        /// American English
        /// </summary>
        en_US,
        /// <summary>
        /// Français
        /// </summary>
        fr_FR
    }
}
