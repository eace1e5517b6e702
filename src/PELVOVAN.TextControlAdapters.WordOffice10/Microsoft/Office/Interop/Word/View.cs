// Added beside the tree's own Word interop types (embedded-interop style): the members the code calls.
// Calls go through IDispatch by member name (no DispId), so no vtable layout is assumed.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The view settings of a Word window: the revision and comment display that TrackChangesInfo
    /// reads and restores, and the zoom.
    /// </summary>
    [ComImport]
    [Guid("000209A5-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface View
    {
        bool ShowComments { get; set; }

        bool ShowRevisionsAndComments { get; set; }

        bool ShowInsertionsAndDeletions { get; set; }

        WdRevisionsView RevisionsView { get; set; }

        Zoom Zoom { get; }
    }
}
