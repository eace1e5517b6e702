/*
 * Records constructors that threw: it logs the details, appends them to a fuse file, and then
 * rethrows the original exception. The static constructor ensures the event log source exists and
 * sets the default file path. NotifyConstructorFailed builds the text through SetExceptionDetails
 * with a fresh stack trace. If the runtime is shutting down inside the service host, it first
 * switches the file to a per-process, timestamped name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Common.Exceptions
{
  [Serializable]
    internal class PELVOVANConstructorFailedException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Static and shared by all callers, so a name switched during shutdown stays in effect for
        /// every later write.
        /// </summary>
        private static string _pelvovanConstructorFailedFileName;

        static PELVOVANConstructorFailedException()
        {
            // Failures here are swallowed, for example when the process lacks rights to create the
            // source, so type initialization still succeeds.
            try
            {
                if (!EventLog.SourceExists(StateServicesAuditData.LOG_SOURCE)) // as long as it exists, do nothing
                {
                    EventLog.CreateEventSource(StateServicesAuditData.LOG_SOURCE, StateServicesAuditData.LOG_SOURCE);
                }
            }
            catch { }

            _pelvovanConstructorFailedFileName = Path.Combine(Location, CommonConfiguration.ConstructorThrowFuseFileName);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public PELVOVANConstructorFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        
        internal PELVOVANConstructorFailedException(string message) : base(message, null, true) { }

        /// <summary>
        /// Builds its message the same way as the notify path but without a stack trace.
        /// </summary>
        private PELVOVANConstructorFailedException(object obj, Exception e) : base(SetExceptionDetails(obj, e, null), null, true) { }

        /// <summary>
        /// Never returns normally: every path ends by throwing e.
        /// </summary>
        public static void NotifyConstructorFailed(object obj, Exception e)
        {
            var trace = new StackTrace();
            string exceptionDetails = SetExceptionDetails(obj, e, trace);

            // Logs before the file write, so the log entry exists even if the file append fails.
            PELVOVANContainer.CurrentLog.Error(exceptionDetails, e);

            // Applies only while the CLR is shutting down and the host is the service process.
            if (Environment.HasShutdownStarted && HostingProcessInformation.IsPelvovanService)
            {
                string mainModule = PELVOVANContainer.ProcessInfo.MainModule.FileName;
                int processId = PELVOVANContainer.ProcessInfo.ProcessId;
                if (!String.IsNullOrEmpty(mainModule))
                {
                    string processName = Path.GetFileName(mainModule);
                    if (!string.IsNullOrEmpty(processName))
                    {
                        // String.Replace removes every occurrence of the extension constant, not
                        // just a trailing one.
                        string replaceProcessExtension = processName.Replace(StateServicesGlobalConstants.EXE_EXTENSION, string.Empty);
                        _pelvovanConstructorFailedFileName = Path.Combine(Location,
                                                                      string.Format(StateServicesGlobalConstants.FUSE_NAME_CONSTRUCTOR_FAIL_FORMAT,
                                                                                    DateTime.UtcNow.ToString(StateServicesGlobalConstants.DATETIME_FORMAT_FOR_FILENAMES),
                                                                                    replaceProcessExtension, processId));
                    }
                }
            }

            try
            {
                // Errors are swallowed so that the original exception is still rethrown.
                File.AppendAllText(_pelvovanConstructorFailedFileName, Environment.NewLine + exceptionDetails);
            }
            catch { }

            throw e;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Let the base class do the heavy lifting.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// obj.GetType() requires obj to be non-null. The format receives the UTC time, process
        /// name, process id, the type's assembly-qualified name, obj, and e, in that order.
        /// </summary>
        private static string SetExceptionDetails(object obj, Exception e, StackTrace trace)
        {
            var details = new StringBuilder(string.Format(StateServicesLocalizedMessages.PelvovanProcessTypeMessage,
                                                          DateTime.UtcNow,
                                                          PELVOVANContainer.ProcessInfo.ProcessName, PELVOVANContainer.ProcessInfo.ProcessId, obj.GetType().AssemblyQualifiedName, obj, e));
            if (null != trace)
            {
                // Only the notify path passes a trace, so only file and log entries carry the call
                // stack.
                details.Append(Environment.NewLine).Append(StateServicesLocalizedMessages.PelvovanKeyInfoConstructorThrowTrace).Append(trace);
            }
            return details.ToString();
        }
    }
}
