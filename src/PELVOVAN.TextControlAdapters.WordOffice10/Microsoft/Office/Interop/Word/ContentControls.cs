/*
 * Content control collection with Count and a GetEnumerator bound to dispatch ID -4, the standard
 * COM enumeration ID, so that foreach walks the controls.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[TypeIdentifier]
	[DefaultMember("Item")]
	[Guid("804CD967-F83B-432D-9446-C61A45CFEFF0")]
	public interface ContentControls : IEnumerable
	{
		[DispId(-4)]
		new IEnumerator GetEnumerator();

		[SpecialName]
		void _VtblGap1_3();

		int Count
		{
			[DispId(103)]
			get;
		}
	}
}
