/*
 * Exposes a document's windows as an enumerable collection whose indexer, dispatch identifier
 * zero, takes its index as a VARIANT.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport, Guid("00020961-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Windows : IEnumerable
    {
        Window this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
