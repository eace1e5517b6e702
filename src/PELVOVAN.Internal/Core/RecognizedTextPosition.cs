namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A character position in the recognized text of a result (as opposed to the corrected text).
    /// </summary>
    public struct RecognizedTextPosition
    {
        public RecognizedTextPosition(int position)
        {
            this.Position = position;
        }

        public int Position { get; }

        /// <summary>
        /// The distance between two positions (a length in the recognized text).
        /// </summary>
        public static RecognizedTextPosition operator -(RecognizedTextPosition end, RecognizedTextPosition start)
        {
            return new RecognizedTextPosition(end.Position - start.Position);
        }
    }
}
