// Word and Outlook COM interop types for the demo, added beside the tree's own (PELVOVAN and the WordOffice10 adapter keep
// theirs as embedded types, which other assemblies cannot use). Only the members the demo calls
// are declared; the interfaces are IDispatch-only, so each call goes to the running Office by
// member name and no vtable layout is assumed. The GUIDs are those of Office's interfaces.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("00020970-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        Documents Documents { get; }

        Selection Selection { get; }

        bool Visible { get; set; }
    }

    /// <summary>Word's application class (CLSID), created by <c>new Application()</c>.</summary>
    [ComImport, Guid("000209FF-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("0002096C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Documents : IEnumerable
    {
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Document
    {
        string Name { get; }
    }

    [ComImport, Guid("00020975-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Selection
    {
        Range Range { get; }
    }

    [ComImport, Guid("0002095E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        string Text { get; set; }
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Inspectors Inspectors { get; }
    }

    [ComImport, Guid("00063008-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Inspectors : IEnumerable
    {
    }

    [ComImport, Guid("00063005-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Inspector
    {
        string Caption { get; }
    }
}
