/*
 * Writes each log line to a file through a TextWriterTraceListener and also passes it to a log4net
 * logger. The constructor that takes a file name opens the file and adds the listener to the
 * process-wide Trace listeners. The parameterless constructor attaches the listener to a private
 * TraceSource instead. WriteLine stamps the line and writes it under a lock on the listener.
 * Dispose flushes and releases the listener, and also the file stream when one was opened.
 * LoggingFactory creates its shared instance with the file-name constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Common.Infrastructure {

    public class CommonLogging : ICommonLog, IDisposable {

        // The device log of the demo's log4net configuration (see its Logger), which also gets
        // every line.
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("ZentevikControlDeviceFileAppender");

		/// <summary>
		/// WriteLine writes straight to this listener, whichever constructor created it, and it is
		/// also the lock object that serializes those writes.
		/// </summary>
		private TextWriterTraceListener logFileTextListener;
        private TraceSource logTraceSource;
		/// <summary>
		/// Only the file-name constructor sets this, so it stays null for the parameterless
		/// constructor, and Dispose checks for that before releasing it.
		/// </summary>
		private FileStream logFileStream;
		
        
        public CommonLogging() {
            // The TraceSource is given an Information-level switch, and its default listeners are
            // removed so the text listener below is its only output.
            this.logTraceSource = new TraceSource("Public");
            this.logTraceSource.Switch = new SourceSwitch("IPublic");
            this.logTraceSource.Switch.Level = SourceLevels.Information;
            this.logTraceSource.Listeners.Clear();

            this.logFileTextListener = new TextWriterTraceListener();
            this.logTraceSource.Listeners.Add(this.logFileTextListener);
            // Trace.AutoFlush is a process-wide setting, so this also affects every other Trace
            // listener in the process.
            Trace.AutoFlush = true;
        }

        public CommonLogging(string fileName) {
            // FileShare.Read lets other processes read the file while this instance holds it open
            // for writing.
            this.logFileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
			this.logFileTextListener = new TextWriterTraceListener(this.logFileStream);
			Trace.AutoFlush = true;
			// Because the listener is added to the global Trace.Listeners, any Trace.Write call
			// elsewhere in the process also lands in this file.
			Trace.Listeners.Add(this.logFileTextListener);            
        }		

        public void WriteLine(string logLine) {
            // The result looks like "yyyy-MM-dd HH:mm:ss,fff [managed thread id] Information -
            // text", with the time in UTC.
            String message = string.Format("{0} [{1}] {2} - {3}",
                                             DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss,fff"),
                                             Thread.CurrentThread.ManagedThreadId,
                                             TraceEventType.Information,
                                             logLine);

			// The lock keeps lines from different threads from interleaving, and the flush inside
			// it puts each line in the file before the lock is released.
			lock (this.logFileTextListener) {
				this.logFileTextListener.WriteLine(message);
				this.logFileTextListener.Flush();
			}
			// log4net receives only the raw text, without the timestamp and thread prefix added
			// above.
			log.Info(logLine);
			
        }
		

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            // The listener is flushed and closed before the stream is disposed, so buffered text
            // reaches the file first.
            this.logFileTextListener.Flush();
            this.logFileTextListener.Close();            
			
			this.logFileTextListener.Dispose();			
			if (this.logFileStream != null) {
				this.logFileStream.Dispose();
			}
        }
    }
}
