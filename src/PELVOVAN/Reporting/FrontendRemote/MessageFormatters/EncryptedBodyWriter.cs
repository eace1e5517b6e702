/*
 * Encrypts a body string once at construction and writes it as a single Binary element holding
 * base64 text, which is the shape MessageEncrypter.DecryptMessage reads back.
 */
using System.ServiceModel.Channels;
using System.Xml;

namespace PELVOVAN.Reporting.FrontendRemote.MessageFormatters
{
    internal class EncryptedBodyWriter : BodyWriter
    {
        private readonly byte[] _binaryEncrypted;

        public EncryptedBodyWriter(string bodyContents) : base(true)
        {

            _binaryEncrypted = MessageEncrypter.Encrypt(bodyContents);
        }

        /// <summary>
        /// Every call rewrites the same cached bytes.
        /// </summary>
        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            writer.WriteStartElement("Binary");
            writer.WriteBase64(_binaryEncrypted, 0, _binaryEncrypted.Length);
            writer.WriteEndElement();
        }
    }
}
