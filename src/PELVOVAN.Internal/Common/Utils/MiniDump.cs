namespace PELVOVAN.Internal.Common.Utils
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;
    using PELVOVAN.Internal.Common.Exceptions;    

    /// <summary>
    /// To generate Mini-dump.
    /// </summary>
    public static class MiniDump
    {               
        /// <summary>
        /// Dump type of the MiniDump.
        /// </summary>
        private enum MiniDumpType : uint
        {
            /// <summary>
            /// Dump image with full memory
            /// </summary>
            WithFullMemory = 294,

            /// <summary>
            /// Dump image w/o any data segments.
            /// </summary>
            WithNormal = 260
        }

        /// <summary>
        /// Writes MiniDump on the file name and returns. No exceptions may be thrown.
        /// </summary>
        /// <param name="processId">Process ID from which we need to collect the dump. NULL, if the current process.</param>
        /// <param name="ex">The <see cref="Exception"/> object</param>
        /// <returns>True on success. False otherwise.</returns>        
        public static bool WriteMiniDump(uint? processId, Exception ex)
        {
            string ablsoluteLogNameWithoutExt = string.Empty;
            try
            {
                MiniDumpType type = MiniDumpType.WithNormal;

                // Generate new log...
                var fileExtractionForMiniDump = string.Format(
                    Constants_General.MiniDumpFormat, 
                    new object[] { PELVOVANContainer.ProcessInfo.ProcessName, DateTime.UtcNow.ToString(Constants_General.LogDateTimeFormat), Guid.NewGuid().ToString(), Environment.TickCount });
              
                ablsoluteLogNameWithoutExt = Path.Combine(PELVOVANContainer.CurrentLogFolder, fileExtractionForMiniDump);

                // Create exception log...
                var exceptionLogAsText = string.Format(
                    Constants_General.ExceptionCondensedLog,
                    ex != null ? ex.ToString() : Constants_General.UndefinedVC);                

                var absoluteLogTxtExceptionFileName = ablsoluteLogNameWithoutExt + @".log";
                File.WriteAllText(absoluteLogTxtExceptionFileName, exceptionLogAsText);

                PELVOVANContainer.CurrentLog.Info(string.Format(Constants_General.MiniDumpSizeMismatch_Msg, ablsoluteLogNameWithoutExt));

                // Create mini dump file...
                using (FileStream fs = new FileStream(ablsoluteLogNameWithoutExt, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // When no handle is available the method returns false before any dump is
                    // written; the exception log has already been written by then.
                    if (fs.SafeFileHandle == null)
                    {
                        PELVOVANContainer.CurrentLog.Error(ExceptionMessageStrings.MiniDumpWriteDump_FileFailure_Msg);
                        return false;
                    }

                    // Promote current thread for invokation
                    NativeMethods.MiniDumpExceptionInformation info = new NativeMethods.MiniDumpExceptionInformation();
                    info.ThreadId = NativeMethods.GetCurrentThreadId();
                    // ClientPointers is true only for the current process, where the exception
                    // pointers belong to this process.
                    info.ClientPointers = processId == null; // True - for non-dump collection from others...
                    info.ExceptionPointers = null;

                    IntPtr ex1 = Marshal.GetExceptionPointers();
                    if (ex1 != IntPtr.Zero)
                    {
                        // Extract Exception Pointers
                        info.ExceptionPointers = new CriticalObjectHandle(Marshal.GetExceptionPointers());
                    }

                    PELVOVANContainer.CurrentLog.Debug(string.Format(LogMessageStrings.AboutTo_MiniDumpWriteDump_Msg, ablsoluteLogNameWithoutExt));
                    bool noDump = false;
                    IntPtr mdep = IntPtr.Zero;
                    // Without exception pointers no exception block is passed and the full-memory
                    // dump type is used instead.
                    if (ex1 != IntPtr.Zero)
                    {
                        mdep = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                    }
                    else
                    {
                        noDump = true;
                        type = MiniDumpType.WithFullMemory;
                    }

                    try
                    {
                        if (!noDump)
                        {
                            Marshal.StructureToPtr(info, mdep, true);
                        }

                        // Get process PID
                        uint pid = (processId == null) ? NativeMethods.GetCurrentProcessId() : processId.Value;
                        // OpenProcess is asked for all access rights, which MiniDumpWriteDump
                        // needs to read the target process.
                        using (SafeProcessHandle process = NativeMethods.OpenProcess(ProcessAccessRights.All, false, pid))
                        {
                            // Call the dump API
                            bool ret = NativeMethods.MiniDumpWriteDump(
                                    process.DangerousGetHandle(),
                                    pid,
                                    fs.SafeFileHandle,
                                    // Cast to proper enumeration
                                    (uint)type,
                                    noDump ? IntPtr.Zero : mdep,
                                    IntPtr.Zero,
                                    IntPtr.Zero);

                            // Throw Necessary exces only when needed...
                            if (!ret)
                            {
                                // Get the latest...
                                int errorCode = Marshal.GetLastWin32Error();
                                // This error is caught below, so the method still returns false
                                // instead of throwing.
                                throw new PELVOVANInternalErrorException(String.Format(ExceptionMessageStrings.MiniDumpWriteDump_API_Failure_Msg, errorCode));
                            }
                        }
                    }
                    finally
                    {
                        // Free memory if needed
                        if (mdep != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(mdep);
                            mdep = IntPtr.Zero;
                        }
                    }          
                }
                // Success is logged at error level, so it shows up even when the log is filtered
                // to errors.
                PELVOVANContainer.CurrentLog.Error(String.Format(LogMessageStrings.MiniDump_Generated_Success_Msg, ablsoluteLogNameWithoutExt));
            }
            catch (Exception ex2)
            {                
                // Every failure, including file, open and dump errors, is logged and turned into a
                // false return, so the method never throws.
                PELVOVANContainer.CurrentLog.Error(
                    string.Format(LogMessageStrings.MiniDump_Generated_Failure_Msg, ablsoluteLogNameWithoutExt, ex2));
                return false;
            }
            return true;
        }
    }
}
