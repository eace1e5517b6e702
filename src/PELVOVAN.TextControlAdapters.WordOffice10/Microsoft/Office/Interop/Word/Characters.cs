/*
 * Character collection that exposes only Last, returned as a Range. Enumeration comes from
 * IEnumerable, and the three-slot gap keeps Last at its vtable position.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[TypeIdentifier]
	[Guid("0002095D-0000-0000-C000-000000000046")]
	[DefaultMember("Item")]
	public interface Characters : IEnumerable
	{
		[SpecialName]
		void _VtblGap1_3();

		Range Last
		{
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
