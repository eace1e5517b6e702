/*
 * Describes the Word document members this adapter reaches: name and full path, parent
 * application, fields, variables, revisions, windows, story ranges, protection and revision
 * tracking. Each member is bound to Word's dispatch identifier through DispId. Optional arguments
 * are VARIANTs passed by reference, so a caller can leave them out.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [DefaultMember("Name"), TypeIdentifier, ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface _Document
    {
        string Name { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        Application Application { [DispId(1)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Fields Fields { [DispId(0x14)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Variables Variables { [DispId(0x1a)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        string FullName { [DispId(0x1d)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        Revisions Revisions { [DispId(30)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Windows Windows { [DispId(34)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Range Content { [DispId(41)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        Window ActiveWindow { [DispId(0x2a)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        StoryRanges StoryRanges { [DispId(0x38)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Reports the current mode as a WdProtectionType; wdNoProtection is -1 and
        /// wdAllowOnlyRevisions is 0.
        /// </summary>
        WdProtectionType ProtectionType { [DispId(60)] get; }

        bool TrackRevisions { [DispId(0x13a)] get; [DispId(0x13a)] [param: In] set; }

        [DispId(1105)]
        void Close([In, MarshalAs(UnmanagedType.Struct), Optional] ref object SaveChanges, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object OriginalFormat, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object RouteDocument);

        /// <summary>
        /// Start and End are character positions passed as VARIANTs; leaving both out gives a range
        /// that spans the main document text.
        /// </summary>
        [DispId(2000)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Range Range([In, MarshalAs(UnmanagedType.Struct), Optional] ref object Start, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object End);

        [DispId(0x71)]
        void Activate();

        /// <summary>
        /// Password is optional and is only needed when protection was set with one.
        /// </summary>
        [DispId(0x79)]
        void Unprotect([In, MarshalAs(UnmanagedType.Struct), Optional] ref object Password);

        /// <summary>
        /// Type selects the WdProtectionType mode; the other four arguments are optional VARIANTs
        /// passed by reference.
        /// </summary>
        [DispId(0x1d3)]
        void Protect([In] WdProtectionType Type, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object NoReset, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object UseIRM, [In, MarshalAs(UnmanagedType.Struct), Optional] ref object EnforceStyleLock);

        /// <summary>
        /// Returns the whole document as a single Flat OPC XML string.
        /// </summary>
        string WordOpenXML { [DispId(542)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        int DocID { [DispId(564)] get; }
    }
}
