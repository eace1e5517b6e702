// Added beside the tree's own Word interop types (embedded-interop style): the members the code calls.
// Calls go through IDispatch by member name (no DispId), so no vtable layout is assumed.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// One entry of Editors (a user or group allowed to edit a range). Word's IID for it is not
    /// known here: this GUID is a placeholder, so an Editor returned by real Word does not cast to
    /// it. Nothing in the code reads an Editor yet.
    /// </summary>
    [ComImport]
    [Guid("1A6B6A0C-5B62-4D7F-9D8B-6D1A3B4C5E2F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface Editor
    {
    }
}
