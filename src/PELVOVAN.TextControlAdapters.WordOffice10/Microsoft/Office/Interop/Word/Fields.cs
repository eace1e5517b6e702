/*
 * Field collection that offers Count, an int indexer, enumeration and Add, with gaps keeping each
 * member at its vtable slot.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[TypeIdentifier]
	[Guid("00020930-0000-0000-C000-000000000046")]
	public interface Fields : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_3();

		int Count
		{
			[DispId(1)]
			get;
		}

		[SpecialName]
		void _VtblGap2_2();

		/// <summary>
		/// The new modifier replaces IEnumerable.GetEnumerator with one bound to dispatch ID -4,
		/// the COM enumeration ID, which foreach uses.
		/// </summary>
		[DispId(-4)]
		new IEnumerator GetEnumerator();

		Field this[[In] int Index]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[SpecialName]
		void _VtblGap3_4();

		/// <summary>
		/// Only Range is required; Type, Text and PreserveFormatting are optional VARIANTs passed
		/// by reference, and the added Field is returned.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(105)]
		Field Add([In][MarshalAs(UnmanagedType.Interface)] Range Range, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Type, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object Text, [In][Optional][MarshalAs(UnmanagedType.Struct)]ref object PreserveFormatting);
	}
}
