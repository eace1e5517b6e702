using System;
using System.Linq;
using PELVOVAN.Internal.Core;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class RecognitionResultTests
    {
        private const string ResultXml =
            "<PELVOVANRecognitionResult Type=\"partial\">" +
            "<Text DisplayAttributes=\"02\">Lunge frei, unauffällig</Text>" +
            "<WordList>" +
            "<Word Grapheme=\"Lunge\" AudioOffset=\"0\" AudioLength=\"3999\" DisplayAttributes=\"02\" />" +
            "<Word Grapheme=\"frei\" AudioOffset=\"4001\" AudioLength=\"2000\" DisplayAttributes=\"00\" />" +
            "<Word Grapheme=\"Komma\" AudioOffset=\"6001\" AudioLength=\"1000\" DisplayAttributes=\"02\" />" +
            "<Word Grapheme=\"keine\" AudioOffset=\"7001\" AudioLength=\"999\" DisplayAttributes=\"02\" />" +
            "<Word Grapheme=\"Befunde\" AudioOffset=\"8000\" AudioLength=\"2000\" DisplayAttributes=\"00\" />" +
            "</WordList>" +
            "<Replacements>" +
            "<Replacement Text=\",\" First=\"2\" Count=\"1\" DisplayAttributes=\"02\" />" +
            "<Replacement Text=\"unauffällig\" First=\"3\" Count=\"2\" DisplayAttributes=\"00\" />" +
            "</Replacements>" +
            "<Rule ID=\"0\" Name=\"dictation\" Confidence=\"0.75\" />" +
            "</PELVOVANRecognitionResult>";

        [Fact]
        public void ResultXmlBecomesWordsWithReplacementsAndBlockAlignedAudio()
        {
            PELVOVANRecognitionResult result = PELVOVANRecognitionResult.Deserialize(ResultXml, 2);

            Assert.NotEqual(Guid.Empty, result.Id);
            Assert.Equal(0.75f, result.Confidence);
            Assert.Equal("Lunge frei, unauffällig", result.RecognizedText);
            Assert.Equal(new[] { "Lunge", "frei", ",", "unauffällig" }, result.WordList.Select(w => w.Grapheme));
            Assert.Equal(new[] { 0, 6, 10, 12 }, result.WordList.Select(w => w.CharacterPositionOffset));
            Assert.All(result.WordList, w => Assert.True(w.AudioOffset % 2 == 0 && w.AudioLength % 2 == 0));

            // Nearest block: 3999 ends at 4000; the merged word runs from "keine" to the end of "Befunde".
            Assert.Equal(4000, result.WordList[0].AudioLength);
            Assert.Equal(7002, result.WordList[3].AudioOffset);
            Assert.Equal(10000, result.WordList[3].AudioOffset + result.WordList[3].AudioLength);
        }

        [Fact]
        public void OnlyAPartialResultGetsAnId()
        {
            string finalXml = ResultXml.Replace("Type=\"partial\"", "Type=\"final\"");

            Assert.Equal(Guid.Empty, PELVOVANRecognitionResult.Deserialize(finalXml, 2).Id);
        }

        [Fact]
        public void AResultWithoutTypeIsReadAsFinal()
        {
            string untypedXml = ResultXml.Replace(" Type=\"partial\"", string.Empty);

            PELVOVANRecognitionResult result = PELVOVANRecognitionResult.Deserialize(untypedXml, 2);

            Assert.Equal(Guid.Empty, result.Id);
            Assert.Equal("Lunge frei, unauffällig", result.RecognizedText);
        }

        [Fact]
        public void OverlappingWordsAreRejected()
        {
            string overlapping = ResultXml.Replace("AudioOffset=\"4001\"", "AudioOffset=\"3000\"");

            Assert.Throws<Exception>(() => PELVOVANRecognitionResult.Deserialize(overlapping, 2));
        }
    }
}
