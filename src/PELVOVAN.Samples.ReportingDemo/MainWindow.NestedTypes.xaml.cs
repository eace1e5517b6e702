/*
 * Declares MainWindow's nested helper types. They are a private enum of GUI states, a
 * parameterless delegate, and sequential-layout structures and a class that mirror the Win32
 * window-size and monitor records for interop marshalling.
 */
#define UseSDKComponentsForDisplayingReportingModeterminology
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PELVOVAN;
using PELVOVAN.Reporting.Controls;
using PELVOVAN.Samples.ReportingDemo.Properties;
using log4net;
namespace PELVOVAN.Samples.ReportingDemo
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private enum WorkingInstructionsGuiState
		{
			WIGS_Idle,
			WIGS_Initialized,
			WIGS_Recording,
			WIGS_Playing
		}

		private delegate void DoSessionStopManually();
		/// <summary>
		/// Sequential layout keeps the five POINT fields in declared order, matching the native
		/// record, so each field lands at the offset the native side expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct MINMAXINFO
		{
			public POINT PTReserved;
			public POINT PTMaxSize;
			public POINT PTMaxPosition;
			public POINT PTMinTrackSize;
			public POINT PTMaxTrackSize;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;
		}

		/// <summary>
		/// Win32 rectangle convention: Right and Bottom are far edges, so width is Right minus
		/// Left, e.g. Left 100 and Right 1380 give 1280.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		/// <summary>
		/// Passed as a class so GetMonitorInfo fills the caller's instance; CbSize must hold the
		/// structure size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public class MONITORINFO
		{
			public int CbSize = Marshal.SizeOf(typeof(MONITORINFO));
			/// <summary>
			/// A new RECT is all zeros until the native call fills it.
			/// </summary>
			public RECT RcMonitor = new RECT();
			public RECT RcWork = new RECT();
			public int DwFlags = 0;
		}
	}
}
