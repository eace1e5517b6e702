using System;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// A position (an offset, e.g. in bytes of audio).
    /// </summary>
    public class PositionBase : IComparable<PositionBase>
    {
        public PositionBase(long value)
        {
            this.Value = value;
        }

        public long Value { get; set; }

        /// <summary>
        /// The distance between this position and the other one (never negative).
        /// </summary>
        public long Distance(PositionBase other)
        {
            return Math.Abs(this.Value - other.Value);
        }

        public int CompareTo(PositionBase other)
        {
            return this.Value.CompareTo(other.Value);
        }
    }
}
