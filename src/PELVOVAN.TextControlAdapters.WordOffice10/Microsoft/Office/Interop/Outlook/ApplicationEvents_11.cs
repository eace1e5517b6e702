/*
 * Declares the dispatch interface through which Outlook's application raises Quit; the gap member
 * keeps Quit at the vtable slot the COM interface defines.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("0006302C-0000-0000-C000-000000000046")]
	[ComImport]
	[TypeIdentifier]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ApplicationEvents_11
	{
		[SpecialName]
		void _VtblGap1_5();

		[DispId(61447)]
		void Quit();
	}
}
