using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Interfaces;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class GrammarRepositoryTests
    {
        /// <summary>
        /// An engine that accepts every grammar call and keeps the last dictation state and the
        /// last state of the select-and-say grammar's top-level rules.
        /// </summary>
        private class RecordingEngine : ISapiGrammars
        {
            public bool? DictationState;
            public bool? TopLevelRules;
            public void SetDictationState(bool state) { DictationState = state; }
            public void SetGrammarState(ushort ruleId, bool state) { }
            public ushort LoadWC3FormatGrammarFromMemory(byte[] dataBuffer) { return 1; }
            public ushort LoadSapiFormatGrammarFromMemory(byte[] dataBuffer) { return 1; }
            public ushort LoadGrammarFromMemory(byte[] dataBuffer) { return 1; }
            public void RemoveCustomGrammar(ushort ruleId) { }
            public void SwitchGrammarRule(ushort ruleId, string ruleName, bool isActive) { if (ruleId == 0 && ruleName == null) TopLevelRules = isActive; }
            public void AddWord(ushort ruleId, string pronunciation, string word, string category, string timestamp) { }
            public void ClearRule(ushort ruleId, string ruleName) { }
            public void SetSelectAndSayContext(SapiString text) { }
        }

        [Fact]
        public void ForcedResyncKeepsDictationOffInNumbersOnlyMode()
        {
            var engine = new RecordingEngine();
            var grammars = new GrammarRepository(engine);
            grammars.IsDictationActive = true;
            grammars.ActivateNumbersOnly(true);

            grammars.ForceSynchWithSapi = true;
            grammars.SynchronizeWithSapi();

            Assert.False(engine.DictationState);
        }

        [Fact]
        public void LeavingNumbersOnlyModeKeepsAnInactiveSelectAndSayGrammarOff()
        {
            var engine = new RecordingEngine();
            var grammars = new GrammarRepository(engine);
            grammars.ActivateNumbersOnly(true);

            grammars.ActivateNumbersOnly(false);

            Assert.False(engine.TopLevelRules);
        }
    }
}
