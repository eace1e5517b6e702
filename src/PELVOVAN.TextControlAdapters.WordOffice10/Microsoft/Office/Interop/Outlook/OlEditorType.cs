/*
 * Outlook editor kinds numbered from 1, so Text is 1, HTML is 2, RTF is 3 and Word is 4.
 */
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Outlook
{
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlEditorType")]
	public enum OlEditorType
	{
		olEditorText = 1,
		olEditorHTML,
		olEditorRTF,
		olEditorWord
	}
}
