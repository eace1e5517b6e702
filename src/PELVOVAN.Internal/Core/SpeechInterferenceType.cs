namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The interference the recognizer reports (its interference number, cast to this type).
    /// </summary>
    public enum SpeechInterferenceType : ushort
    {
        CrossTalk,
        EngineRecoveredFromFailure,
        RecogRestart,
        RECO_E_GRAMMAR_NOT_ACTIVATED,
        RECO_E_NO_SPEECH_RULE_ACTIVATED,
        RECO_E_NO_VALID_RULE
    }
}
