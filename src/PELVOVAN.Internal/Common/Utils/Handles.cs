namespace PELVOVAN.Internal.Common.Utils
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;
    using System.Text;
    using System.Threading;
    using PELVOVAN.Internal.Common.Exceptions;

    /// <summary>
    /// Utility class to interact the handles under the each process.
    /// </summary>
    internal static class Handles
    {        
        /// <summary>
        /// NT kernel path mapping to local machine path.
        /// </summary>
        private static Dictionary<string, string> ntKernelPathToLocalPath;

        /// <summary>
        /// Used for ordinal comparison of <see cref="FileSystemInfo"/> entries by full name.
        /// </summary>
        private static Comparison<FileSystemInfo> fileNameComparer = 
            (dx, dy) => 
                string.Compare(dx.FullName, dy.FullName, StringComparison.Ordinal);

        /// <summary>
        /// GetType name for the handle.
        /// E.g. File, Event, Mutant, Mutex, Port, Section, SemapHore, Process, Thread etc.
        /// </summary>
        private static readonly string[] TypeName = 
                            {
                                   NativeMethodStrings.HandleTypeName_Unknown, 
                                   NativeMethodStrings.HandleTypeName_1, 
                                   NativeMethodStrings.HandleTypeName_2, 
                                   NativeMethodStrings.HandleTypeName_3, 
                                   NativeMethodStrings.HandleTypeName_4, 
                                   NativeMethodStrings.HandleTypeName_5, 
                                   NativeMethodStrings.HandleTypeName_6, 
                                   NativeMethodStrings.HandleTypeName_7,
                                   NativeMethodStrings.HandleTypeName_8, 
                                   NativeMethodStrings.HandleTypeName_9, 
                                   NativeMethodStrings.HandleTypeName_10, 
                                   NativeMethodStrings.HandleTypeName_11, 
                                   NativeMethodStrings.HandleTypeName_12, 
                                   NativeMethodStrings.HandleTypeName_13, 
                                   NativeMethodStrings.HandleTypeName_14, 
                                   NativeMethodStrings.HandleTypeName_15, 
                                   NativeMethodStrings.HandleTypeName_16, 
                                   NativeMethodStrings.HandleTypeName_17, 
                                   NativeMethodStrings.HandleTypeName_18, 
                                   NativeMethodStrings.HandleTypeName_19, 
                                   NativeMethodStrings.HandleTypeName_20, 
                                   NativeMethodStrings.HandleTypeName_21, 
                                   NativeMethodStrings.HandleTypeName_22, 
                                   NativeMethodStrings.HandleTypeName_23, 
                                   NativeMethodStrings.HandleTypeName_24, 
                                   NativeMethodStrings.HandleTypeName_25, 
                                   NativeMethodStrings.HandleTypeName_26 
                                   };
        
        /// <summary>
        /// To make the unique log file name under the same tick-count.
        /// </summary>
        private static int logFileIndex = 0;

        /// <summary>
        /// Expose for static Get Log file name thread safety
        /// </summary>
        private static object logLock = new object();

        /// <summary>
        /// To check if the file is locked by a process.
        /// </summary>
        /// <param name="ex">The IOException.</param>
        /// <returns>True if the file is locked. False otherwise.</returns>
        public static bool IsFileLocked(System.IO.IOException ex)
        {
            // The low 16 bits of the HRESULT carry the Win32 error code; 32 and 33 are the sharing
            // and lock violation codes, so only those two count as a locked file and any other
            // IOException returns false.
            int errorCode = Marshal.GetHRForException(ex) & 0xFFFF;
            return errorCode == 32 ||
               errorCode == 33;
        }

        /// <summary>
        /// Gets all the open files by a process using handle enumeration APIs.
        /// </summary>
        /// <param name="handles">List of handles. See <see cref="CollectAllHandles"/>.</param>
        /// <param name="pid">The specified process identifier.</param>
        /// <returns>List of open files or folders by the specified process.</returns>
        /// <exception cref="System.Exception">Thrown when OpenProcess API returns NULL handle.</exception>
        public static List<FileSystemInfo> GetOpenFilesByHandle(ConcurrentQueue<SystemHandleEntry> handles, int pid)
        {
            // The list is returned even when opening the process fails, because the catch below
            // only logs; callers get an empty or partial list, never an exception.
            List<FileSystemInfo> fileList = new List<FileSystemInfo>();

            SafeProcessHandle procHandle = null;
            try
            {                
                // Open the specified process and get the processHandle
                procHandle = NativeMethods.OpenProcess(
                    ProcessAccessRights.DupHandle,
                    true,
                    (uint)pid);

                // The last error is read right after OpenProcess so that no later call can
                // overwrite it before it goes into the log message.
                int errorCode = Marshal.GetLastWin32Error();

                // Handle for specific process is NULL, exception shall be thrown.
                if (procHandle.Equals(IntPtr.Zero))
                {
                    string errorMessage = string.Format(
                        ExceptionMessageStrings.Dump_OpenProc_NullHandle_Msg,
                        pid,
                        errorCode);
                    PELVOVANContainer.CurrentLog.Error(errorMessage);
                    
                    throw new Exception(errorMessage);
                }

                // Map each open handle to full local path and append to the list
                foreach (var handle in handles)
                {
                    // Filter handles belongs to this process
                    if (handle.OwnerPid == pid)
                    {
                        // Windows API to get the file path of the file handle
                        string devicePath = GetDeviceFilePathFromHandle(handle, procHandle);

                        // A null or empty path means the name query timed out, failed or returned
                        // a blank name, and that handle is skipped.
                        if (!string.IsNullOrEmpty(devicePath))
                        {
                            // Convert file paths and append to List
                            string localPath = ConvertDeviceFilePathToLocalPath(devicePath);

                            // Add to list
                            if (!string.IsNullOrEmpty(localPath))
                            {
                                // Add file or folder...
                                if (File.Exists(localPath))
                                {
                                    // Only paths that still exist on disk are kept, so a handle to
                                    // a file deleted since it was opened drops out here.
                                    fileList.Add(new FileInfo(localPath));
                                }
                                else if (Directory.Exists(localPath))
                                {
                                    fileList.Add(new DirectoryInfo(localPath));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = ExceptionMessageStrings.Dump_OpenHandle_Other_Msg;
                PELVOVANContainer.CurrentLog.Error(errorMessage, ex);
            }
            finally
            {
                // Close handle...
                procHandle.Close();
                procHandle = null;
            }                   
            
            // Sort the local paths
            fileList.Sort(fileNameComparer);
            // The result is sorted by ordinal full name, so the order is stable for the same set
            // of open files.
            return fileList;
        }

        /// <summary>
        /// Collects all the open handles running under all processes.
        /// </summary>
        /// <returns>The list of all the open handles.</returns>
        /// <exception cref="System.Exception">Thrown when NtQuerySystemInformation API 
        /// returns other than SUCCESS</exception>
        /// <remarks>
        /// 1. Make sure Windows API NtQuerySystemInformation is successful. 
        /// We can retrieve the entire system handles every time.
        /// 2. Increase the buffer every time if the return length is greater than before.
        /// 3. As per microsoft documentation, the other process may create the handle in between the
        /// API returns the correct length and subsequent API call, the length may change. 
        /// In that case, reallocate the buffer and retry. In general there are only one or two iterations
        /// for the entire system. So it gives an acceptable performance, stability and robustness.
        /// </remarks>
        public static ConcurrentQueue<SystemHandleEntry> CollectAllHandles()
        {
            // The first buffer is 256 KB; rounding up to a 64 KB multiple leaves it at 262144, and
            // later sizes are rounded the same way.
            int bufferLength = 262144;

            // Optimize the bufferLength to avoid buffer over run.
            bufferLength = (bufferLength + 0xFFFF) & ~0xFFFF;           
            IntPtr handlePointer = Marshal.AllocHGlobal(bufferLength);
            
            // Cache current process.
            int currentPid;
            using (Process current = Process.GetCurrentProcess())
            {
                currentPid = current.Id;
            }
            int returnLength = 0;        
            IntPtr currPointer;
            int retryCtr = 0;
            // NtQuerySystemInformation is called at most three times: once, then up to two retries
            // while it keeps reporting a length mismatch.
            NTStatus ret = NTStatus.Success;

            string message = string.Format(
                            LogMessageStrings.Query_NtQuerySysInfo_Msg,
                            Enum.GetName(typeof(SystemInformationClass),
                            SystemInformationClass.SystemHandleInformation),
                            bufferLength);

            PELVOVANContainer.CurrentLog.Info(message);

            // Handle all potential retry cases within the while loop...
            while ((ret = NativeMethods.NtQuerySystemInformation(
                SystemInformationClass.SystemHandleInformation,
                handlePointer,
                bufferLength,
                out returnLength)) == NTStatus.InfoLengthMismatch
                && retryCtr < 2)
            {    
                // Allocated buffer is not enough.        
                Marshal.FreeHGlobal(handlePointer);
                handlePointer = IntPtr.Zero;
                
                message = string.Format(
                            LogMessageStrings.NtQuerySysInfo_NoMatch_Msg,
                            bufferLength,
                            ret,
                            returnLength);
                PELVOVANContainer.CurrentLog.Info(message);

                // 25 percent more than return length (by experimentation).
                bufferLength = (int)(returnLength * 1.25f);

                // Optimized layout...
                bufferLength = (bufferLength + 0xFFFF) & ~0xFFFF;
                handlePointer = Marshal.AllocHGlobal(bufferLength); 
                
                // Retry...
                retryCtr++;
            }

            // Any status left after the retries, including a third length mismatch, is treated as
            // failure; the buffer is freed before throwing so it does not leak.
            if (ret != NTStatus.Success)
            {                
                Marshal.FreeHGlobal(handlePointer);
                handlePointer = IntPtr.Zero;

                message = string.Format(ExceptionMessageStrings.NtQuerySysInfo_Other_Msg, ret);
                PELVOVANContainer.CurrentLog.Error(message);
                throw new Exception(message);
            }

            // Success... (No exceptions here).            
            ConcurrentQueue<SystemHandleEntry> selectedHandles = new ConcurrentQueue<SystemHandleEntry>();
            // One process handle is opened per owner pid and reused for every entry of that pid;
            // all of them are closed in the finally block below.
            Dictionary<uint, SafeProcessHandle> processHandles = new Dictionary<uint, SafeProcessHandle>();

            // Use query process to avoid unnecessary handle closing (internal NON_IMPORTANT handles).
            // Dumping internal handles may cause AccessViolationException which is not 
            // catched by .NET runtime exception handling anyway...
            try
            {
                long handleCount;          
                if (Is64BitProcess())
                {
                    // The buffer starts with a pointer-sized handle count, followed directly by
                    // the array of entries.
                    handleCount = Marshal.ReadInt64(handlePointer);
                    currPointer = new IntPtr(handlePointer.ToInt64() + 8);
                }
                else
                {
                    handleCount = Marshal.ReadInt32(handlePointer);
                    currPointer = new IntPtr(handlePointer.ToInt32() + 4);
                }
               
                // Entries with these access masks are skipped before any query is made on them.
                int[] ignoreAccessMasks = {0x0012019F,
                                           0x00100000};
                SystemHandleComparer comparer = new SystemHandleComparer();
                
                for (long index = 0; index < handleCount; ++index)
                {
                    SystemHandleEntry entry = new SystemHandleEntry();                    
                    if (Is64BitProcess())
                    {
                        // In a 64-bit process an entry is read first and the pointer is advanced
                        // afterwards, so reading starts at the first entry.
                        entry = (SystemHandleEntry)Marshal.PtrToStructure(
                            currPointer,
                            entry.GetType());
                        // For X64, must be 64-bit aligned...
                        currPointer = new IntPtr(currPointer.ToInt64() + Marshal.SizeOf(entry));
                    }
                    else
                    {
                        // In a 32-bit process the pointer is advanced before the read, so reading
                        // starts one entry past the count; the two branches do not read the same
                        // entries.
                        currPointer = new IntPtr(currPointer.ToInt32() + Marshal.SizeOf(entry));
                        entry = (SystemHandleEntry)Marshal.PtrToStructure(currPointer, entry.GetType());
                    }                    

                    // Ignore handles of the same process; Ignore within special access masks...
                    if (entry.OwnerPid != currentPid
                        && !selectedHandles.Contains(entry, comparer)
                        && false == ignoreAccessMasks.Contains(entry.AccessMask))
                    {  
                        SafeProcessHandle procHandle = null;
                        try
                        {
                            // Get the process handle only if required
                            if (!processHandles.ContainsKey(entry.OwnerPid))
                            {
                                procHandle = NativeMethods.OpenProcess(
                                            ProcessAccessRights.DupHandle,
                                            true,
                                            entry.OwnerPid);

                                int errorCode = Marshal.GetLastWin32Error();
                            
                                // When the process cannot be opened, the entry is skipped and the
                                // loop moves on without caching anything, so the next entry of the
                                // same pid tries to open it again.
                                if (procHandle == null)
                                {
                                    message = string.Format(
                                                ExceptionMessageStrings.OpenProc_Failure_Msg,
                                                entry.OwnerPid,
                                                errorCode);
                                    PELVOVANContainer.CurrentLog.Error(message);
                                    // Ignore exception if the process could not be accessed...
                                    continue;
                                }

                                // cache the tracked process handles...
                                processHandles.Add(entry.OwnerPid, procHandle);
                            }

                            // The type is queried through the cached handle of the owning process,
                            // which is present because it was added just above or on an earlier
                            // pass.
                            SystemHandleType type = GetHandleType(entry, processHandles[entry.OwnerPid]);

                            // Filter based on the file type
                            if (type == SystemHandleType.File)
                            {
                                // Type of handle is File. 
                                // Add to queue only when system handle entry can figure out the file type.
                                selectedHandles.Enqueue(entry);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Some other internal exception
                            if (procHandle != null)
                            {
                                // A handle opened in this pass may already be in the cache, so it
                                // can also be closed again by the finally block below.
                                procHandle.Close();
                            }
                            
                            message = string.Format(
                                LogMessageStrings.NtQuerySysInfo_Access_Msg,
                                entry.HandleValue);

                            // Ignore all exceptions for memory access violation or not identified handle.
                            // It does NOT harm the self-healing process.
                            PELVOVANContainer.CurrentLog.Error(message, ex);
                        }
                    }    
                }
            }
            catch (Exception ex)
            {   
                // Any failure while walking the buffer ends the walk; the handles queued so far
                // are still returned.
                string message2 = LogMessageStrings.NtQuerySysInfo_Others_Msg;
                PELVOVANContainer.CurrentLog.Error(message2, ex);
            }
            finally
            {
                // Ensure process handle is always closed, even when unknown internal exception is occurred.
                foreach (KeyValuePair<uint, SafeProcessHandle> handle in processHandles)
                {
                    // Every cached process handle is closed and the handle buffer is freed on
                    // every path, including when the walk above fails.
                    handle.Value.Close();
                }
                
                processHandles.Clear();
                Marshal.FreeHGlobal(handlePointer);
                handlePointer = IntPtr.Zero;
            }
        
            return selectedHandles;
        }
        
        /// <summary>
        /// Creates the machine-wide mutex that serializes the handle.exe calls.
        /// </summary>
        /// <returns>The mutex for the handle.exe calls.</returns>
        public static CustomMutex HandleExeMutex()
        {
            // All callers share one named mutex, so runs of handle.exe on a machine happen one at
            // a time; 5000 is passed as the mutex's millisecond limit.
            return new CustomMutex(
                MutexNames.HandleExeMutexName,
                MutexNames.HandleExeMutexOpenFailure,
                5000);
        }

        /// <summary>
        /// Generate new timestamp based log file name in the log folder...
        /// </summary>
        /// <param name="extraFolderName">The name for the temporary folder.</param>
        /// <returns>New log file name/with full path.</returns>
        internal static string GetLeakageLogFileNameWithPath(string extraFolderName)
        {            
            DateTime utc = DateTime.UtcNow;   
            // The timestamp only goes down to the minute, so the running index and a new GUID are
            // what keep names created in the same minute distinct.
            string timestamp = string.Format(
                "{0}-{1}-{2}-{3}-{4}",
                new object[] { utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute });
            string shortFileName = string.Empty;
            string longLogName = string.Empty;
            bool lockTaken = false;
            try
            {
                // The lock guards the read and increment of logFileIndex so two threads never
                // build a name with the same index.
                Monitor.Enter(logLock, ref lockTaken);
                shortFileName = string.Format(
                                    Constants_General.ResourceLeakageLogFileNameWithoutPathAndExt,
                                    new object[] { timestamp, PELVOVANContainer.ProcessInfo.ProcessName, logFileIndex, extraFolderName, Guid.NewGuid() });
                longLogName = Path.Combine(PELVOVANContainer.CurrentLogFolder, shortFileName);
                logFileIndex++;                
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(logLock);
                }
            }
            return longLogName;
        }
        
        /// <summary>
        /// Executes the handle.exe command line program.
        /// </summary>
        /// <param name="processName">The name of the process containing the files.</param>
        /// <param name="securityFilename">The file name OR part of the file path.</param>
        /// <param name="leakageFilename">The filename including full path to be used to store the leakage information.</param>
        public static void GetMutexOrFileRelatedProcessesUsingHandleExe(string processName, string securityFilename = null, string leakageFilename = null)
        {
            // When no handle.exe path is configured, the method returns without doing anything or
            // logging.
            if (string.IsNullOrEmpty(CommonConfiguration.SysInternalsHandleExePath))
            {
                return;
            }
            
            Stopwatch sw = Stopwatch.StartNew();

            try
            {
                if (string.IsNullOrEmpty(securityFilename))
                {
                    securityFilename = Constants_General.SysInternalsHandleExeDefaultParam;
                }

                // make the file name simple
                char[] specialChar = { '*', '&', '#', '"', '\'', ' ', '-', '(', ')', '>', '{', '}', '|', '<', '^', '%' };
                // These characters are dropped from the search text because it is passed on a
                // cmd.exe command line, where they could split or change the command.
                if (securityFilename.IndexOfAny(specialChar) != -1)
                {
                    securityFilename = string.Concat(securityFilename.Split(specialChar, StringSplitOptions.RemoveEmptyEntries));
                }

                // Keep command shell operators out of the process name
                char[] commandChars = { '&', '|', '<', '>', '^', '"', '%' };
                // A null or empty process name is left as it is; the process switch below is then
                // used without a name.
                if (!string.IsNullOrEmpty(processName) && processName.IndexOfAny(commandChars) != -1)
                {
                    processName = string.Concat(processName.Split(commandChars, StringSplitOptions.RemoveEmptyEntries));
                }

                // Form the argument string
                string procSwitch = Constants_General.SysInternalsFileProcessSwitch +
                        (string.IsNullOrWhiteSpace(processName) ? string.Empty : Constants_General.Space
                        + processName + Constants_CR.CRPostFix);

                /* The log file with trailing zero is taken appropriately when no file name is specified.
                 * This is done to eliminate the confusion in deleting the temporary files. 
                 * This will permit the temporary log manager to delete the temporary log in appropriate order (date first and sequence next)
                 * Do not remove the file name with zero. */
                string logFileString = string.IsNullOrEmpty(leakageFilename) 
                                        ? Handles.GetLeakageLogFileNameWithPath(Constants_General.HandleExeGenericLogFileName) 
                                        : leakageFilename;

                string arguments = string.Format(
                    Constants_General.SysInternalsHandleExeFormat,
                    new object[] { securityFilename, processName, procSwitch, logFileString });

                // handle.exe is started through cmd.exe from the system directory, with the
                // working directory set to the folder that holds handle.exe.
                string filename = Path.Combine(Environment.SystemDirectory, Constants_General.CmdExe);

                PELVOVANContainer.CurrentLog.Info(string.Format(
                    "Launching handle.exe as {0} with arguments {1}...TEMP value is {2}",
                    filename,
                    arguments,
                    Environment.GetEnvironmentVariable("TEMP")));

                var startInfo = new CreateProcessStartInfo
                {
                    FileName = filename,
                    WorkingDirectory = Path.GetDirectoryName(CommonConfiguration.SysInternalsHandleExePath),
                    Arguments = arguments,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };                

                // Serialize the handle.exe calls for the machine...
                CustomMutex mutex = null;
                try
                {
                    mutex = HandleExeMutex();
                    // The lock is held for the whole run of the child process, so the next caller
                    // waits until this run ends or times out.
                    mutex.OpenAndLock();
                    try
                    {
                        // The child gets 5000 ms; on a timeout only an error is logged and the
                        // mutex is still released below.
                        ProcessHelper.CreateProcess(startInfo, 5000u);
                    }
                    catch (PELVOVAN.Internal.Common.Exceptions.ProcessTimeoutException ex)
                    {
                        PELVOVANContainer.CurrentLog.Error(
                            "Unable to determine the processes using the file after the timeout. Process may be still running...", 
                            ex);
                    }
                }
                finally
                {
                    // Releases if locked...
                    if (mutex != null)
                    {
                        mutex.Dispose();
                        mutex = null;
                    }
                }                
            }
            catch (Exception ex)
            {
                // Every other failure is logged and swallowed, so this diagnostic call never
                // throws to its caller.
                PELVOVANContainer.CurrentLog.Error(
                    string.Format(
                        "Unable to determine the processes using the file from sysInternalsHandleExePath = {0}...",
                        CommonConfiguration.SysInternalsHandleExePath),
                    ex);
            }
            finally
            {
                PELVOVANContainer.CurrentLog.Debug(
                    string.Format(
                        "GetMutexOrFileRelatedProcessesUsingHandleExe took {0} milliseconds.",
                        sw.ElapsedMilliseconds));
            }
        }
#region PRIVATE_METHODS

        /// <summary>
        /// Gets the device file path of the handle, querying the name on a worker thread with a timeout.
        /// </summary>
        /// <param name="handle">The SystemHandleEntry.</param>
        /// <param name="handleRunningProc">The handle of the process it is running under.</param>
        /// <returns>The device path of the handle, or null when it could not be determined.</returns>
        private static string GetDeviceFilePathFromHandle(SystemHandleEntry handle, SafeProcessHandle handleRunningProc)
        {
            // The handle value is cast to int before it becomes an IntPtr, so only its low 32 bits
            // are used.
            IntPtr ptrHandle = new IntPtr((int)handle.HandleValue);
            try
            {
                using (ObjectInformationPointer objectInfo = new ObjectInformationPointer(ptrHandle))
                {
                    // Querying the name may block on some handles, so do it on a worker thread
                    ThreadPool.QueueUserWorkItem(new WaitCallback(QueryObjectName), objectInfo);

                    int timeout = 300;
                    // After a 300 ms timeout null is returned and the object is disposed while the
                    // worker may still be running; SetComplete checks the event for null for this
                    // case.
                    if (objectInfo.WaitComplete(timeout))
                    {
                        return objectInfo.GotValidName ? objectInfo.ObjectName : null;
                    }

                    string message = string.Format(
                        LogMessageStrings.NtQueryObject_Timeout_Msg,
                        new object[] { timeout, handle.HandleValue.ToString(NativeMethodStrings.HandleValueFormat), handle.OwnerPid, handle.AccessMask });
                    PELVOVANContainer.CurrentLog.Info(message);
                    return null;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(
                    ExceptionMessageStrings.Handle_FileName_Fetch_Msg,
                    handle.HandleValue.ToString(NativeMethodStrings.HandleValueFormat));
                PELVOVANContainer.CurrentLog.Error(errorMessage, ex);
            }

            return null;
        }

        /// <summary>
        /// Worker that queries the name of the handle and signals completion.
        /// </summary>
        /// <param name="state">The <see cref="ObjectInformationPointer"/> to fill.</param>
        private static void QueryObjectName(object state)
        {
            ObjectInformationPointer objectInfo = state as ObjectInformationPointer;
            if (objectInfo == null)
            {
                // Only an ObjectInformationPointer is a valid work item; anything else throws on
                // the pool thread.
                throw new ArgumentException(
                    ExceptionMessageStrings.ObjectInformationPointer_Invalid_Msg,
                    NativeMethodStrings.ObjectInformationPointer_ParamName);
            }

            objectInfo.ObjectName = GetObjectInformation(objectInfo.Handle, ObjectInformationClass.ObjectNameInformation);
            // A name made only of whitespace counts as no name.
            objectInfo.GotValidName = !string.IsNullOrWhiteSpace(objectInfo.ObjectName);
            objectInfo.SetComplete();
        }

        /// <summary>
        /// Checks whether pointers are 64 bits wide.
        /// </summary>
        /// <returns>True for a 64-bit process.</returns>
        private static bool Is64BitProcess()
        {
            // The pointer size decides both the width of the handle count and how entries are
            // walked in CollectAllHandles.
            return Marshal.SizeOf(typeof(IntPtr)) == 8;
        }

        /// <summary>
        /// Gets the name of the type of the handle
        /// E.g. File, Event, Mutant, Mutex, Port, Section, SemapHore, Process, Thread etc.
        /// </summary>
        /// <param name="handle">The SystemHandleEntry.</param>
        /// <param name="handleRunningProc">The handle of the process it is running under.</param>
        /// <returns>The name of the type of the handle.</returns>
        private static SystemHandleType GetHandleType(SystemHandleEntry handle, SafeProcessHandle handleRunningProc)
        {
            string name = GetHandleTypeInformation(handle, handleRunningProc);
            if (string.IsNullOrEmpty(name))
            {
                return SystemHandleType.Unknown;
            }

            SystemHandleType type;
            if (ReverseSearchHandleType(name, out type))
            {
                return type;
            }
            else
            {
                return SystemHandleType.Unknown;
            }                        
        }

        /// <summary>
        /// Search in the <see cref="TypeName"/> array.
        /// </summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="type">The corresponding mapped type.</param>
        /// <returns>True if found, false otherwise.</returns>
        private static bool ReverseSearchHandleType(string name, out SystemHandleType type)
        {
            // The search starts at index 1 because index 0 is the unknown type; the index found is
            // cast straight to SystemHandleType, so the array order must match the enum values.
            for (int max = Handles.TypeName.Length, idx = 1; idx < max; ++idx)
            {
                if (Handles.TypeName[idx] == name)
                {
                    type = (SystemHandleType)idx;
                    return true;
                }
            }

            type = SystemHandleType.Unknown;
            return false;
        }

        /// <summary>
        /// Gets the type of handle information.
        /// </summary>
        /// <param name="handle">The handle information.</param>
        /// <param name="handleRunningProc">The process to which it belongs to.</param>       
        /// <returns>The name of the type of the handle.
        /// E.g. File, Event, Mutant, Mutex, Port, Section, SemapHore, Process, Thread etc.</returns>
        private static string GetHandleTypeInformation(SystemHandleEntry handle, SafeProcessHandle handleRunningProc)
        {
            // As in GetDeviceFilePathFromHandle, only the low 32 bits of the handle value are
            // used.
            IntPtr ptrHandle = new IntPtr((int)handle.HandleValue);
            string typeName;
            try
            {
                typeName = GetObjectInformation(ptrHandle, ObjectInformationClass.ObjectTypeInformation);
                return typeName;
            }
            catch (Exception ex)
            {                
                string errorMessage = string.Format(
                    ExceptionMessageStrings.Handle_TypeName_Fetch_Msg,
                    ptrHandle.ToString(NativeMethodStrings.HandleValueFormat));
                PELVOVANContainer.CurrentLog.Error(errorMessage, ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the type of the handle using ObjectInformationClass.
        /// </summary>
        /// <param name="objPointer">The handle pointer structure.</param>
        /// <param name="info">The type of the information to query.</param>
        /// <returns>The name of the type of the handle.
        /// E.g. File, Event, Mutant, Mutex, Port, Section, SemapHore, Process, Thread etc.</returns>
        private static string GetObjectInformation(IntPtr objPointer, ObjectInformationClass info)
        {
            int length = 1024;            
            int returnLength;
            IntPtr objInfoPtr = IntPtr.Zero;
            try
            {               
                objInfoPtr = Marshal.AllocHGlobal(length);
                
                int counter = 0;
                NTStatus ret = NTStatus.Success;
                // The query is tried at most three times; each buffer overflow reallocates the
                // buffer to the exact length the call reported.
                while ((ret = NativeMethods.NtQueryObject(objPointer, info, objInfoPtr, length,
                    out returnLength)) == NTStatus.BufferOverflow &&
                    counter < 2)
                {                    
                    string message = string.Format(
                                        LogMessageStrings.NtQueryObject_NoMatch_ReturnLength,
                                        returnLength);
                    PELVOVANContainer.CurrentLog.Info(message);

                    length = returnLength;
                    Marshal.FreeHGlobal(objInfoPtr);
                    objInfoPtr = Marshal.AllocHGlobal(returnLength);
                    
                    counter++;
                }

                if (ret != NTStatus.Success)
                {
                    // Any other final status, including a third overflow, gives an empty string
                    // rather than an exception.
                    return string.Empty;
                }
                else
                {
                    return GetHandleName(objInfoPtr, info);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format(
                    ExceptionMessageStrings.NtQueryObject_Memory_Msg,
                    objPointer.ToString(NativeMethodStrings.HandleValueFormat),
                    info);
                PELVOVANContainer.CurrentLog.Error(message, ex);
            }
            finally
            {
                // Free memory once...
                if (objInfoPtr != IntPtr.Zero)
                {
                    // The buffer is freed once here on every path, including after a reallocation
                    // in the loop.
                    Marshal.FreeHGlobal(objInfoPtr);
                    objInfoPtr = IntPtr.Zero;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the name of the handle.
        /// </summary>
        /// <param name="handlePointer">The starting memory of the handle.</param>
        /// <param name="info">The type of the handle information to fetch.</param>
        /// <returns>The name of the handle.</returns>
        private static string GetHandleName(IntPtr handlePointer, ObjectInformationClass info)
        {
            // The buffer starts with a counted Unicode string: its first 16 bits are the length in
            // bytes, so halving gives the number of characters, e.g. 8 bytes give 4 chars.
            int namelength = Marshal.ReadInt16(handlePointer) / 2;
            if (namelength == 0)
            {
                return string.Empty;
            }

            // For type information, names longer than four characters are turned into an empty
            // string, so GetHandleType reports them as unknown.
            if (namelength > 4 && info == ObjectInformationClass.ObjectTypeInformation)
            {
                return string.Empty;
            }

            // May be the name pointer is NULL... skip such case...
            IntPtr namePointer =
                Marshal.ReadIntPtr(handlePointer, Marshal.SizeOf(typeof(IntPtr)));

            if (namePointer == IntPtr.Zero)
            {
                return null;
            }

            string objectName = Marshal.PtrToStringUni(
                                    namePointer,
                                    namelength);

            return objectName;
        }

        /// <summary>
        /// Converts physical device paths to local paths, including support from SUBST shell program.
        /// </summary>
        /// <param name="devicePath">The device path to be converted.</param>
        /// <returns>Returns the local drive path.</returns>
        /// <exception cref="Exception">Thrown when QueryDosDevice API returns 0 as error.</exception>
        private static string ConvertDeviceFilePathToLocalPath(string devicePath)
        {
            if (string.IsNullOrWhiteSpace(devicePath))
            {
                return null;
            }
            
            // The drive map is built once and cached; the CompareExchange keeps the first map
            // stored when two threads build it at the same time.
            if (ntKernelPathToLocalPath == null)
            {
                string[] specials;
                specials = Environment.GetLogicalDrives();
                Dictionary<string, string> localReturn = new Dictionary<string, string>(specials.Length);

                // Local drives first, which overrides account for recursive SUBSTs
                StringBuilder target = new StringBuilder(1024);
                foreach (string local in specials)
                {
                    string special = local.Substring(0, 2);
                    // Any drive whose device name cannot be read makes the whole lookup throw, and
                    // nothing is cached in that case.
                    if (NativeMethods.QueryDosDevice(special, target, 1024) == 0)
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        string errorMessage = string.Format(
                                "QueryDosDevice for Device = {0} failed with error = {1}",
                                special,
                                errorCode);
                        PELVOVANContainer.CurrentLog.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    // Add throws on a duplicate key, so two drive letters that map to the same
                    // device target make the build fail.
                    localReturn.Add(RemoveTrailingBackslash(target.ToString()), special);
                }

                // Add UNC (\Device\LanmanRedirector\) target
                localReturn.Add(NativeMethodStrings.LanmanRedirectorTargetPathPrefix.Substring(0, 24), @"\");            

                Interlocked.CompareExchange(ref ntKernelPathToLocalPath, localReturn, null);
            }

            // Iterate and check tail recursively
            int length = devicePath.Length;
            // The path is cut back one separator at a time, longest prefix first, until a cached
            // device root matches. For example, if \Device\HarddiskVolume2 maps to C:, then
            // \Device\HarddiskVolume2\a\b.txt becomes C:\a\b.txt.
            while (length > 0)
            {
                int index = devicePath.LastIndexOfAny(
                    new char[] { '\\', '/' },
                    length - 1);
                length = index;
                if (index == -1)
                {
                    break;
                }

                string rootPath;
                if (ntKernelPathToLocalPath.TryGetValue(devicePath.Substring(0, length), out rootPath))
                {
                    // The remainder keeps its leading separator, so joining it to the drive gives
                    // a rooted local path.
                    string restoredPath = rootPath + devicePath.Substring(length);
                    return restoredPath;
                }
            }

            // Not at all found. returns NULL
            return null;
        }

        /// <summary>
        /// Removes the trailing backslashes in the path name.
        /// </summary>
        /// <param name="path">The path name.</param>
        /// <returns>Returns trimmed path without the end-delimiter.</returns>
        /// <remarks>Used for LAN path string.</remarks>
        private static string RemoveTrailingBackslash(string path)
        {
            // The first 25 characters are compared with the redirector prefix; only those targets
            // have the segment after the prefix removed.
            if (string.Compare(
                path, 
                0, 
                NativeMethodStrings.LanmanRedirectorTargetPathPrefix,
                0,
                25, 
                StringComparison.InvariantCulture) == 0)
            {
                string devicePath =
                    path.Substring(
                        path.IndexOfAny(new char[] { '\\', '/' }, 25) + 1);

                // UNC can have IpAddress or Hostname. This path must have already mapped in the array
                // from mapped drives or get mapped separately even for unmapped paths.
                return NativeMethodStrings.LanmanRedirectorTargetPathPrefix + devicePath;
            }

            return path;
        }
    #endregion // Private Methods

        /// <summary>
        /// Class that encapsulates the handle pointer processed by NtQueryObject API.
        /// </summary>
        private sealed class ObjectInformationPointer : IDisposable
        {
            /// <summary>
            /// The event to signal completion of the handle pointer processed by NtQueryObject API.
            /// </summary>
            private ManualResetEvent returnEvent;

            /// <summary>
            /// The pointer to handle.
            /// </summary>
            private IntPtr objPointer;

            /// <summary>
            /// Name of the file handle information.
            /// </summary>
            private string objName;

            /// <summary>
            /// True if the NtQueryObject API returns file name
            /// </summary>
            private bool validName;

            /// <summary>
            /// Initializes a new instance of the <see cref="Handles.ObjectInformationPointer"/> class.
            /// </summary>
            /// <param name="handle">The handle to query file name.</param>   
            public ObjectInformationPointer(IntPtr handle)
            {
                this.returnEvent = new ManualResetEvent(false);
                this.Handle = handle;
            }

            /// <summary>
            /// Gets the Pointer to handle.
            /// </summary>
            public IntPtr Handle
            {
                get
                {
                    return this.objPointer;
                }

                private set
                {
                    this.objPointer = value;
                }
            }
                        
            /// <summary>
            /// Gets the File name of the handle .
            /// </summary>
            public string ObjectName
            {
                get
                {
                    return this.objName;
                }

                set
                {
                    this.objName = value;
                }
            }
                      
            /// <summary>
            /// Gets a value indicating whether returns the name query success or failure.
            /// </summary>
            public bool GotValidName
            {
                get
                {
                    return this.validName;
                }

                set
                {
                    this.validName = value;
                }
            }
            
            /// <summary>
            /// Waits for the event to signal with specified timeout milliseconds.
            /// </summary>
            /// <param name="timeout">The timeout value in milliseconds.</param>
            /// <returns>true if signalled; false if timed out</returns>
            public bool WaitComplete(int timeout)
            {
                // Returns false when the timeout expires before the worker signals completion.
                return this.returnEvent.WaitOne(timeout, false);
            }

            /// <summary>
            /// Set or signal the Event.
            /// </summary>
            public void SetComplete()
            {
                if (this.returnEvent != null)
                {
                    this.returnEvent.Set();
                }
            }

            /// <summary>
            /// Disposes the event.
            /// </summary>
            public void Dispose()
            {
                if (this.returnEvent != null)
                {
                    this.returnEvent.Close();
                    this.returnEvent = null;
                }
            }
        }
    }
}
