/*
 * Document collection that exposes Add and Open, each of which hands back a Word Document as a COM
 * interface.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[Guid("0002096C-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[DefaultMember("Item")]
	public interface Documents : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_10();

		/// <summary>
		/// Every argument is an optional object passed by reference and marshaled as a VARIANT, so
		/// a caller may leave any of them out and still get back a new Document.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(14)]
		Document Add([In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Template, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object NewTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object DocumentType, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Visible);

		[SpecialName]
		void _VtblGap2_4();

		/// <summary>
		/// FileName is the only required argument; the other fifteen are optional VARIANTs passed
		/// by reference. The four-slot gap before Open keeps it at its COM position after Add.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(19)]
		Document Open([In][MarshalAs(UnmanagedType.Struct)]ref object FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object ConfirmConversions, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object ReadOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object AddToRecentFiles, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object PasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object PasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Revert, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object WritePasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object WritePasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Format, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Encoding, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Visible, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object OpenAndRepair, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object DocumentDirection, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object NoEncodingDialog, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object XMLTransform);
	}
}
