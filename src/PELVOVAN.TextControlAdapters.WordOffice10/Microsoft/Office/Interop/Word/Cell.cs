/*
 * Table cell view that exposes only its Range. Range is also the default member at dispatch ID 0,
 * so the cell's dispatch value is its range.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[Guid("0002094E-0000-0000-C000-000000000046")]
	[DefaultMember("Range")]
	[TypeIdentifier]
	public interface Cell
	{
		Range Range
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[DispId(0)]
			get;
		}
	}
}
