/*
 * Reports disposable objects that were never disposed. There are two entry points: one takes an
 * IDisposable with an optional stack trace, and the other takes a NonDisposedObjectNotifier
 * carrying the creation time, type, text and stack. Each entry point formats a message and passes
 * it to the shared private NotifyNotDisposed(string). That method logs it and appends it to a fuse
 * file, renaming the file per process when the service host is shutting down. Afterwards the entry
 * point throws this exception if configuration requests it or if the host is the service process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Internal.Common.Exceptions
{
  [Serializable]
    internal sealed class PELVOVANObjectNotDisposedException : PELVOVANExceptionBase
    {
        /// <summary>
        /// A single static path shared by both entry points; after a shutdown-time rename, it
        /// points at the new file for all later writes.
        /// </summary>
        private static string _pelvovanObjectNotDisposedFileName;

        static PELVOVANObjectNotDisposedException()
        {
            try
            {
                // Event log setup failures are ignored so the type can still initialize.
                if (!EventLog.SourceExists(StateServicesAuditData.LOG_SOURCE)) // as long as it exists, do nothing
                {
                    EventLog.CreateEventSource(StateServicesAuditData.LOG_SOURCE, StateServicesAuditData.LOG_SOURCE);
                }
            }
            catch { }
            _pelvovanObjectNotDisposedFileName = Path.Combine(Location, CommonConfiguration.ObjectNotDisposedFinalizerFuseFileName);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public PELVOVANObjectNotDisposedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal PELVOVANObjectNotDisposedException(string message) : base(message, null, true) { }

        /// <summary>
        /// Rebuilds the message without a trace, so a supplied trace appears only in the log and
        /// the file.
        /// </summary>
        private PELVOVANObjectNotDisposedException(IDisposable obj) : base(SetExceptionDetails(obj, null), null, true) { }

        private PELVOVANObjectNotDisposedException(NonDisposedObjectNotifier notifier) : base(SetExceptionDetails(notifier), null, true) { }

        /// <summary>
        /// Null is rejected up front because SetExceptionDetails calls obj.GetType().
        /// </summary>
        public static void NotifyNotDisposed(IDisposable obj, StackTrace trace = null)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(ErrorMessages.OBJECT_NULL);
            }

            string exceptionDetails = SetExceptionDetails(obj, trace);
            // Logging and the file write happen before the optional throw, so a record exists
            // whether or not the caller sees an exception.
            NotifyNotDisposed(exceptionDetails);

            // Either condition is enough: the configuration flag, or running as the service.
            if (Configuration.Common.ThrowExceptionForNonDisposedResources || HostingProcessInformation.IsPelvovanService)
            {
                throw new PELVOVANObjectNotDisposedException(obj);
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Let the base class do the heavy lifting.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Same flow as the IDisposable overload, but uses data captured when the object was
        /// created.
        /// </summary>
        internal static void NotifyNotDisposed(NonDisposedObjectNotifier notifier)
        {
            if (notifier == null)
            {
                throw new ArgumentNullException(ErrorMessages.OBJECT_NULL);
            }

            string exceptionDetails = SetExceptionDetails(notifier);
            NotifyNotDisposed(exceptionDetails);

            if (Configuration.Common.ThrowExceptionForNonDisposedResources || HostingProcessInformation.IsPelvovanService)
            {
                throw new PELVOVANObjectNotDisposedException(notifier);
            }
        }

        private static string SetExceptionDetails(IDisposable obj, StackTrace trace)
        {
            var details = new StringBuilder(string.Format(StateServicesLocalizedMessages.PelvovanExceptionMessage,
                                                          DateTime.UtcNow,
                                                          PELVOVANContainer.ProcessInfo.ProcessName, PELVOVANContainer.ProcessInfo.ProcessId, obj.GetType().AssemblyQualifiedName, obj, Environment.CommandLine));
            if (null != trace)
            {
                // The trace is appended directly after the formatted text, with no separator.
                details.Append(trace);
            }
            return details.ToString();
        }

        private static string SetExceptionDetails(NonDisposedObjectNotifier notifier)
        {
            // Includes the creation stack stored by the notifier, which identifies where the
            // leaked object was allocated.
            var details = new StringBuilder(string.Format(StateServicesLocalizedMessages.PelvovanObjectNotDisposed,
                                                          DateTime.UtcNow,
                                                          PELVOVANContainer.ProcessInfo.ProcessName, PELVOVANContainer.ProcessInfo.ProcessId, notifier.CreationTime, notifier.Type, notifier.InstanceToString, Environment.CommandLine, notifier.CreationStack));
            return details.ToString();
        }

        /// <summary>
        /// Common sink for both overloads; it does not throw on its own, because file write errors
        /// are swallowed.
        /// </summary>
        private static void NotifyNotDisposed(string exceptionDetails)
        {
            PELVOVANContainer.CurrentLog.Error(exceptionDetails);
            // The per-process, timestamped file name is used only while the CLR is shutting down
            // in the service host.
            if (Environment.HasShutdownStarted && HostingProcessInformation.IsPelvovanService)
            {
                string mainModule = PELVOVANContainer.ProcessInfo.MainModule.FileName;
                int processId = PELVOVANContainer.ProcessInfo.ProcessId;
                if (!String.IsNullOrEmpty(mainModule))
                {
                    string processName = Path.GetFileName(mainModule);
                    if (!string.IsNullOrEmpty(processName))
                    {
                        string replaceProcessExtension = processName.Replace(StateServicesGlobalConstants.EXE_EXTENSION, string.Empty);
                        _pelvovanObjectNotDisposedFileName = Path.Combine(Location,
                                                                      string.Format(StateServicesGlobalConstants.FUSE_NAME_OBJECT_NOT_DISPOSED_FORMAT,
                                                                                    DateTime.UtcNow.ToString(StateServicesGlobalConstants.DATETIME_FORMAT_FOR_FILENAMES),
                                                                                    replaceProcessExtension, processId));
                    }
                }
            }
            // Failing to write the fuse file must not hide the notification, so errors are
            // ignored.
            try
            {
                File.AppendAllText(_pelvovanObjectNotDisposedFileName, Environment.NewLine + exceptionDetails);
            }
            catch { }
        }
    }
}
