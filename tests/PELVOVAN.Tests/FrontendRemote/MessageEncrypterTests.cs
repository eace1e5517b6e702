using System.Linq;
using System.Text;
using PELVOVAN.Reporting.FrontendRemote.MessageFormatters;
using Xunit;

namespace PELVOVAN.Tests.FrontendRemote
{
    public class MessageEncrypterTests
    {
        [Fact]
        public void MessageBodyEncryptedByOneSideIsDecryptedByTheOther()
        {
            const string body = "<AppendAudio xmlns=\"http://brivarel.net/2020-08-06/FrontendRemote\">ÄÖÜ 42</AppendAudio>";

            byte[] encrypted = MessageEncrypter.Encrypt(body);

            Assert.False(encrypted.SequenceEqual(Encoding.UTF8.GetBytes(body)));
            Assert.Equal(body, MessageEncrypter.Decrypt(encrypted));
        }
    }
}
