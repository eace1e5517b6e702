using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The log behind PELVOVANContainer.CurrentLog and TestLog: a log4net log with the detail
    /// areas (the keywords listed in the LogDetails setting of PELVOVAN.Core) and the trace
    /// activities.
    /// </summary>
    public class PELVOVANLog : LogImpl
    {
        /// <summary>
        /// Area of the audio (NAudio) trace.
        /// </summary>
        public const string NaudioLogArea = "NAudioActivity";

        private static readonly char[] AreaSeparators = { ',', ';', ' ', '|' };

        private static readonly Lazy<HashSet<string>> detailAreas = new Lazy<HashSet<string>>(ReadDetailAreas);

        public PELVOVANLog(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Logs the message with the given level.
        /// </summary>
        public void Log(Level level, object message, Exception exception)
        {
            Logger.Log(typeof(PELVOVANLog), level, message, exception);
        }

        /// <summary>
        /// Closes the appenders attached to this log.
        /// </summary>
        public virtual void Close()
        {
            if (Logger is IAppenderAttachable attachable)
            {
                foreach (IAppender appender in attachable.Appenders)
                {
                    appender.Close();
                }
            }
        }

        /// <summary>
        /// True when the area is one of the keywords of the LogDetails setting.
        /// </summary>
        public bool LogDetailsEnabledForArea(string area)
        {
            return area != null && detailAreas.Value.Contains(area);
        }

        public void Details(string area, object details)
        {
            LogDetails(area, Level.Debug, details);
        }

        public void LogDetailsDebug(string area, object message)
        {
            LogDetails(area, Level.Debug, message);
        }

        public void LogDetailsInfo(string area, object message)
        {
            LogDetails(area, Level.Info, message);
        }

        public void LogDetailsError(string area, object message)
        {
            LogDetails(area, Level.Error, message);
        }

        public void LogDetailsDebugFormat(string area, string format, params object[] args)
        {
            if (LogDetailsEnabledForArea(area))
            {
                LogDetails(area, Level.Debug, string.Format(CultureInfo.InvariantCulture, format, args));
            }
        }

        public void LogDetailsInfoFormat(string area, string format, params object[] args)
        {
            if (LogDetailsEnabledForArea(area))
            {
                LogDetails(area, Level.Info, string.Format(CultureInfo.InvariantCulture, format, args));
            }
        }

        /// <summary>
        /// Traces a call of the public API.
        /// </summary>
        public void PelvovanApiTraceActivity(string activity)
        {
            Logger.Log(typeof(PELVOVANLog), Level.Info, "API: " + activity, null);
        }

        /// <summary>
        /// Traces audio activity (detail area NAudioActivity); an error is always logged.
        /// </summary>
        public void NaudioTraceActivity(string activity, bool isError)
        {
            if (isError)
            {
                Logger.Log(typeof(PELVOVANLog), Level.Error, activity, null);
            }
            else
            {
                LogDetails(NaudioLogArea, Level.Debug, activity);
            }
        }

        /// <summary>
        /// Logs which processes hold the file (through handle.exe, when configured). Unless the
        /// lock is already known, this is done only for a sharing or lock violation.
        /// </summary>
        public void LogFileStatusUsingHandleExe(string filePath, Exception exception, bool lockConfirmed)
        {
            if (!lockConfirmed && !(exception is IOException ioException && Handles.IsFileLocked(ioException)))
            {
                return;
            }

            Warn($"The file {filePath} is locked; looking for the processes that hold it.", exception);
            Handles.GetMutexOrFileRelatedProcessesUsingHandleExe(null, filePath, null);
        }

        private void LogDetails(string area, Level level, object message)
        {
            if (LogDetailsEnabledForArea(area))
            {
                Logger.Log(typeof(PELVOVANLog), level, "[" + area + "] " + message, null);
            }
        }

        /// <summary>
        /// The keywords of the LogDetails setting; none when the configuration cannot be read.
        /// </summary>
        private static HashSet<string> ReadDetailAreas()
        {
            try
            {
                return new HashSet<string>(
                    (Configuration.Core.LogDetails ?? string.Empty).Split(AreaSeparators, StringSplitOptions.RemoveEmptyEntries),
                    StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(PELVOVANLog)).Warn("The LogDetails setting cannot be read; no detailed logging.", ex);
                return new HashSet<string>();
            }
        }
    }
}
