namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// All languages that are supported (or will be supported) by speech recognition.
    /// </summary>
    public enum SpeechRecognitionLanguage
    {
        /// <summary>
        /// Any supported language.
        /// </summary>
        Any = 0,
        /// <summary>
        /// Danish (Denmark)
        /// </summary>
        DA_DK = 1030,
        /// <summary>
        /// German (Germany)
        /// </summary>
        DE_DE = 1031,
        /// <summary>
        /// English (Canada)
        /// </summary>
        EN_CA = 4105,
        /// <summary>
        /// English (Great Britain)
        /// </summary>
        EN_GB = 2057,
        /// <summary>
        /// English (USA)
        /// </summary>
        EN_US = 1033,
        /// <summary>
        /// Spanish (Spain)
        /// </summary>
        ES_ES = 3082,
        /// <summary>
        /// French (France)
        /// </summary>
        FR_FR = 1036,
        /// <summary>
        /// Italian (Italy)
        /// </summary>
        IT_IT = 1040,
        /// <summary>
        /// Norwegian (Bokmål)
        /// </summary>
        NB_NO = 1044,
        /// <summary>
        /// Dutch (the Netherlands)
        /// </summary>
        NL_NL = 1043,
        /// <summary>
        /// Portuguese (Brazil)
        /// </summary>
        PT_BR = 1046,
        /// <summary>
        /// Portuguese (Portugal)
        /// </summary>
        PT_PT = 2070,
        /// <summary>
        /// Swedish (Sweden)
        /// </summary>
        SV_SE = 1053
    }
}
