/*
 * A Word field with readable and writable Code and Result ranges, a Locked flag, and the methods
 * Update, Unlink and Delete. Code is the default member at dispatch ID 0.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	[ComImport]
	[DefaultMember("Code")]
	[Guid("0002092F-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	public interface Field
	{
		[SpecialName]
		void _VtblGap1_3();

		Range Code
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		[SpecialName]
		void _VtblGap2_1();

		bool Locked
		{
			[DispId(2)]
			get;
			[DispId(2)]
			[param: In]
			set;
		}

		[SpecialName]
		void _VtblGap3_1();

		Range Result
		{
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[DispId(4)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		/// <summary>
		/// The eleven-slot gap keeps Update and Unlink at their COM positions after the getter and
		/// setter of Result.
		/// </summary>
		[SpecialName]
		void _VtblGap4_11();

		[DispId(101)]
		bool Update();

		[DispId(102)]
		void Unlink();

		[SpecialName]
		void _VtblGap5_4();

		[DispId(107)]
		void Delete();
	}
}
