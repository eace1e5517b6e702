/*
 * Describes a Word window for COM calls. Each member is bound to Word's dispatch identifier, and
 * the window leads back to its document, selection and view.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport, DefaultMember("Caption"), TypeIdentifier, Guid("00020962-0000-0000-C000-000000000046")]
    public interface Window
    {
        Document Document { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Selection Selection { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        string Caption { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        View View { [DispId(14)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// obj is marshaled as an IDispatch, so it must be a Word object such as a Range; Start is
        /// optional.
        /// </summary>
        [DispId(111)]
        void ScrollIntoView([In, MarshalAs(UnmanagedType.IDispatch)] object obj, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object Start);

        /// <summary>
        /// Reports where obj sits on screen, in pixels, through the four out values.
        /// </summary>
        [DispId(112)]
        void GetPoint(out int ScreenPixelsLeft, out int ScreenPixelsTop, out int ScreenPixelsWidth, out int ScreenPixelsHeight, [In, MarshalAs(UnmanagedType.IDispatch)] object obj);
    }
}
