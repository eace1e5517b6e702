/*
 * Swaps a WCF message's body for an encrypted or a decrypted copy. EncryptMessage reads the body
 * as outer XML and hands it to EncryptedBodyWriter, which calls Encrypt. DecryptMessage reads the
 * base64 text of that single element and hands it to DecryptBodyWriter, which calls Decrypt when
 * the body is written. Both methods build a new message under the caller's action and copy the old
 * message's properties onto it. Encrypt and Decrypt share one static key, fetched on first use.
 */
using System.ServiceModel.Channels;
using PELVOVAN.Internal.Common.Utils;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace PELVOVAN.Reporting.FrontendRemote.MessageFormatters
{
    internal static class MessageEncrypter
    {
        /// <summary>
        /// Holds the key bytes from Encrypter.GetKeyBytes. Whichever of Encrypt or Decrypt runs
        /// first fills it, and later calls reuse it.
        /// </summary>
        private static byte[] _encryptedkeybytes;

        internal static Message EncryptMessage(Message message, string Action) {
            string content;
            using (var bodyReader = message.GetReaderAtBodyContents())
            {
                // Mono hands the reader before the first body element, .NET on it.
                bodyReader.MoveToContent();
                content = bodyReader.ReadOuterXml();
            }

            var encryptedMessage = Message.CreateMessage(message.Version, Action, new EncryptedBodyWriter(content));

            try {
                // If copying the properties fails, the new message is closed before the exception
                // is rethrown, so the caller never gets a half-built message.
                encryptedMessage.Properties.CopyProperties(message.Properties);
            } catch {
                encryptedMessage.Close();
                throw;
            }

            return encryptedMessage;
        }

        internal static Message DecryptMessage(Message message, string Action) {
            string bodyContent;
            using (var bodyReader = message.GetReaderAtBodyContents())
            {
                // The reader starts on the wrapper element written by EncryptedBodyWriter. One
                // Read moves onto its text, so ReadContentAsString returns the base64 payload.
                bodyReader.Read();
                bodyContent = bodyReader.ReadContentAsString();
            }

            var encryptedMessage = Message.CreateMessage(message.Version, Action, new DecryptBodyWriter(bodyContent));

            try {
                encryptedMessage.Properties.CopyProperties(message.Properties);
            } catch {
                encryptedMessage.Close();
                throw;
            }

            return encryptedMessage;
        }

        internal static byte[] Encrypt(string inputText)
        {
            // The text is encoded as UTF-8, which matches the UTF-8 decoding in Decrypt.
            using (var rawstream = new MemoryStream(Encoding.UTF8.GetBytes(inputText)))
            using (var encryptedstream = new MemoryStream())
            {
                if (_encryptedkeybytes == null)
                {
                    _encryptedkeybytes = Encrypter.GetKeyBytes(Encrypter.PasswordType.BrivarelHub);
                }
                    
                Encrypter.Encrypt<RijndaelManaged>(rawstream, encryptedstream, _encryptedkeybytes);
                return encryptedstream.ToArray();
            }
        }

        internal static string Decrypt(byte[] inputBinary)
        {
            using (var encryptedstream = new MemoryStream(inputBinary))
            using (var decryptedstream = new MemoryStream())
            {
                if (_encryptedkeybytes == null)
                {
                    _encryptedkeybytes = Encrypter.GetKeyBytes(Encrypter.PasswordType.BrivarelHub);
                }
                    
                Encrypter.Decrypt<RijndaelManaged>(encryptedstream, decryptedstream, _encryptedkeybytes);
                return Encoding.UTF8.GetString(decryptedstream.ToArray());
            }
        }
    }
}
