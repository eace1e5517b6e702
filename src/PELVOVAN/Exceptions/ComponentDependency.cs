namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// Enum specifies component dependency.
    /// </summary>
    public enum ComponentDependency
    {
        /// <summary>
        /// Dependency component is SAPI.
        /// </summary>
        SAPI,
        /// <summary>
        /// Dependency component is SpeechMike.
        /// </summary>
        SpeechMike,
        /// <summary>
        /// Dependency component is Speex.
        /// </summary>
        PelvovanSpeex,
        /// <summary>
        /// Dependency component is SoundTouch.
        /// </summary>
        SoundTouch
    }
}
