/*
 * Signature for Word Quit handlers, which take no arguments and return nothing.
 */
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Word
{
	[TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_QuitEventHandler")]
	public delegate void ApplicationEvents4_QuitEventHandler();
}
