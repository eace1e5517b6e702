/*
 * Content control view that exposes just its Range; a three-slot gap keeps Range at its vtable
 * position.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[TypeIdentifier]
	[Guid("EE95AFE3-3026-4172-B078-0E79DAB5CC3D")]
	public interface ContentControl
	{
		[SpecialName]
		void _VtblGap1_3();

		Range Range
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
