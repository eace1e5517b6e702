namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// One element of a sequence compared by Diff: the value it is compared on, the text it stands
    /// for and its position in the text.
    /// </summary>
    internal class SequenceItem
    {
        public SequenceItem(int compareValue, string printValue, int position)
        {
            this.CompareValue = compareValue;
            this.PrintValue = printValue;
            this.Position = position;
        }

        public int CompareValue { get; }

        public string PrintValue { get; }

        public int Position { get; }
    }
}
