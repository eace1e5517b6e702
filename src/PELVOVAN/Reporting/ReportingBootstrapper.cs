using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PELVOVAN.Internal.Common;
using static PELVOVAN.Localization.StringConstants;
namespace PELVOVAN.Reporting
{
  internal static partial class ReportingBootstrapper
  {
    #region Methods
    internal static void Initialize()
    {
      // Initialize is idempotent only after it finishes: the flag is set last, so a second call
      // during a failed or concurrent first run registers every handler again and each event is
      // then logged twice.
      if (initialized)
        return;
      if (AppDomain.CurrentDomain.IsDefaultAppDomain())
        AppDomain.CurrentDomain.ProcessExit += CurrentDomainProcessExit;
      else
        // If we are running in a child app domain, we need to pick up the DomainUnload event instead 
        // of the ProcessExit event, since the ProcessExit event is not triggered during AppDomain.Unload
        // https://msdn.microsoft.com/en-us/library/system.appdomain.processexit(v=vs.110).aspx
        AppDomain.CurrentDomain.DomainUnload += CurrentDomainProcessExit;
      AppDomain.CurrentDomain.AssemblyResolve += ResolveUsingAssemblyLocation;
      AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
      // Only hooked when a WPF Application exists at start-up; one created later is not covered.
      if (Application.Current != null)
        Application.Current.DispatcherUnhandledException += CurrentDispatcherUnhandledException;
      TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
      PELVOVANContainer.SetWin32UnhandledExceptionFilter();
      SystemEvents.SessionSwitch += OnSessionSwitch;
      SystemEvents.SessionEnding += OnSessionEnding;
      List<string> commandLineArgs = new List<string>();
      // Arguments starting with the patient-names or password switch are replaced whole by a
      // masked token, so their values never reach the start-up log. Matching is by prefix and
      // case-sensitive.
      foreach (string arg in Environment.GetCommandLineArgs())
        if (arg.StartsWith(CommandLineArgs.ShowPatientNames))
          commandLineArgs.Add(CommandLineArgs.ShowPatientNamesMasked);
        else if (arg.StartsWith(CommandLineArgs.Password))
          commandLineArgs.Add(CommandLineArgs.PasswordMasked);
        else
          commandLineArgs.Add(arg);
      PELVOVANContainer.CurrentLog.Info(string.Format(SubsystemStartedMessage,
        ExecEnvString, string.Join(" ", commandLineArgs)));
      initialized = true;
    }
    internal static void CurrentDomainProcessExit(object sender, EventArgs e)
    {
      // Mirrors the filter installed during Initialize; with a child domain this runs on
      // DomainUnload instead.
      PELVOVANContainer.RemoveWin32UnhandledExceptionFilter();
    }
    internal static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // Logging or dump failures are swallowed so the handler can still forward the event to
      // internal subscribers.
      try
      {
        PELVOVANContainer.CurrentLog.Fatal(UnhandledExceptionInCurrentDomain, (e.ExceptionObject as Exception));
        // The cast yields null when a non-Exception object was thrown, so both the log call and
        // the dump can receive null.
        PELVOVANContainer.CreateMiniDump(e.ExceptionObject as Exception);
      }
      catch { }
      // The original args are wrapped as the ExceptionObject of new args, with IsTerminating
      // forced to false, so subscribers receive the raw event object rather than the exception
      // itself.
      UnhandledExceptionEventArgs outerEventArgs = new UnhandledExceptionEventArgs(e, false);
      // Clears the local reference only; the caller's args object and the wrapped copy are
      // unaffected.
      e = null;
      UnhandledExceptionEventInternal?.Invoke(sender, outerEventArgs);
    }
    internal static void CurrentDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      try
      {
        PELVOVANContainer.CurrentLog.Fatal(UnhandledExceptionInCurrentDispatcher, e.Exception);
        PELVOVANContainer.CreateMiniDump(e.Exception);
      }
      catch { }
      // Marking the dispatcher exception handled keeps WPF from shutting down the application
      // after it has been logged and dumped.
      e.Handled = true;
      UnhandledExceptionEventInternal?.Invoke(sender, new UnhandledExceptionEventArgs(e, false));
    }
    internal static void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
      try
      {
        // No mini dump is written here, unlike the domain and dispatcher handlers; the exception
        // is not marked observed.
        PELVOVANContainer.CurrentLog.Fatal(UnhandledExceptionInThreadTask, e.Exception);
      }
      catch { }
      UnhandledExceptionEventInternal?.Invoke(sender, new UnhandledExceptionEventArgs(e, false));
    }
    #endregion
    #region Event_Handlers_s
    private static void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
    {
      string message = string.Format(SessionSwitch, e.Reason);
      PELVOVANContainer.CurrentLog.Info(message);
    }
    private static void OnSessionEnding(object sender, SessionEndingEventArgs e)
    {
      string message = string.Format(SessionEnding, e.Reason);
      PELVOVANContainer.CurrentLog.Info(message);
    }
    /// <summary>
    /// Every failed resolve in the domain gets this DLL back, whatever name was requested; it is
    /// the caller's binder that decides whether the returned assembly satisfies the request.
    /// </summary>
    private static Assembly ResolveUsingAssemblyLocation(object sender, ResolveEventArgs args)
    {
      // Returning null lets the runtime report the load failure normally.
      Assembly retVal = null; // If nothing is found, return null. This triggers the CLR's binder.
      // Instead of guessing, get this DLL's path from its own hardcoded assembly information. 
      string absolutePath = Assembly.GetExecutingAssembly().Location;
      if (System.IO.File.Exists(absolutePath))
        // Strangely, I have to use LoadFrom instead of Load, even though I have the full path
        // http://stackoverflow.com/questions/1373100/how-to-add-folder-to-assembly-search-path-at-runtime-in-net
        retVal = Assembly.LoadFrom(absolutePath);
      else
        PELVOVANContainer.CurrentLog.Error(string.Format(UnableToResolveAssembly, args.Name, absolutePath));
      return retVal;
    }
    private static string ExecEnvString
    {
      get
      {
        // MainWindowTitle may be empty when logging happens before a window exists.
        string machineNameEtAl = string.Format(MachineProcessInfo,
          PELVOVANContainer.ProcessInfo.MachineName, PELVOVANContainer.ProcessInfo.ProcessName,
          PELVOVANContainer.ProcessInfo.MainWindowTitle);    
        System.Globalization.CultureInfo commandThreadCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Globalization.CultureInfo commandThreadUiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        string culturesString = string.Format(ThreadCultureInfo,
          commandThreadCulture.DisplayName, commandThreadUiCulture.DisplayName);
        // Example: "SYSTEM INFO: M:P(T)." + ", " + the culture text.
        return machineNameEtAl + CommaSpace + culturesString;
      }
    }
		#endregion
		#region Fields
    private static bool initialized;
    #region Events
    internal static event EventHandler<UnhandledExceptionEventArgs> UnhandledExceptionEventInternal;
    #endregion
    #endregion
		#region Tracker_InstancesAndAccess
    /// <summary>
    /// Gets the local logon tracker, which is a static singleton.  
    /// This object is used internally to track logins for the current unit of work.
    /// </summary>
    /// <value>
    /// The logon manager.
    /// </value>
    /// <returns>
    /// The local logon tracker instance.
    /// </returns>
    public static LogonTracker LogonManager
    {
      get
      {
        return logonManager;
      }
    }

    /// <summary>
    /// Gets the local abort tracker, which is a static singleton.  
    /// This object is used internally to track aborts for the current unit of work.
    /// </summary>
    /// <value>
    /// The abort manager.
    /// </value>
    /// <returns>
    /// The local abort tracker instance.
    /// </returns>
    public static AbortTracker AbortManager
    {
      get
      {
        return abortManager;
      }
    }

    /// <summary>
    /// Gets the local thread safety manager, which is a static singleton.  
    /// This object is used internally to track thread safety for the current unit of work.
    /// </summary>
    /// <value>
    /// The thread safety manager.
    /// </value>
    /// <returns>
    /// The local thread safety manager instance.
    /// </returns>
    public static ThreadSafetyManager ThreadSafetyManager
    {
      get
      {
        return threadSafetyManager;
      }
    }

    /// <summary>
    /// Gets the local management API thread safety manager, which is a static singleton.  
    /// This object is used internally to track thread safety for the current unit of work.
    /// </summary>
    /// <value>
    /// The management API thread safety manager.
    /// </value>
    /// <returns>
    /// The local management API thread safety manager instance.
    /// </returns>
    public static ManagementApiThreadSafetyManager ManagementApiThreadSafetyManager
    {
      get
      {
        return managementApiThreadSafetyManager;
      }
    }

    /// <summary>
    /// Created with the type initializer, so they exist before Initialize is called and are shared
    /// by every session in the domain.
    /// </summary>
    private static readonly LogonTracker logonManager = new LogonTracker();
    private static readonly AbortTracker abortManager = new AbortTracker();
    private static readonly ThreadSafetyManager threadSafetyManager = new ThreadSafetyManager();
    private static readonly ManagementApiThreadSafetyManager managementApiThreadSafetyManager =
      new ManagementApiThreadSafetyManager();
		#endregion
	}
}
