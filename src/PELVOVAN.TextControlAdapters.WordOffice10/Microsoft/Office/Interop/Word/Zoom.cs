/*
 * Holds a view's zoom level as a whole percentage, which is also the interface's default member.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [TypeIdentifier, DefaultMember("Percentage"), ComImport, Guid("000209A6-0000-0000-C000-000000000046")]
    public interface Zoom
    {
        int Percentage { [DispId(0)] get; [DispId(0)] [param: In] set; }
    }
}
