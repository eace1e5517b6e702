// Added beside the tree's own Outlook interop types (embedded-interop style): the members the code calls.
// Calls go through IDispatch by member name (no DispId), so no vtable layout is assumed.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The window of an Outlook item; the SDK binds to it as a text control (its WordEditor is
    /// the Word document of the item).
    /// </summary>
    [ComImport]
    [Guid("00063005-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface Inspector
    {
        Application Application { get; }

        object CurrentItem { get; }

        object WordEditor { get; }
    }
}
