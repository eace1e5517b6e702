using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using Xunit;

namespace PELVOVAN.Tests.Sdk
{
    public class SpeechDocumentCoreTests
    {
        [Fact]
        public void SavedDocumentOpensAgainWithItsTextAndHistory()
        {
            // Without audio: SpeechDocumentAudio writes its RIFF chunk ids through hidden strings,
            // whose stand-ins are not four characters long (see the README).
            var document = new SpeechDocumentCore();
            document.BeginEditing("anna", SpeechDocumentEditReason.AuthorEdit, -1, -1);
            document.AddSubDocument("Findings");
            document.AddCorrectedText("No abnormality.");
            document.EndEditing(true, null);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sd");

            try
            {
                document.Serialize(path, true, false);
                var opened = new SpeechDocumentCore();
                opened.Deserialize(path);

                Assert.Equal(document.Header.DocumentID, opened.Header.DocumentID);
                Assert.Equal("No abnormality.", opened.GetSubDocument("Findings").Text);
                Assert.Null(opened.Audio);
                SpeechDocumentEditInfo edit = opened.Header.ModificationHistory.Current;
                Assert.Equal(SpeechDocumentEditReason.AuthorEdit, edit.EditReason);
                Assert.Equal("anna", edit.AuthorName);
                Assert.Equal(15, edit.CorrectedTextLength);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReplacingAllTextOfASectionOfSeveralRangesKeepsTheNewText()
        {
            var document = new SpeechDocumentCore();
            SubDocument findings = document.AddSubDocument("Findings");
            document.AddCorrectedText("Lunge ");
            document.AddTextBlock("frei.");

            findings.ReplaceRangeText(0, 11, "Herz klein.");

            Assert.Equal("Herz klein.", findings.Text);
        }

        [Fact]
        public void DocumentOfAnotherMajorVersionOrOtherDataIsRefused()
        {
            byte[] otherVersion;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, "2.0");
                otherVersion = stream.ToArray();
            }

            byte[] otherData;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, 42);
                otherData = stream.ToArray();
            }

            var refused = Assert.Throws<PELVOVANUnsupportedVersionException>(() => new SpeechDocumentCore().Deserialize(otherVersion));
            Assert.Equal("2.0", refused.ActualVersion);
            Assert.Throws<SerializationException>(() => new SpeechDocumentCore().Deserialize(otherData));
        }

        [Fact]
        public void FormattedDataFormatIsToldByItsFirstBytes()
        {
            Assert.Equal(TextControlDataFormats.RtfText, SpeechDocumentCore.GetFormattedDataFormat(System.Text.Encoding.ASCII.GetBytes("{\\rtf1\\ansi x}")));
            Assert.Equal(TextControlDataFormats.XamlPackage, SpeechDocumentCore.GetFormattedDataFormat(new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x08 }));
            Assert.Equal(TextControlDataFormats.OpenXML, SpeechDocumentCore.GetFormattedDataFormat(System.Text.Encoding.Unicode.GetBytes("<?xml version=\"1.0\"?>")));
            Assert.Equal(TextControlDataFormats.Text, SpeechDocumentCore.GetFormattedDataFormat(System.Text.Encoding.UTF8.GetBytes("plain")));
        }
    }
}
