/*
 * Lists Word's special editor groups as negative codes; the numbers are what cross to Word, not
 * the declaration order.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.InteropServices;

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdEditorType"), Guid("3BD9B6CC-D6CF-34C9-A032-B9131B8081D4")]
    public enum WdEditorType
    {
        wdEditorEveryone = -1,
        wdEditorOwners = -4,
        wdEditorEditors = -5,
        wdEditorCurrent = -6
    }
}
