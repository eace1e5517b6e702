/*
 * Event form of ItemEvents_10 that exposes Close and Send as .NET events. Each gap is twice its
 * counterpart there, so four slots become eight, because every event has add and remove accessors.
 */
using Microsoft.Office.Interop.Word;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport]
	[Guid("0006302B-0000-0000-C000-000000000046")]
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_Event")]
	[ComEventInterface(typeof(ItemEvents_10), typeof(ItemEvents_10))]
	public interface ItemEvents_10_Event
	{
		[SpecialName]
		void _VtblGap1_8();

		event ItemEvents_10_CloseEventHandler Close;

		[SpecialName]
		void _VtblGap2_8();

		event ItemEvents_10_SendEventHandler Send;
	}
}
