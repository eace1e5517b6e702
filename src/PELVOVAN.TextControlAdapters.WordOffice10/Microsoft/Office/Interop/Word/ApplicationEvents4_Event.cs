/*
 * Event form of ApplicationEvents4 that lets .NET code attach handlers to Word's Quit,
 * DocumentBeforeClose, DocumentBeforeSave and WindowSelectionChange. Each gap is double its
 * counterpart there (1, 2, 1 and 3 become 2, 4, 2 and 6) because every event takes two accessor
 * slots.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[Guid("00020A01-0000-0000-C000-000000000046")]
	[TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_Event")]
	[ComEventInterface(typeof(ApplicationEvents4), typeof(ApplicationEvents4))]
	public interface ApplicationEvents4_Event
	{
		[SpecialName]
		void _VtblGap1_2();

		event ApplicationEvents4_QuitEventHandler Quit;

		[SpecialName]
		void _VtblGap2_4();

		event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;

		[SpecialName]
		void _VtblGap3_2();

		event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

		[SpecialName]
		void _VtblGap4_6();

		event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
	}
}
