using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>
    /// The grammar side of a recognizer (local engine or frontend-remote client), as
    /// GrammarRepository drives it. Grammar ids are ushort; ushort.MaxValue means not loaded.
    /// </summary>
    internal interface ISapiGrammars
    {
        void SetDictationState(bool state);

        void SetGrammarState(ushort ruleId, bool state);

        ushort LoadWC3FormatGrammarFromMemory(byte[] dataBuffer);

        ushort LoadSapiFormatGrammarFromMemory(byte[] dataBuffer);

        ushort LoadGrammarFromMemory(byte[] dataBuffer);

        void RemoveCustomGrammar(ushort ruleId);

        void SwitchGrammarRule(ushort ruleId, string ruleName, bool isActive);

        void AddWord(ushort ruleId, string pronunciation, string word, string category, string timestamp);

        void ClearRule(ushort ruleId, string ruleName);

        void SetSelectAndSayContext(SapiString text);
    }
}
