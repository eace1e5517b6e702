namespace PELVOVAN.Internal.Common
{
    using System;

    /// <summary>
    /// Language of speech recognition, by Windows language id (the values of the public
    /// SpeechRecognitionLanguage). Stored as languageId in the datasite.
    /// </summary>
    [Serializable]
    public enum SRLanguage
    {
        /// <summary>No language given: matches any language.</summary>
        Any = 0,
        NotSpecified = Any,
        Undefined = Any,
        Unknown = Any,
        DE_DE = 1031,
        ENU = 1033,
        FR_FR = 1036,
        IT_IT = 1040,
        EN_GB = 2057
    }
}
