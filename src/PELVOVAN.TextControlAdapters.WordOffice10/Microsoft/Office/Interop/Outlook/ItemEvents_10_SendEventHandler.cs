/*
 * Handler for an Outlook item's Send; a Cancel set to true is marshaled back to the event source.
 */
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	[TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ItemEvents_10_SendEventHandler")]
	public delegate void ItemEvents_10_SendEventHandler([In, Out] ref bool Cancel);
}
