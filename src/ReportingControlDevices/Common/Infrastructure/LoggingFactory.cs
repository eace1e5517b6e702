/*
 * Creates one shared CommonLogging instance for the process, writing to a new file in the temp
 * folder. GetLogger uses double-checked locking, so only the first call builds a file name, and
 * the id it passes is used only for that name. Every later call returns the same instance and
 * ignores its id.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Common.Infrastructure
{
    public static class LoggingFactory {
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// volatile makes sure the unlocked null check in GetLogger sees a fully constructed
        /// instance that another thread published.
        /// </summary>
        private static volatile CommonLogging _commonLogging = null;

        public static CommonLogging GetLogger(Guid id) {            
            if (_commonLogging == null) {
                lock (_instanceLock) {
                    // The second check inside the lock stops two threads that both saw null from
                    // each creating a logger and opening a file.
                    if (_commonLogging == null) {
                        _commonLogging = new CommonLogging(GetLogFileName(id));
                    }
                }
            }

            return _commonLogging;
        }
        
        private static string GetLogFileName(Guid id) {            
            DateTime dtNow = DateTime.UtcNow;            
            // The ".exe." suffix is added to the bare process name, so a process named App gives
            // "App.exe.".
            string appName = Process.GetCurrentProcess().ProcessName + ".exe.";
            // The name has the form "App.exe._yyyyMMdd.HHmmssfff_{guid}.log", using UTC time with
            // milliseconds.
            string fileName = 
            Path.Combine(Path.GetTempPath(), 
                                       appName + "_" + 
                                       dtNow.Year + dtNow.Month.ToString("D2") + dtNow.Day.ToString("D2") + "." +
                                       dtNow.Hour.ToString("D2") + dtNow.Minute.ToString("D2") + dtNow.Second.ToString("D2") + dtNow.Millisecond.ToString("D3") +
                                       "_{" + id.ToString() + "}.log");
            // On a name collision, a fresh GUID is drawn and the shorter form
            // "App.exe.{guid}.log", which has no timestamp, is tried until no file by that name
            // exists.
            while (File.Exists(fileName)) {
                id = Guid.NewGuid();
                fileName = 
                Path.Combine(Path.GetTempPath(), 
                                           appName + "{" + id.ToString() + "}.log");
            }

            return fileName;
        }                
    }
}
