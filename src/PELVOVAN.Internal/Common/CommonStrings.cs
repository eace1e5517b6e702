namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// General constants: file name formats and the handle.exe command line.
    /// </summary>
    internal static class Constants_General
    {
        public const string UndefinedVC = "undefined";
        public const string Space = " ";
        public const string CmdExe = "cmd.exe";
        public const string LogDateTimeFormat = "yyyyMMdd_HHmmss";

        /// <summary>{0} process name, {1} time, {2} Guid, {3} tick count.</summary>
        public const string MiniDumpFormat = "{0}_{1}_{2}_{3}.dmp";

        /// <summary>{0} the exception.</summary>
        public const string ExceptionCondensedLog = "Exception: {0}";

        /// <summary>{0} the dump file.</summary>
        public const string MiniDumpSizeMismatch_Msg = "Writing the mini dump {0}; its size may differ from the process size.";

        /// <summary>{0} time stamp, {1} process name, {2} index, {3} folder name, {4} Guid.</summary>
        public const string ResourceLeakageLogFileNameWithoutPathAndExt = "{0}_{1}_{2}_{3}_{4}.log";

        public const string HandleExeGenericLogFileName = "HandleExe";
        public const string SysInternalsHandleExeDefaultParam = "PELVOVAN";
        public const string SysInternalsFileProcessSwitch = "-p";

        /// <summary>{0} file name part, {1} process name, {2} process switch, {3} output file.</summary>
        public const string SysInternalsHandleExeFormat = "/C handle.exe -accepteula {2} \"{0}\" > \"{3}\"";
    }

    /// <summary>
    /// Constants of process names.
    /// </summary>
    internal static class Constants_CR
    {
        public const string CRPostFix = ".exe";
    }

    /// <summary>
    /// Log areas of the detailed logging.
    /// </summary>
    internal static class CommonConstants
    {
        public const string ObjectLifecycleLogArea = "ObjectLifecycle";
        public const string SapiLogArea = "Sapi";
        public const string SapiAlternativeLogArea = "SapiAlternative";
    }

    /// <summary>
    /// Names of the machine-wide mutexes.
    /// </summary>
    internal static class MutexNames
    {
        public const string HandleExeMutexName = "PELVOVANHandleExe";
        public const string HandleExeMutexOpenFailure = "The handle.exe mutex cannot be opened.";
    }

    /// <summary>
    /// Common error messages.
    /// </summary>
    internal static class ErrorMessages
    {
        public const string OBJECT_NULL = "obj";
    }

    /// <summary>
    /// The event log source.
    /// </summary>
    internal static class StateServicesAuditData
    {
        public const string LOG_SOURCE = "PELVOVAN";
    }

    /// <summary>
    /// File name formats of the fuse files.
    /// </summary>
    internal static class StateServicesGlobalConstants
    {
        public const string EXE_EXTENSION = ".exe";
        public const string DATETIME_FORMAT_FOR_FILENAMES = "yyyyMMdd_HHmmss";

        /// <summary>{0} time, {1} process name, {2} process id.</summary>
        public const string FUSE_NAME_OBJECT_NOT_DISPOSED_FORMAT = "ObjectNotDisposed_{0}_{1}_{2}.log";

        /// <summary>{0} time, {1} process name, {2} process id.</summary>
        public const string FUSE_NAME_CONSTRUCTOR_FAIL_FORMAT = "ConstructorFailed_{0}_{1}_{2}.log";
    }

    /// <summary>
    /// Messages of the object life cycle checks.
    /// </summary>
    internal static class StateServicesLocalizedMessages
    {
        /// <summary>{0} time, {1} process, {2} pid, {3} type, {4} object, {5} command line.</summary>
        public const string PelvovanExceptionMessage = "{0:u} Object not disposed. Process {1} ({2}), type {3}, object {4}, command line {5}";

        /// <summary>{0} time, {1} process, {2} pid, {3} created, {4} type, {5} object, {6} command line, {7} creation stack.</summary>
        public const string PelvovanObjectNotDisposed = "{0:u} Object not disposed. Process {1} ({2}), created {3:u}, type {4}, object {5}, command line {6}, created at:\r\n{7}";

        /// <summary>{0} time, {1} process, {2} pid, {3} type, {4} object, {5} exception.</summary>
        public const string PelvovanProcessTypeMessage = "{0:u} Constructor failed. Process {1} ({2}), type {3}, object {4}, exception {5}";

        public const string PelvovanKeyInfoConstructorThrowTrace = "Constructor stack trace: ";

        public const string PelvovanStackTraceLocks = "\r\nStack trace of the lock holder: ";

        /// <summary>{0} seconds.</summary>
        public const string PelvovanCantWaitNegative = "Cannot wait a negative time ({0} s).";

        /// <summary>{0} seconds, {1} message.</summary>
        public const string CmProductActiveCallMonitorNotSignaledWithin = "The lock was not released within {0} s: {1}";
    }

    /// <summary>
    /// Error messages of the handle and dump functions.
    /// </summary>
    internal static class ExceptionMessageStrings
    {
        /// <summary>{0} pid, {1} error code.</summary>
        public const string Dump_OpenProc_NullHandle_Msg = "OpenProcess for process {0} returned a null handle, error {1}.";
        public const string Dump_OpenHandle_Other_Msg = "Getting the open files of the process failed.";

        /// <summary>{0} status.</summary>
        public const string NtQuerySysInfo_Other_Msg = "NtQuerySystemInformation failed with status {0}.";

        /// <summary>{0} pid, {1} error code.</summary>
        public const string OpenProc_Failure_Msg = "OpenProcess for process {0} failed, error {1}.";

        /// <summary>{0} handle.</summary>
        public const string Handle_FileName_Fetch_Msg = "Getting the file name of handle {0} failed.";

        /// <summary>{0} handle.</summary>
        public const string Handle_TypeName_Fetch_Msg = "Getting the type name of handle {0} failed.";

        public const string ObjectInformationPointer_Invalid_Msg = "The object information pointer is not valid.";

        /// <summary>{0} object, {1} information class.</summary>
        public const string NtQueryObject_Memory_Msg = "NtQueryObject for object {0} ({1}) failed.";

        public const string MiniDumpWriteDump_FileFailure_Msg = "The mini dump file cannot be created.";

        /// <summary>{0} error code.</summary>
        public const string MiniDumpWriteDump_API_Failure_Msg = "MiniDumpWriteDump failed, error {0}.";
    }

    /// <summary>
    /// Log messages of the handle and dump functions.
    /// </summary>
    internal static class LogMessageStrings
    {
        /// <summary>{0} information class, {1} buffer length.</summary>
        public const string Query_NtQuerySysInfo_Msg = "Querying {0} with a buffer of {1} bytes.";

        /// <summary>{0} buffer length, {1} status, {2} length needed.</summary>
        public const string NtQuerySysInfo_NoMatch_Msg = "The buffer of {0} bytes is too small (status {1}), {2} bytes needed.";

        /// <summary>{0} handle.</summary>
        public const string NtQuerySysInfo_Access_Msg = "Access to handle {0} denied.";

        public const string NtQuerySysInfo_Others_Msg = "Collecting the handles failed.";

        /// <summary>{0} timeout, {1} handle, {2} pid, {3} access mask.</summary>
        public const string NtQueryObject_Timeout_Msg = "Querying the name timed out after {0} ms: handle {1}, process {2}, access {3}.";

        /// <summary>{0} length needed.</summary>
        public const string NtQueryObject_NoMatch_ReturnLength = "The buffer is too small, {0} bytes needed.";

        /// <summary>{0} dump file.</summary>
        public const string AboutTo_MiniDumpWriteDump_Msg = "About to write the mini dump {0}.";

        /// <summary>{0} dump file.</summary>
        public const string MiniDump_Generated_Success_Msg = "Mini dump {0} written.";

        /// <summary>{0} dump file, {1} exception.</summary>
        public const string MiniDump_Generated_Failure_Msg = "Writing the mini dump {0} failed: {1}";
    }

    /// <summary>
    /// Texts of the handle functions.
    /// </summary>
    internal static class NativeMethodStrings
    {
        public const string HandleValueFormat = "X";
        public const string LanmanRedirectorTargetPathPrefix = @"\Device\LanmanRedirector\";
        public const string ObjectInformationPointer_ParamName = "objectInfo";
        public const string HandleTypeName_Unknown = "Unknown";
        public const string HandleTypeName_1 = "Type";
        public const string HandleTypeName_2 = "Directory";
        public const string HandleTypeName_3 = "SymbolicLink";
        public const string HandleTypeName_4 = "Token";
        public const string HandleTypeName_5 = "Process";
        public const string HandleTypeName_6 = "Thread";
        public const string HandleTypeName_7 = "Unknown7";
        public const string HandleTypeName_8 = "Event";
        public const string HandleTypeName_9 = "EventPair";
        public const string HandleTypeName_10 = "Mutant";
        public const string HandleTypeName_11 = "Unknown11";
        public const string HandleTypeName_12 = "Semaphore";
        public const string HandleTypeName_13 = "Timer";
        public const string HandleTypeName_14 = "Profile";
        public const string HandleTypeName_15 = "WindowStation";
        public const string HandleTypeName_16 = "Desktop";
        public const string HandleTypeName_17 = "Section";
        public const string HandleTypeName_18 = "Key";
        public const string HandleTypeName_19 = "Port";
        public const string HandleTypeName_20 = "WaitablePort";
        public const string HandleTypeName_21 = "Unknown21";
        public const string HandleTypeName_22 = "Unknown22";
        public const string HandleTypeName_23 = "Unknown23";
        public const string HandleTypeName_24 = "Unknown24";
        public const string HandleTypeName_25 = "IoCompletion";
        public const string HandleTypeName_26 = "File";
    }

    /// <summary>
    /// Registry paths and value kind names.
    /// </summary>
    internal static class PELVOVANRegKeyPathList
    {
        public const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";
        public const string HKCR = "HKCR";
        public const string HKEY_CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";
        public const string HKCFG = "HKCC";
        public const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";
        public const string HKCU = "HKCU";
        public const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        public const string HKLM = "HKLM";
        public const string HKLMLocalMachine = "LocalMachine";
        public const string HKEY_USERS = "HKEY_USERS";
        public const string HKU = "HKU";
        public const string HKEY_PERFORMANCE_DATA = "HKEY_PERFORMANCE_DATA";
        public const string HKPD = "HKPD";
        public const string HKEY_DYN_DATA = "HKEY_DYN_DATA";
        public const string HKEY_PERFORMANCE_NLSTEXT = "HKEY_PERFORMANCE_NLSTEXT";
        public const string HKEY_PERFORMANCE_TEXT = "HKEY_PERFORMANCE_TEXT";
        public const string HKLMSoftMicrosoftWindowsCurrentVersionUninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        // Value kind names, compared upper case.
        public const string RegValueKindDWord = "REGDWORD";
        public const string RegValueKindDWordWithUnderscore = "REG_DWORD";
        public const string RegValueKindSuperUInt32 = "UINT32";
        public const string RegValueKindQWord = "REGQWORD";
        public const string RegValueKindQWordWithUnderscore = "REG_QWORD";
        public const string RegValueKindSuperUInt64 = "UINT64";
        public const string RegValueKindBinary = "REG_BINARY";
        public const string RegValueKindExpandString = "REG_EXPAND_SZ";
        public const string RegValueKindMultiString = "REG_MULTI_SZ";
        public const string RegValueKindNone = "REG_NONE";
        public const string RegValueKindString = "REG_SZ";
        public const string RegValueKindSuperString = "STRING";
        public const string RegValueKindText = "TEXT";
    }

    /// <summary>
    /// Registry key and value names.
    /// </summary>
    internal static class PELVOVANRegKeyList
    {
        public const string Volume = "Volume";
        public const string Snr = "Snr";
        public const string PowerManagement = "PowerManagement";
        public const string UninstallString = "UninstallString";
        public const string PartnerSdkApplicationsFolder = "PELVOVAN";
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
    }
}
