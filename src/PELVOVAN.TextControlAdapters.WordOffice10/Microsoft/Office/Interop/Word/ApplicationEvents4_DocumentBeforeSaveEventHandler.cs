/*
 * Handler for Word's DocumentBeforeSave: it receives the Document and SaveAsUI and may set Cancel,
 * the only In-Out parameter.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentBeforeSaveEventHandler")]
	public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler([In][MarshalAs(UnmanagedType.Interface)] Document Doc, [In]ref bool SaveAsUI, [In][Out]ref bool Cancel);
}
