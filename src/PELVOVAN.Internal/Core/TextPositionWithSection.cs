/*
 * Holds a position inside a named section. It has a copy constructor, a Move method that shifts
 * the position, and value equality on both section name and position.
 */
using System;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
internal class TextPositionWithSection
{
    public TextPositionWithSection(String sectionName, int position)
    {
        this.SectionName = sectionName;
        this.Position = position;
    }

    public TextPositionWithSection(TextPositionWithSection other)
    {
        this.SectionName = other.SectionName;
        this.Position = other.Position;
    }

    public string SectionName { get; private set; }
    public int Position { get; private set; }

    public void Move(int move)
    {
        // A negative move larger than the current position is logged and throws, so a position of
        // zero or more stays so. For example, position 3 with move -4 throws, while move -3 gives
        // 0.
        if (move < 0 && Math.Abs(move) > this.Position)
        {
            PELVOVANContainer.CurrentLog.Error("Can not move with negative argument on position.");
            throw new ArgumentOutOfRangeException();
        }
        this.Position = this.Position + move;
    }

    public override bool Equals(object obj)
    {
        var other = obj as TextPositionWithSection;
        if (other == null)
        {
            return false;
        }

        return other.Position == this.Position && this.SectionName.Equals(other.SectionName);
    }

    public override int GetHashCode()
    {
        // Combines the same two fields that Equals compares, so equal instances hash alike.
        return this.Position.GetHashCode() * 13 + this.SectionName.GetHashCode() * 21;
    }
}
}
