using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core.DataTransferObjects
{
    /// <summary>
    /// One occurrence of an unknown word in a text: the word, an excerpt around it, the word's offset
    /// in the excerpt, and whether the word may be added to the lexicon.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    public class UnknownWordOccurrence
    {
        public UnknownWordOccurrence(string grapheme, string textSurrounding, int textPosition, UWEligibility eligibility)
        {
            this.Grapheme = grapheme;
            this.TextSurrounding = textSurrounding;
            this.TextPosition = textPosition;
            this.Eligibility = eligibility;
        }

        [DataMember]
        public string Grapheme { get; set; }

        [DataMember]
        public string TextSurrounding { get; set; }

        [DataMember]
        public int TextPosition { get; set; }

        [DataMember]
        public UWEligibility Eligibility { get; set; }
    }
}
