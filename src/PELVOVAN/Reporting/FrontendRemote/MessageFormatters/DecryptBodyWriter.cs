/*
 * Turns a base64 string of encrypted bytes back into an XML message body: the string is decoded
 * once at construction, and the bytes are decrypted on every write.
 */
using System.ServiceModel.Channels;
using System.Xml;
using System.IO;
using System;

namespace PELVOVAN.Reporting.FrontendRemote.MessageFormatters
{ 
    internal class DecryptBodyWriter : BodyWriter
    {
        private readonly byte[] _binaryEncrypted;

        /// <summary>
        /// Passing true makes the writer buffered, so the body can be written more than once.
        /// Invalid base64 makes this constructor throw.
        /// </summary>
        public DecryptBodyWriter(string binaryEncrypted) : base(true) {

            _binaryEncrypted = Convert.FromBase64String(binaryEncrypted);
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            // Each call decrypts the bytes again and copies every node of the plain XML into the
            // writer.
            using (var sr = new StringReader(MessageEncrypter.Decrypt(_binaryEncrypted)))
            using (var reader = XmlReader.Create(sr, new System.Xml.XmlReaderSettings {CheckCharacters = false}))
                // CheckCharacters set to false to avoid the 'Invalid high surrogate character (0xdbb8)' exception.
                writer.WriteNode(reader, true);
        }
    }
}
