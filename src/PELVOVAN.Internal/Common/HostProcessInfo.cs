using System;
using System.ComponentModel;
using System.Diagnostics;
using PELVOVAN.Common;

namespace PELVOVAN.Internal.Common
{
	/// <summary>
	/// Provides information about the Host Process in which the PELVOVANContainer is hosted
	/// </summary>
	internal sealed class HostProcessInfo : IDisposable
	{
		/// <summary>
		/// The current process
		/// </summary>
		static readonly Process proc;

		/// <summary>
		/// The priority level of the host process
		/// </summary>
		static readonly int basePriority;

		/// <summary>
		/// The name of the host process
		/// </summary>
		static readonly string processName;

		/// <summary>
		/// The id of the host process
		/// </summary>
		static readonly int processId;

		/// <summary>
		/// The session id of the host process
		/// </summary>
		static readonly int sessionId;

		/// <summary>
		/// The main module of the host process
		/// </summary>
		static readonly ProcessModule mainModule;

		/// <summary>
		/// Start time of the host process
		/// </summary>
		static readonly DateTime startTime;

		/// <summary>
		/// The executable name and file path of a module
		/// </summary>
		static readonly string fileName;

		/// <summary>
		/// The computer name
		/// </summary>
		static readonly string machineName;

		/// <summary>
		/// Values are captured once per AppDomain and stay frozen. MainModule and Modules throw
		/// when the process cannot read its own modules, and a throw here would fail every later
		/// use of the type.
		/// </summary>
		static HostProcessInfo()
		{
			proc = Process.GetCurrentProcess();
			basePriority = proc.BasePriority;
			processName = proc.ProcessName;
			processId = proc.Id;
			sessionId = proc.SessionId;
			try
			{
				mainModule = proc.MainModule;
			}
			catch (Win32Exception)
			{
				mainModule = null;
			}
			startTime = proc.StartTime;
            // Returns a system specific value for address of the first loaded module (or executable file) of the process.
            // Although defined as a system-specific base address in WinDbg they ALL return the name and file path for the executable file of the process.  
            try
            {
                fileName = proc.Modules[0].FileName;
            }
            catch (Win32Exception)
            {
                fileName = null;
            }
			
			// get the correct machine name, if it has not been set yet
			machineName = proc.MachineName;
            // Replaces this placeholder machine name with the real one so callers never receive
            // it.
            if (String.Equals("локалхост", machineName))
            {
                machineName = Environment.MachineName;
            }
        }

		/// <summary>
		/// Retrieves the base priority of the host process
		/// </summary>
		public int BasePriority
		{ get { return basePriority; } }

		/// <summary>
		/// Gets the name of the host process
		/// </summary>
		public string ProcessName
		{ get { return processName; } }

		/// <summary>
		/// Gets the unique process identifier
		/// </summary>
		public int ProcessId
		{ get { return processId; } }

		/// <summary>
		/// Gets the Terminal Services session identifier for the host process.
		/// </summary>
		public int SessionId
		{ get { return sessionId; } }

		/// <summary>
		/// Gets the main module for the host process.
		/// </summary>
		public ProcessModule MainModule
		{ get { return mainModule; } }

		/// <summary>
		/// Gets the time that the host process was started
		/// </summary>
		public DateTime StartTime
		{ get { return startTime; } }

		/// <summary>
		/// Returns a system specific value for address of the first loaded module (or executable file) of the process.
		/// Although defined as a system-specific base address in WinDbg they ALL return the name and file path for the executable file of the process.
		/// </summary>
		public string FileName
		{ get { return fileName; } }

		/// <summary>
		/// Gets the window handle of the main window of the host process.
		/// </summary>
		public IntPtr MainWindowHandle
		{
			get 
			{
				// Process caches the handle, so Refresh is needed to see a main window created
				// after the first read.
				if (proc.MainWindowHandle == IntPtr.Zero)
				{
					proc.Refresh();
				}
				return proc.MainWindowHandle;
			}
		}

		/// <summary>
		/// Gets the name of the computer the host process is running on
		/// </summary>
		public string MachineName
		{ get { return machineName; } }

		/// <summary>
		/// Gets the caption of the main window of the host process
		/// </summary>
		public string MainWindowTitle
		{
			get
			{
				if (!String.IsNullOrEmpty(proc.MainWindowTitle))
				{
					return proc.MainWindowTitle;
				}
				else
				{
					proc.Refresh();
					return proc.MainWindowTitle;
				}
			}
		}

		/// <summary>
		/// Gets the set of threads that are running in the host process.
		/// </summary>
		public ProcessThreadCollection Threads
		{
			get 
			{
				// Each counter read calls Refresh first, so it returns current values at the cost
				// of a new snapshot every time.
				proc.Refresh();
				return proc.Threads;	
			}
		}

		/// <summary>
		/// Gets the number of handles that have been opened by the host process.
		/// </summary>
		public int HandleCount
		{
			get 
			{
				proc.Refresh();
				return proc.HandleCount;
			}
		}

		/// <summary>
		/// Gets the amount of physical memory, in bytes, allocated for the host process.
		/// </summary>
		public long WorkingSet64
		{
			get 
			{
				proc.Refresh();
				return proc.WorkingSet64;
			}
		}

		/// <summary>
		/// Gets the maximum amount of physical memory, in bytes, used by the host process.
		/// </summary>
		public long PeakWorkingSet64
		{
			get 
			{
				proc.Refresh();
				return proc.PeakWorkingSet64;
			}
		}

		/// <summary>
		/// Gets the processor time for the host process.
		/// </summary>
		public TimeSpan TotalProcessorTime
		{
			get 
			{
				proc.Refresh();
				return proc.TotalProcessorTime;
			}
		}

		/// <summary>
		/// Gets the amount of memory that can't be shared with other processes.
		/// </summary>
		public long PrivateMemorySize64
		{
			get 
			{
				proc.Refresh();
				return proc.PrivateMemorySize64;
			}
		}

		/// <summary>
		/// Disposes the shared static Process; the frozen fields stay valid, but the refreshing
		/// properties then use a disposed object.
		/// </summary>
		public void Dispose()
		{
			proc.Dispose();
		}
	}
}
