namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// The outcome of comparing a speech document with a baseline (<see cref="XmlSpeechDoc.PrintDifferences"/>):
    /// the limits allowed and the differences found.
    /// </summary>
    internal class SpeechDocComparison
    {
        /// <summary>Allowed difference of the sound lengths, in milliseconds.</summary>
        public int AllowedSoundLengthDifference { get; set; }

        /// <summary>Difference of the sound lengths found, in milliseconds.</summary>
        public int SoundLengthDifference { get; set; }

        /// <summary>Allowed edit distance of the corrected and of the recognized text.</summary>
        public int AllowedEditDistance { get; set; }

        /// <summary>Edit distance of the corrected text.</summary>
        public int CorrEditDistance { get; set; }

        /// <summary>Edit distance of the recognized text.</summary>
        public int RcgEditDistance { get; set; }

        /// <summary>Character error rate of the corrected text.</summary>
        public double CorrectionCharacterErrorRate { get; set; }

        /// <summary>Character error rate of the recognized text.</summary>
        public double CharacterErrorRate { get; set; }
    }
}
