/*
 * Names Word's two revision views, which show a document either with tracked changes applied or as
 * it was before them.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.InteropServices;

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdRevisionsView"), Guid("42CE0331-0571-3322-AEB3-2309B4794847")]
    public enum WdRevisionsView
    {
        wdRevisionsViewFinal = 0,
        wdRevisionsViewOriginal = 1,
    }
}
