/*
 * Plain data holder for a pronunciation, its lexicon source and its part of speech.
 */
namespace PELVOVAN.Common
{
    public class PhoneticTranscription
    {
        public string Pronunciation { get; set; }

        public string LexiconSource { get; set; }

        public string PartOfSpeech { get; set; }
    }
}
