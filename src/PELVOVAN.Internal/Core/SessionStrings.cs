namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Texts of the session and grammar handling: rule and property names used in the grammars, and
    /// log and error messages.
    /// </summary>
    internal static class SessionStrings
    {
        internal const string DictionaryRule = "DictionaryRule";
        internal const string NavigateRule = "NavigateRule";
        internal const string TextBlockRule = "TextBlockRule";
        internal const string InvokeFromSapiEventPropertyName = "InvokeFromSapiEvent";

        /// <summary>The id of the grammar the session loads for its own rules.</summary>
        internal const string InvokeGrammarId = "6f1c7c1e-3a52-4d38-9a56-1d2b6d7b0c11";

        internal const string EngineError_InvalidHandle = "invalid handle";
        internal const string EngineError_LoadUnloadNotAllowed = "load/unload not allowed";

        internal const string AddWord = "Added word to rule {0}: {1}";
        internal const string AddWordWarning = "Could not add word to rule {0}: {1}";
        internal const string Error_ActionNotSupportedMethodIsInternal = "This method is internal and not supported here.";
        internal const string Error_CreateGrammarRepository = "Could not create the grammar repository.";
        internal const string Error_GrammarNotFound = "Grammar {0} not found.";
        internal const string Error_InvalidEmptyGuid = "An empty id is not valid.";
        internal const string Error_LoadGrammarFromMemory = "Could not load grammar {0} from memory.";
        internal const string Error_SapiNotInitialized = "The recognizer is not initialized.";
        internal const string GrammarForceSynchDialog = "Synchronizing grammars with the recognizer (forced: {0}).";
        internal const string GrammarLoadFromMemory = "Loaded grammar {0} from memory as recognizer grammar {1}.";
        internal const string GrammarNumbersOnly = "Numbers-only grammar active: {0}.";
        internal const string GrammarSynchDialog = "Synchronizing grammar {0} (recognizer grammar {1}).";
        internal const string GrammarSynchWarning = "Grammar synchronization failed: ";
        internal const string GrammarUnload = "Unloaded grammar {0} (recognizer grammar {1}).";
        internal const string GrammarUnloadWarning = "Could not unload grammar {0} (recognizer grammar {1}): ";
        internal const string Info_SetSelectAndSayContext = "Setting the select-and-say context.";
        internal const string RemoteConnection_LoadGrammarFailed = "Loading grammar {0} over the remote connection failed.";
        internal const string RuleCleared = "Rule {0} cleared.";
        internal const string RuleClearedWarning = "Could not clear rule {0}.";
        internal const string SelectAndSayGrammarSynchDialog = "Synchronizing the select-and-say grammar.";
    }
}
