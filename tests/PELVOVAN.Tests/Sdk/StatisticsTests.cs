using System;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Reporting;
using Xunit;

namespace PELVOVAN.Tests.Sdk
{
    public class StatisticsTests
    {
        [Fact]
        public void EachDocumentBecomesOneTabSeparatedLineUnderTheHeader()
        {
            var document = new SpeechDocumentCore();
            document.BeginEditing("anna", SpeechDocumentEditReason.FrontEndRecognition, -1, -1);
            document.Header.ModificationHistory.Current.Language = SRLanguage.DE_DE;
            document.AddSubDocument("Findings");
            document.AddCorrectedText("No abnormality.");
            document.EndEditing(true, null);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            try
            {
                using (var statistics = new Statistics(folder, false, true, false, true))
                {
                    string sdName;
                    statistics.ProcessSpeechDocument(document, "DE_DE", out sdName);
                    statistics.CloseOutputFiles();
                }

                string[] lines = File.ReadAllLines(Path.Combine(folder, "Bulk_speech_stats_ReportRecString.txt"));
                Assert.Equal(2, lines.Length);
                string[] values = lines[1].Split('\t');
                Assert.Equal(lines[0].Split('\t').Length, values.Length);
                // The document, its author and the kind of its last session lead the line.
                Assert.Equal(document.Header.DocumentID.ToString(), values[0]);
                Assert.Equal("anna", values[5]);
                Assert.Equal("FrontEndRecognition", values[10]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
