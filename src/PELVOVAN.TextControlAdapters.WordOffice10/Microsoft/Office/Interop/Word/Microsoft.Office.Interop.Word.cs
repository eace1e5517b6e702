/*
 * Declares a narrow set of Word COM object model interfaces that managed code uses to search,
 * select, move through, copy, paste and read text, XML, spacing, revisions and document variables.
 * Each interface carries its COM GUID, and TypeIdentifier lets the runtime treat it as equivalent
 * to the interface with the same GUID in other assemblies. Calls bind by vtable slot, so
 * declaration order is part of the contract: every declared member must sit at its real slot. Work
 * usually starts from a Selection or Range, which hands out scoped child objects such as Find,
 * Paragraphs and Tables.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Search settings belong to a range. Because every Execute argument is optional, a search can
    /// be set up through Forward, MatchWholeWord and Text and then run with all arguments left
    /// missing.
    /// </summary>
    [ComImport, Guid("000209B0-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Find
    {
        /// <summary>
        /// SpecialName placeholders named _VtblGapN_M make the runtime skip M vtable slots (three
        /// here) instead of binding a method, so Forward lands on its real slot. They are not
        /// callable. Changing a count or dropping a gap shifts every later member onto the wrong
        /// COM method.
        /// </summary>
        [SpecialName]
        void _VtblGap1_3();
        /// <summary>
        /// Getter and setter share DispId 10, which only late-bound IDispatch callers use; calls
        /// from C# go through the vtable slot.
        /// </summary>
        bool Forward { [DispId(10)] get; [DispId(10)] [param: In] set; }
        [SpecialName]
        void _VtblGap2_11();
        bool MatchWholeWord { [DispId(0x11)] get; [DispId(0x11)] [param: In] set; }
        [SpecialName]
        void _VtblGap3_8();
        /// <summary>
        /// BStr marshaling converts between .NET strings and COM BSTRs in both directions.
        /// </summary>
        string Text { [DispId(0x16)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0x16)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [SpecialName]
        void _VtblGap4_20();
        /// <summary>
        /// All fifteen arguments are optional VARIANTs passed by reference. Pass Type.Missing, or
        /// omit them where C# allows it for COM, to fall back on the Find properties. COM binds
        /// these arguments by position, so their order must not change. The bool result reports
        /// whether a match was found.
        /// </summary>
        [DispId(0x1bc)]
        bool Execute([Optional, MarshalAs(UnmanagedType.Struct), In] ref object FindText, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchCase, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchWholeWord, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchWildcards, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchSoundsLike, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchAllWordForms, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Forward, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Wrap, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Format, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object ReplaceWith, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Replace, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchKashida, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchDiacritics, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchAlefHamza, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object MatchControl);
    }
    /// <summary>
    /// Application-wide options. Only ReplaceSelection is declared, after a gap of 78 slots.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("000209B7-0000-0000-C000-000000000046")]
    public interface Options
    {
        [SpecialName]
        void _VtblGap1_78();
        /// <summary>
        /// Decides whether typed text replaces the current selection, which affects
        /// Selection.TypeText.
        /// </summary>
        bool ReplaceSelection { [DispId(0x43)] get; [DispId(0x43)] [param: In] set; }
    }
    /// <summary>
    /// DefaultMember("Range") matches Range's DispId 0, so late-bound callers that use the default
    /// property get the paragraph's range.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("00020957-0000-0000-C000-000000000046"), DefaultMember("Range")]
    public interface Paragraph
    {
        Range Range { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap1_32();
        /// <summary>
        /// Spacing values are floats in points, read and written directly on the COM paragraph.
        /// </summary>
        float SpaceBefore { [DispId(0x6f)] get; [DispId(0x6f)] [param: In] set; }
        float SpaceAfter { [DispId(0x70)] get; [DispId(0x70)] [param: In] set; }
    }
    /// <summary>
    /// Inheriting IEnumerable lets callers use foreach over the collection. First and Last reach
    /// either end without enumerating.
    /// </summary>
    [ComImport, TypeIdentifier, DefaultMember("Item"), Guid("00020958-0000-0000-C000-000000000046")]
    public interface Paragraphs : IEnumerable
    {
        [SpecialName]
        void _VtblGap1_2();
        Paragraph First { [DispId(3)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        Paragraph Last { [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    /// <summary>
    /// Start and End are character positions within the story. Duplicate returns a separate range
    /// that can be moved or collapsed without changing this one. Child objects such as Find,
    /// Paragraphs, Tables and Fields are scoped to this range.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("0002095E-0000-0000-C000-000000000046")]
    public interface Range
    {
        string Text { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Assigning another Range here copies that range's text together with its formatting.
        /// </summary>
        Range FormattedText { [DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(2)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        int Start { [DispId(3)] get; [DispId(3)] [param: In] set; }
        int End { [DispId(4)] get; [DispId(4)] [param: In] set; }
        Font Font { [DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(5)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        Range Duplicate { [DispId(6)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap1_1();
        Tables Tables { [DispId(50)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap2_2();
        Characters Characters { [DispId(0x35)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap3_5();
        Paragraphs Paragraphs { [DispId(0x3b)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap4_3();
        /// <summary>
        /// The mode object controls what Text returns for this range, for example whether hidden
        /// text or field codes are included.
        /// </summary>
        TextRetrievalMode TextRetrievalMode { [DispId(0x3e)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0x3e)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        Fields Fields { [DispId(0x40)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap5_2();
        ParagraphFormat ParagraphFormat { [DispId(0x44e)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0x44e)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        [SpecialName]
        void _VtblGap6_2();
        Application Application { [DispId(0x3e8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap7_35();
        Find Find { [DispId(0x106)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap8_5();
        /// <summary>
        /// IndexerName exposes this indexer to other languages as the Information property. C#
        /// callers write range[WdInformation.X] and get back a boxed VARIANT that must be cast to
        /// the expected type.
        /// </summary>
        [IndexerName("Information")]
        object this[[In] WdInformation Type] { [DispId(0x139)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [SpecialName]
        void _VtblGap9_11();
        [DispId(0xffff)]
        void Select();
        [SpecialName]
        void _VtblGap10_1();
        /// <summary>
        /// Direction is an optional VARIANT. Leaving it missing lets the COM object use its default
        /// direction.
        /// </summary>
        [DispId(0x65)]
        void Collapse([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Direction);
        [SpecialName]
        void _VtblGap11_6();
        /// <summary>
        /// Unit and Count are optional VARIANTs. The int result is the number of units actually
        /// moved, which tells callers whether the range hit a boundary.
        /// </summary>
        [DispId(0x6d)]
        int Move([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count);
        [DispId(0x6e)]
        int MoveStart([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count);
        [DispId(0x6f)]
        int MoveEnd([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count);
        [SpecialName]
        void _VtblGap12_4();
        /// <summary>
        /// Cset has no Optional attribute, so callers must always supply the character set to move
        /// past.
        /// </summary>
        [DispId(0x74)]
        int MoveStartUntil([MarshalAs(UnmanagedType.Struct), In] ref object Cset, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count);
        [SpecialName]
        void _VtblGap13_2();
        [DispId(120)]
        void Copy();
        [SpecialName]
        void _VtblGap14_7();
        [DispId(0x81)]
        int Expand([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit);
        [SpecialName]
        void _VtblGap15_72();
        /// <summary>
        /// Type is a plain enum rather than a VARIANT, so it cannot be left missing.
        /// </summary>
        [DispId(0x19c)]
        void PasteAndFormat([In] WdRecoveryType Type);
        [SpecialName]
        void _VtblGap16_4();
        Editors Editors { [DispId(0x157)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// The XML property takes a parameter, so it is declared as its SpecialName accessor
        /// method. DataOnly defaults to false when omitted.
        /// </summary>
        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(0x158)]
        string get_XML([In] bool DataOnly = false);
        [SpecialName]
        void _VtblGap17_10();
        ContentControls ContentControls { [DispId(0x1a8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    /// <summary>
    /// Count gives the number of revisions without enumerating the collection.
    /// </summary>
    [ComImport, DefaultMember("Item"), Guid("00020980-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Revisions : IEnumerable
    {
        [SpecialName]
        void _VtblGap1_4();
        int Count { [DispId(5)] get; }
    }
    /// <summary>
    /// Many members share DispIds with Range, but Selection has its own vtable layout and its own
    /// gap counts. A member copied from Range must be placed by Selection's slot order, not
    /// Range's.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("00020975-0000-0000-C000-000000000046")]
    public interface Selection
    {
        string Text { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [SpecialName]
        void _VtblGap1_2();
        int Start { [DispId(3)] get; [DispId(3)] [param: In] set; }
        int End { [DispId(4)] get; [DispId(4)] [param: In] set; }
        Font Font { [DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(5)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        [SpecialName]
        void _VtblGap2_1();
        WdStoryType StoryType { [DispId(7)] get; }
        [SpecialName]
        void _VtblGap3_9();
        Cells Cells { [DispId(0x39)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap4_5();
        Fields Fields { [DispId(0x40)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap5_22();
        Range Range { [DispId(400)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Information uses DispId 0x191 here, not Range's 0x139. DispIds are per interface, and on
        /// Selection 0x139 belongs to Editors.
        /// </summary>
        [IndexerName("Information")]
        object this[[In] WdInformation Type] { [DispId(0x191)] [return: MarshalAs(UnmanagedType.Struct)] get; }
        [SpecialName]
        void _VtblGap6_16();
        Document Document { [DispId(0x3eb)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap7_2();
        /// <summary>
        /// Start and End are plain ints, and both ends move in one call.
        /// </summary>
        [DispId(100)]
        void SetRange([In] int Start, [In] int End);
        [DispId(0x65)]
        void Collapse([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Direction);
        [SpecialName]
        void _VtblGap8_6();
        [DispId(0x6d)]
        int Move([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count);
        [DispId(0x6e)]
        int MoveStart([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count);
        [SpecialName]
        void _VtblGap9_8();
        [DispId(120)]
        void Copy();
        [DispId(0x79)]
        void Paste();
        [SpecialName]
        void _VtblGap10_5();
        [DispId(0x81)]
        int Expand([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit);
        [SpecialName]
        void _VtblGap11_25();
        /// <summary>
        /// Extend chooses between extending the selection and moving a collapsed insertion point.
        /// Unit and Count pick how far to go.
        /// </summary>
        [DispId(0x1f6)]
        int MoveUp([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Extend);
        [DispId(0x1f7)]
        int MoveDown([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Count, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Extend);
        [DispId(0x1f8)]
        int HomeKey([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Extend);
        [DispId(0x1f9)]
        int EndKey([Optional, MarshalAs(UnmanagedType.Struct), In] ref object Unit, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Extend);
        [SpecialName]
        void _VtblGap12_1();
        /// <summary>
        /// Inserts at the selection. Whether a non-empty selection is replaced follows
        /// Options.ReplaceSelection.
        /// </summary>
        [DispId(0x1fb)]
        void TypeText([In, MarshalAs(UnmanagedType.BStr)] string Text);
        [SpecialName]
        void _VtblGap13_61();
        Editors Editors { [DispId(0x139)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [SpecialName]
        void _VtblGap14_3();
        /// <summary>
        /// XML is passed as a BSTR, the counterpart of Range.get_XML, and Transform is an optional
        /// VARIANT.
        /// </summary>
        [DispId(0x404)]
        void InsertXML([In, MarshalAs(UnmanagedType.BStr)] string XML, [Optional, MarshalAs(UnmanagedType.Struct), In] ref object Transform);
        [SpecialName]
        void _VtblGap15_9();
        ContentControl ParentContentControl { [DispId(0x40b)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    /// <summary>
    /// The indexer takes a WdStoryType value and returns the Range that covers that whole story.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("0002098C-0000-0000-C000-000000000046")]
    public interface StoryRanges : IEnumerable
    {
        [SpecialName]
        void _VtblGap1_5();
        Range this[[In] WdStoryType Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    /// <summary>
    /// Count reports how many tables the owning range contains.
    /// </summary>
    [ComImport, Guid("0002094D-0000-0000-C000-000000000046"), DefaultMember("Item"), TypeIdentifier]
    public interface Tables : IEnumerable
    {
        [SpecialName]
        void _VtblGap1_1();
        int Count { [DispId(2)] get; }
    }
    /// <summary>
    /// Two flags change what Range.Text returns: whether hidden text and field codes are included.
    /// </summary>
    [ComImport, Guid("00020939-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("ViewType")]
    public interface TextRetrievalMode
    {
        [SpecialName]
        void _VtblGap1_6();
        bool IncludeHiddenText { [DispId(2)] get; [DispId(2)] [param: In] set; }
        bool IncludeFieldCodes { [DispId(3)] get; [DispId(3)] [param: In] set; }
    }
    /// <summary>
    /// A named document variable. Value sits at DispId 0 and is the default member, so late-bound
    /// reads of the variable return its string.
    /// </summary>
    [ComImport, DefaultMember("Value"), TypeIdentifier, Guid("00020966-0000-0000-C000-000000000046")]
    public interface Variable
    {
        [SpecialName]
        void _VtblGap1_4();
        string Value { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
    /// <summary>
    /// The indexer takes its key as a VARIANT, so any boxed value can be passed, and the COM
    /// collection decides how to resolve it.
    /// </summary>
    [ComImport, Guid("00020965-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface Variables : IEnumerable
    {
        [SpecialName]
        void _VtblGap1_5();
        Variable this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
