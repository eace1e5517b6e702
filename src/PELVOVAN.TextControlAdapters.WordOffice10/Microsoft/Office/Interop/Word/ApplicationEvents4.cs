/*
 * Dispatch interface for the Word application events Quit, DocumentBeforeClose, DocumentBeforeSave
 * and WindowSelectionChange. The gap members hold vtable positions so that each declared method
 * lines up with the COM layout.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("00020A01-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface ApplicationEvents4
	{
		[SpecialName]
		void _VtblGap1_1();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[DispId(2)]
		void Quit();

		[SpecialName]
		void _VtblGap2_2();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[DispId(6)]
		void DocumentBeforeClose([In][MarshalAs(UnmanagedType.Interface)] Document Doc, [In][Out]ref bool Cancel);

		[SpecialName]
		void _VtblGap3_1();

		/// <summary>
		/// SaveAsUI is marked In only, unlike Cancel, which is marked both In and Out.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[DispId(8)]
		void DocumentBeforeSave([In][MarshalAs(UnmanagedType.Interface)] Document Doc, [In]ref bool SaveAsUI, [In][Out]ref bool Cancel);

		[SpecialName]
		void _VtblGap4_3();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[DispId(12)]
		void WindowSelectionChange([In][MarshalAs(UnmanagedType.Interface)] Selection Sel);
	}
}
