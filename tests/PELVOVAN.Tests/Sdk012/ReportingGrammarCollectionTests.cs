using System.Linq;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.ReportingInternal;
using Xunit;

namespace PELVOVAN.Tests.Sdk012
{
    public class ReportingGrammarCollectionTests
    {
        /// <summary>
        /// An engine that accepts every grammar call.
        /// </summary>
        private class AcceptingEngine : ISapiGrammars
        {
            private ushort nextId;
            public void SetDictationState(bool state) { }
            public void SetGrammarState(ushort ruleId, bool state) { }
            public ushort LoadWC3FormatGrammarFromMemory(byte[] dataBuffer) { return nextId++; }
            public ushort LoadSapiFormatGrammarFromMemory(byte[] dataBuffer) { return nextId++; }
            public ushort LoadGrammarFromMemory(byte[] dataBuffer) { return nextId++; }
            public void RemoveCustomGrammar(ushort ruleId) { }
            public void SwitchGrammarRule(ushort ruleId, string ruleName, bool isActive) { }
            public void AddWord(ushort ruleId, string pronunciation, string word, string category, string timestamp) { }
            public void ClearRule(ushort ruleId, string ruleName) { }
            public void SetSelectAndSayContext(SapiString text) { }
        }

        [Fact]
        public void ContentFollowsAddActivateAndRemove()
        {
            var grammars = new ReportingGrammarCollection(new GrammarRepository(new AcceptingEngine()));

            var first = grammars.Add(new byte[] { 1 });
            var second = grammars.Add(new byte[] { 2 });
            grammars.Activate(second, true);
            grammars.Remove(first);

            var item = grammars.Content.Single();
            Assert.Equal(second, item.ID);
            Assert.True(item.Active);
        }
    }
}
