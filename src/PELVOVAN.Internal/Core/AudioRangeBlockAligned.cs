using System;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// A range of audio whose start and end lie on block boundaries (multiples of the block align of
    /// the audio format).
    /// </summary>
    public class AudioRangeBlockAligned : RangeBase
    {
        public enum BlockAlignmentMode
        {
            /// <summary>Start and end each move to the nearest block boundary.</summary>
            Nearest,

            /// <summary>The start moves back to the start of its block; the length is kept, made up to whole blocks.</summary>
            AlignToTheFirst
        }

        public AudioRangeBlockAligned(PositionBase start, ulong length, int blockAlign, BlockAlignmentMode mode)
            : base(start, length)
        {
            if (blockAlign <= 0)
            {
                throw new ArgumentOutOfRangeException("blockAlign");
            }

            long startValue = start.Value;
            long endValue = start.Value + (long)length;
            long alignedStart;
            long alignedEnd;
            if (mode == BlockAlignmentMode.Nearest)
            {
                alignedStart = RoundToNearest(startValue, blockAlign);
                alignedEnd = RoundToNearest(endValue, blockAlign);
            }
            else
            {
                alignedStart = startValue - (startValue % blockAlign);
                alignedEnd = alignedStart + (((long)length + blockAlign - 1) / blockAlign) * blockAlign;
            }

            this.Start = new PositionBase(alignedStart);
            this.Length = (ulong)Math.Max(0, alignedEnd - alignedStart);
        }

        private static long RoundToNearest(long value, int blockAlign)
        {
            return ((value + (blockAlign / 2)) / blockAlign) * blockAlign;
        }
    }
}
