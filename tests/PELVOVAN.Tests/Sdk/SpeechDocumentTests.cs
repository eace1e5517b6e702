using System;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Reporting;
using Xunit;

namespace PELVOVAN.Tests.Sdk
{
    public class SpeechDocumentTests
    {
        [Fact]
        public void SavedDocumentOpensThroughTheSdkAndExportsAFieldAsText()
        {
            var core = new SpeechDocumentCore();
            core.BeginEditing("anna", SpeechDocumentEditReason.AuthorEdit, -1, -1);
            core.AddSubDocument("Findings");
            core.AddCorrectedText("Lung clear.\nNo effusion.");
            core.EndEditing(true, null);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            try
            {
                core.Serialize(path + ".sd", true, false);
                var document = new SpeechDocument(path + ".sd");
                document.ExtractTextDocument("Findings", path + ".txt", SpeechDocumentExportFormats.UTF8);

                Assert.Equal("Lung clear." + Environment.NewLine + "No effusion.", File.ReadAllText(path + ".txt"));
            }
            finally
            {
                File.Delete(path + ".sd");
                File.Delete(path + ".txt");
            }
        }

        [Fact]
        public void AnonymizerMasksTheCapturedRecognizedWordAndHashesTheAuthor()
        {
            var core = new SpeechDocumentCore();
            core.BeginEditing("anna", SpeechDocumentEditReason.FrontEndRecognition, -1, -1);
            core.Header.ModificationHistory.Current.Language = SRLanguage.DE_DE;
            SubDocument findings = core.AddSubDocument("Findings");
            core.AddCorrectedText("Patient ");
            int moved;
            findings.AddRecognitionResult(8, PELVOVANRecognitionResult.Deserialize(
                "<PELVOVANRecognitionResult Type=\"partial\"><Text DisplayAttributes=\"02\">Meier</Text><WordList>"
                + "<Word Grapheme=\"Meier\" AudioOffset=\"0\" AudioLength=\"16000\" DisplayAttributes=\"02\" /></WordList></PELVOVANRecognitionResult>", 2), string.Empty, out moved);
            core.EndEditing(true, null);
            string rules = Path.GetTempFileName();
            File.WriteAllLines(rules, new[] { "[EN_US]", "'name' 'Mr (\\w+)'", "[DE_DE]", "# names after the title", "'name' 'Patient (\\w+)'" });
            // The audio is set behind the copy: speech-document audio does not serialize here
            // (its chunk names are hidden strings, see the README).
            var document = new SpeechDocument(core);
            document.GetInternalSpeechDocument().Audio = new SpeechDocumentAudio(16000, new byte[32000]);

            try
            {
                string results = document.Anonymize(rules);

                SpeechDocumentCore anonymized = document.GetInternalSpeechDocument();
                Assert.Equal("Patient ***", anonymized.GetSubDocument("Findings").Text);
                Assert.Contains("<Match>Meier</Match>", results);
                // The author is kept as the MD5 of her name.
                Assert.Equal("a70f9e38ff015afaa9ab0aacabee2e13", anonymized.Header.ModificationHistory.GetLastRecognitionSession().AuthorName);
            }
            finally
            {
                File.Delete(rules);
            }
        }
    }
}
