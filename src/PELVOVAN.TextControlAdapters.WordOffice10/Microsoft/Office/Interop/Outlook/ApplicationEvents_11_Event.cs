/*
 * Event-style form of the same COM interface that lets .NET code attach to Quit. Its gap reserves
 * ten slots, twice the five in ApplicationEvents_11, because each event takes an add and a remove
 * accessor.
 */
using Microsoft.Office.Interop.Word;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[ComImport]
	[Guid("0006302C-0000-0000-C000-000000000046")]
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ApplicationEvents_11_Event")]
	[ComEventInterface(typeof(ApplicationEvents_11), typeof(ApplicationEvents_11))]
	public interface ApplicationEvents_11_Event
	{
		[SpecialName]
		void _VtblGap1_10();

		event ApplicationEvents_11_QuitEventHandler Quit;
	}
}
