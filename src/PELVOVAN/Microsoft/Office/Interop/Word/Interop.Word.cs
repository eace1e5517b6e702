/*
 * Declares a small part of Word's COM automation types so managed code can start from the
 * application object, open a document through Documents, walk its Fields, read or replace each
 * field's Code and Result text, unlink or delete a field, and then save, close and quit. ComImport
 * and Guid bind each interface to the matching Word COM interface. TypeIdentifier marks each type
 * as equivalent to the type of the same name in Word's interop assembly, so values can pass
 * between the two.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// These values travel boxed in the SaveChanges argument of Close and Quit: 0 discards changes,
    /// -1 saves them and -2 leaves the choice to a prompt.
    /// </summary>
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdSaveOptions")]
    [Guid("E1B4A968-3072-3060-B6B7-1A1356D45CA2")]
    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
        wdSaveChanges = -1,
        wdPromptToSaveChanges = -2
    }

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdOpenFormat")]
    [Guid("9C1B95DA-5F16-303B-8B1C-9C846D96DE8E")]
    public enum WdOpenFormat
    {
        wdOpenFormatAuto,
        wdOpenFormatDocument,
        wdOpenFormatTemplate,
        wdOpenFormatRTF,
        wdOpenFormatText,
        wdOpenFormatUnicodeText,
        wdOpenFormatEncodedText = 5,
        wdOpenFormatAllWord = 6,
        wdOpenFormatWebPages = 7,
        wdOpenFormatXML = 8,
        wdOpenFormatXMLDocument = 9,
        wdOpenFormatXMLDocumentMacroEnabled = 10,
        wdOpenFormatXMLTemplate = 11,
        wdOpenFormatXMLTemplateMacroEnabled = 12,
        /// <summary>
        /// The two 97 names reuse the values 1 and 2 of wdOpenFormatDocument and
        /// wdOpenFormatTemplate, so converting 1 to a string may give either name.
        /// </summary>
        wdOpenFormatDocument97 = 1,
        wdOpenFormatTemplate97 = 2,
        wdOpenFormatAllWordTemplates = 13,
        wdOpenFormatXMLDocumentSerialized = 14,
        wdOpenFormatXMLDocumentMacroEnabledSerialized = 15,
        wdOpenFormatXMLTemplateSerialized = 16,
        wdOpenFormatXMLTemplateMacroEnabledSerialized = 17,
        wdOpenFormatOpenDocumentText = 18
    }

    [ComImport]
    [Guid("0002092F-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Code")]
    public interface Field
    {
        /// <summary>
        /// A SpecialName _VtblGap method reserves vtable slots without naming them. The number
        /// after the last underscore is the count, so _VtblGap1_3 skips three slots and Code takes
        /// the next one.
        /// </summary>
        [SpecialName]
        void _VtblGap1_3();

        /// <summary>
        /// Code has dispatch id 0, matching DefaultMember, so late-bound use of the field as a
        /// value reaches this property.
        /// </summary>
        Range Code { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0)] [param: In] [param: MarshalAs(UnmanagedType.Interface)] set; }

        [SpecialName]
        void _VtblGap2_4();

        /// <summary>
        /// Result is a Range like Code, so a caller reads or replaces its text through Range.Text.
        /// </summary>
        Range Result { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(4)] [param: In] [param: MarshalAs(UnmanagedType.Interface)] set; }

        [SpecialName]
        void _VtblGap3_12();

        [DispId(102)]
        void Unlink();

        [SpecialName]
        void _VtblGap4_4();

        [DispId(107)]
        void Delete();
    }

    [ComImport]
    [Guid("00020930-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface Fields : System.Collections.IEnumerable
    {
        /// <summary>
        /// Six slots are skipped so that GetEnumerator lands at its own slot.
        /// </summary>
        [SpecialName]
        void _VtblGap1_6();

        /// <summary>
        /// -4 is the standard COM dispatch id for a collection enumerator. Redeclaring
        /// GetEnumerator with new binds IEnumerable to it, which lets foreach walk Fields.
        /// </summary>
        [DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();
    }

    [ComImport]
    [Guid("0002095E-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Text")]
    public interface Range
    {
        /// <summary>
        /// Text is the only member declared here; its string crosses the boundary as a BSTR in both
        /// directions.
        /// </summary>
        string Text { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }

    [ComImport]
    [Guid("0002096B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface _Document
    {
        /// <summary>
        /// The gaps of 26, 133 and 129 slots keep Fields, Close and SaveAs in their slots. Members
        /// must stay in this order, because adding, removing or moving any of them sends every
        /// later call to a different Word method.
        /// </summary>
        [SpecialName]
        void _VtblGap1_26();

        Fields Fields { [DispId(20)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [SpecialName]
        void _VtblGap2_133();

        /// <summary>
        /// All three arguments are optional ref object values. C# callers may omit them or pass
        /// Type.Missing, and SaveChanges takes a WdSaveOptions value.
        /// </summary>
        [DispId(1105)]
        void Close([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);

        [SpecialName]
        void _VtblGap3_129();

        /// <summary>
        /// Every argument is optional. Any argument a caller leaves out is passed as a missing
        /// value, so the call still fills all sixteen slots.
        /// </summary>
        [DispId(376)]
        void SaveAs([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object FileFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object LockComments, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Password, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePassword, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ReadOnlyRecommended, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object EmbedTrueTypeFonts, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveNativePictureFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveFormsData, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveAsAOCELetter, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object InsertLineBreaks, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AllowSubstitutions, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object LineEnding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddBiDiMarks);
    }

    [ComImport]
    [Guid("0002096C-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface Documents : System.Collections.IEnumerable
    {
        [SpecialName]
        void _VtblGap1_15();

        /// <summary>
        /// FileName is the only argument without Optional, so every call must supply it. Format
        /// takes a WdOpenFormat value.
        /// </summary>
        [DispId(19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Document Open([In][MarshalAs(UnmanagedType.Struct)] ref object FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ConfirmConversions, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ReadOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Revert, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Format, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Visible, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OpenAndRepair, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object DocumentDirection, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object NoEncodingDialog, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object XMLTransform);
    }

    [ComImport]
    [Guid("00020970-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface _Application
    {
        [SpecialName]
        void _VtblGap1_4();

        /// <summary>
        /// Documents is the path from the application object to Open.
        /// </summary>
        Documents Documents { [DispId(6)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [SpecialName]
        void _VtblGap2_21();

        /// <summary>
        /// Getter and setter share dispatch id 23.
        /// </summary>
        bool Visible { [DispId(23)] get; [DispId(23)][param: In] set; }

        [SpecialName]
        void _VtblGap3_85();

        /// <summary>
        /// Quit follows the same optional ref object pattern as _Document.Close, with SaveChanges
        /// taking a WdSaveOptions value.
        /// </summary>
        [DispId(1105)]
        void Quit([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);
    }
}
