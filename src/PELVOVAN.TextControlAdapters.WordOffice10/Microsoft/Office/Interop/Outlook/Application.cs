// Added beside the tree's own Outlook interop types (embedded-interop style): the members the code calls.
// Calls go through IDispatch by member name (no DispId), so no vtable layout is assumed.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface _Application
    {
    }

    /// <summary>
    /// The Outlook application object: its members through _Application, its events through
    /// ApplicationEvents_11_Event.
    /// </summary>
    [ComImport]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [CompilerGenerated]
    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }
}
