/*
 * Gives Word's document protection modes the numeric codes that Word expects, as used by
 * _Document.ProtectionType and _Document.Protect; only the numbers matter, not their order.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.InteropServices;

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdProtectionType"), Guid("992D8289-31EF-3821-87EE-F4994C1C6F55")]
    public enum WdProtectionType
    {
        wdNoProtection = -1,
        wdAllowOnlyComments = 1,
        wdAllowOnlyFormFields = 2,
        wdAllowOnlyReading = 3,
        wdAllowOnlyRevisions = 0,
    }
}
