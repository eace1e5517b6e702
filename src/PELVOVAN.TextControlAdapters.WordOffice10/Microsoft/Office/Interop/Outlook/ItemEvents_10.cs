/*
 * Dispatch interface for the Outlook item events Close and Send. Each method gets Cancel by
 * reference, in and out, so a handler can set it to stop the action.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[Guid("0006302B-0000-0000-C000-000000000046")]
	[ComImport]
	[TypeIdentifier]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ItemEvents_10
	{
		[SpecialName]
		void _VtblGap1_4();

		[DispId(61444)]
		void Close([In, Out] ref bool Cancel);

		[SpecialName]
		void _VtblGap2_4();

		[DispId(61445)]
		void Send([In, Out] ref bool Cancel);
	}
}
