namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A word of a document together with its normalized form (which may be several words).
    /// </summary>
    internal class NormalizedDocumentWord : DocumentWord
    {
        public NormalizedDocumentWord(DocumentWord word, string normalizedGrapheme)
            : base(word)
        {
            this.NormalizedGrapheme = normalizedGrapheme;
        }

        public NormalizedDocumentWord(NormalizedDocumentWord word)
            : base(word)
        {
            this.NormalizedGrapheme = word.NormalizedGrapheme;
        }

        public string NormalizedGrapheme { get; private set; }
    }
}
