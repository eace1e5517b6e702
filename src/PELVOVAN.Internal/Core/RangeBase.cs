using System;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// A range: a start position and a length; End is the first position after it.
    /// </summary>
    public class RangeBase
    {
        public RangeBase(PositionBase start, ulong length)
        {
            this.Start = new PositionBase(start.Value);
            this.Length = length;
        }

        public PositionBase Start { get; protected set; }

        public ulong Length { get; protected set; }

        public PositionBase End
        {
            get { return new PositionBase(this.Start.Value + (long)this.Length); }
        }

        /// <summary>
        /// The part both ranges cover, or null when they do not overlap (ranges that only touch do
        /// not overlap).
        /// </summary>
        public RangeBase Intersection(RangeBase other)
        {
            long start = Math.Max(this.Start.Value, other.Start.Value);
            long end = Math.Min(this.End.Value, other.End.Value);
            return end > start ? new RangeBase(new PositionBase(start), (ulong)(end - start)) : null;
        }

        public void Resize(ulong length)
        {
            this.Length = length;
        }

        /// <summary>
        /// Removes the given amount from the end of the range.
        /// </summary>
        public void TrimEnd(ulong amount)
        {
            this.Length = amount >= this.Length ? 0 : this.Length - amount;
        }

        /// <summary>
        /// Removes the given amount from the start of the range; the end stays where it is.
        /// </summary>
        public void TrimStart(ulong amount)
        {
            ulong removed = amount >= this.Length ? this.Length : amount;
            this.Start = new PositionBase(this.Start.Value + (long)removed);
            this.Length -= removed;
        }
    }
}
