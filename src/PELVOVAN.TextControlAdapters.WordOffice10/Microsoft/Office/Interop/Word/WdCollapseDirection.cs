/*
 * Mirrors Word's collapse direction values, so a range can be shrunk to its start or to its end
 * position.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("2DEF3465-D4C4-369B-B91E-68C9711F3A6C"), TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdCollapseDirection")]
    public enum WdCollapseDirection
    {
        wdCollapseStart = 1,
        wdCollapseEnd = 0,
    }
}
