using System;
namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The range of a text is defined by the invariant zero position before the whole text 
    /// and the invariant end position after the whole text.
    /// </summary>
    [Serializable]
    public class TextRangeBase
    {
        public TextRangeBase()
        {
        }

        public TextRangeBase(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; set; }

        public int End { get; set; }

        public int Length
        {
            // Nothing enforces End >= Start, so a reversed range gives a negative length.
            get { return End - Start; }
        }


        public bool Contains(int position)
        {
            // Both ends are inclusive. Range 3-7 contains 3 and 7, and its Length is 4.
            return Start <= position && position <= End;
        }

        public override string ToString()
        {
            return Start + "-" + End;
        }
    }
}
