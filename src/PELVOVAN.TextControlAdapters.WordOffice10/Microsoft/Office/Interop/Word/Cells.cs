/*
 * Cell collection that exposes Count and an int indexer bound to dispatch ID 0, the default value
 * member. The gaps keep both members at their COM vtable positions.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[TypeIdentifier]
	[Guid("0002094A-0000-0000-C000-000000000046")]
	public interface Cells : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_1();

		int Count
		{
			[DispId(2)]
			get;
		}

		[SpecialName]
		void _VtblGap2_14();

		Cell this[[In] int Index]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
