using System;
using PELVOVAN.Internal.Core;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class SpeechDocumentHistoryTests
    {
        private static SpeechDocumentEditInfo Session(SpeechDocumentEditReason reason, string author, long cumulativeAudioLength)
        {
            return new SpeechDocumentEditInfo { EditReason = reason, AuthorName = author, AudioLength = cumulativeAudioLength };
        }

        [Fact]
        public void SecondAuthorWithoutNewAudioKeepsTheDocumentEligibleForAcousticAdaptation()
        {
            var history = new SpeechDocumentHistory
            {
                Session(SpeechDocumentEditReason.FrontEndRecognition, "anna", 5000),
                Session(SpeechDocumentEditReason.ManualEdit, "ben", -1),
                Session(SpeechDocumentEditReason.FrontEndRecognition, "ben", 5000),
                Session(SpeechDocumentEditReason.FrontEndRecognition, "anna", 8000),
            };

            AcousticAdaptationEligibility eligibility = history.GetEligiblityForAcousticAdaptation(Guid.NewGuid());

            Assert.True(eligibility.Eligible);
            Assert.True(eligibility.IsMultiAuthor);
            Assert.Equal(8000, eligibility.SoundAmountFirstAuthor);
            Assert.Equal(new[] { "anna", "ben" }, eligibility.ContributingAuthors);
        }

        [Fact]
        public void SecondAuthorWithUnknownAudioLengthKeepsTheDocumentEligible()
        {
            var history = new SpeechDocumentHistory
            {
                Session(SpeechDocumentEditReason.FrontEndRecognition, "anna", 5000),
                Session(SpeechDocumentEditReason.FrontEndRecognition, "ben", -1),
            };

            AcousticAdaptationEligibility eligibility = history.GetEligiblityForAcousticAdaptation(Guid.NewGuid());

            Assert.True(eligibility.Eligible);
            Assert.Equal(0, eligibility.SoundAmountSubSeqAuthors);
        }

        [Fact]
        public void SecondAuthorAddingAudioMakesTheDocumentIneligible()
        {
            var history = new SpeechDocumentHistory
            {
                Session(SpeechDocumentEditReason.FrontEndRecognition, "anna", 5000),
                Session(SpeechDocumentEditReason.ImportSound, "ben", 9000),
            };

            AcousticAdaptationEligibility eligibility = history.GetEligiblityForAcousticAdaptation(Guid.NewGuid());

            Assert.False(eligibility.Eligible);
            Assert.Equal(4000, eligibility.SoundAmountSubSeqAuthors);
        }
    }
}
