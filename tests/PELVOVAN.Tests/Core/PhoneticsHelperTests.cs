using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class PhoneticsHelperTests
    {
        [Fact]
        public void SpokenFormsAreSplitAndAnIllegalCharacterIsRejected()
        {
            Assert.Equal(new[] { "see tee", "cat scan" }, PhoneticsHelper.SplitSpokenForms(" see tee ;cat scan,, "));

            var e = Assert.Throws<PELVOVANIllegalSpokenFormException>(() => PhoneticsHelper.ValidateSpokenForms("see tee;c4t"));
            Assert.Contains("\"c4t\", Char '4' at position 1", e.Message);
        }

        [Fact]
        public void GraphemesWithBlanksOrSapiMarkupAreNotEligible()
        {
            Assert.Equal(UWEligibility.Eligible, AdaptationContext.WordEligibilityForAdding("o'neil-smith"));
            Assert.Equal(UWEligibility.NotEligibleUnsupportedSapiCharacter, AdaptationContext.WordEligibilityForAdding("and/or"));
            Assert.Equal(UWEligibility.NotEligibleTooShort, AdaptationContext.WordEligibilityForAdding("ab"));
        }

        [Fact]
        public void TranscriptionsNeedAnAdaptationContextAndAPositiveCount()
        {
            Assert.Throws<PELVOVANTranscriptionInvalidArgumentException>(() => PhoneticsHelper.GetPhoneticTranscriptions(null, "see tee", -1, 100));
        }
    }
}
