using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Synchronization;
using Xunit;

namespace PELVOVAN.Tests.DataManagement
{
    public class SyncRequestTests
    {
        [Fact]
        public void ParsedCommandGivesBackTheFunctionAndItsParameters()
        {
            var id = Guid.NewGuid();
            object[] parameters = { id, 42L, 1.5, "say \"hi\"", SRLanguage.DE_DE, true };

            object[] parsed = Serialization.ParseRequest(Serialization.CreateCommand("PushLexicon", parameters));

            Assert.Equal(new object[] { "PushLexicon", id, 42L, 1.5, "say \"hi\"", SRLanguage.DE_DE, true }, parsed);
        }
    }
}
