/*
 * Adds a fixed length to a section position, taken either from a name and position or copied from
 * an existing position; Move shifts the start but leaves the length unchanged.
 */
using System;
namespace PELVOVAN.Internal.Core
{
internal class TextRangeWithSection : TextPositionWithSection
{
    private readonly int length;
    public TextRangeWithSection(String sectionName, int position, int length)
        : base(sectionName, position)
    {
        this.length = length;
    }

    public TextRangeWithSection(TextPositionWithSection start, int length)
        : base(start)
    {
        this.length = length;
    }

    public int Length
    {
        get { return this.length; }
    }
}
}
