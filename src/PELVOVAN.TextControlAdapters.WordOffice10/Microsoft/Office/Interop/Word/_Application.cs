/*
 * Covers the parts of the Word application object that are used here: open documents, visibility,
 * version, options, shutting down, and converting point sizes to screen pixels.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [TypeIdentifier, DefaultMember("Name"), ComImport, Guid("00020970-0000-0000-C000-000000000046")]
    public interface _Application
    {
        Documents Documents { [DispId(6)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        bool Visible { [DispId(23)] get; [DispId(23)] [param: In] set; }

        string Version { [DispId(24)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        Options Options { [DispId(93)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Each of the three arguments is an optional VARIANT passed by reference.
        /// </summary>
        [DispId(1105)]
        void Quit([In, MarshalAs(UnmanagedType.Struct), Optional] ref object SaveChanges, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object OriginalFormat, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object RouteDocument);

        /// <summary>
        /// fVertical selects the vertical screen resolution for the conversion instead of the
        /// horizontal one.
        /// </summary>
        [DispId(387)]
        float PointsToPixels([In] float Points, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object fVertical);
    }
}
