// Added beside the tree's own Word interop types (embedded-interop style): the members the code calls.
// Calls go through IDispatch by member name (no DispId), so no vtable layout is assumed.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The Word application object: its methods and properties through _Application, its events
    /// through ApplicationEvents4_Event.
    /// </summary>
    [ComImport]
    [Guid("00020970-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [CompilerGenerated]
    public interface Application : _Application, ApplicationEvents4_Event
    {
    }
}
