/*
 * Provides one shared log4net logger, set up once by the static constructor. The constructor
 * stores a per-process log file name in the LOG_FILE_NAME environment variable before Configure
 * reads the XML configuration, so that configuration can refer to it; a process named
 * ReportingDemo gives ReportingDemo.exe.log.
 */
using System;
using System.Diagnostics;

namespace PELVOVAN.Samples.ReportingDemo
{
    public class Logger
    {
        static log4net.ILog log;
        static Logger()
        {
            string processName = string.Empty;
            string logFileName = string.Empty;

            using (Process currentProcess = Process.GetCurrentProcess())
            {
                processName = currentProcess.ProcessName;
            }

            logFileName = string.Format("{0}.exe.log", processName);
            Environment.SetEnvironmentVariable("LOG_FILE_NAME", logFileName, EnvironmentVariableTarget.Process);

            log = log4net.LogManager.GetLogger("ZentevikControlDeviceFileAppender");
            log4net.Config.XmlConfigurator.Configure();
        }

        public static log4net.ILog Log
        {
            get
            {
                return log;
            }
        }
    }
}
