/*
 * Editor collection whose default member Item takes its index as a VARIANT by reference and
 * returns one Editor.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[DefaultMember("Item")]
	[Guid("AED7E08C-14F0-4F33-921D-4C5353137BF6")]
	[TypeIdentifier]
	public interface Editors
	{
		[SpecialName]
		void _VtblGap1_4();

		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(0)]
		Editor Item([In][MarshalAs(UnmanagedType.Struct)]ref object Index);
	}
}
