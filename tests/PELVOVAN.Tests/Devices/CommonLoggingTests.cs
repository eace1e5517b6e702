using System.Diagnostics;
using System.IO;
using Common.Infrastructure;
using log4net.Appender;
using Xunit;

namespace PELVOVAN.Tests.Devices
{
    // The device log: each line goes to the log file, in its timestamped form, and to log4net.
    public class CommonLoggingTests
    {
        [Fact]
        public void ALineReachesTheFileAndLog4net()
        {
            var logger = (log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetLogger("ZentevikControlDeviceFileAppender").Logger;
            var memory = new MemoryAppender();
            logger.AddAppender(memory);
            logger.Level = log4net.Core.Level.All;
            bool configured = logger.Hierarchy.Configured;
            logger.Hierarchy.Configured = true;
            string file = Path.GetTempFileName();
            var logging = new CommonLogging(file);
            try
            {
                logging.WriteLine("Event raised by SpeechMike device; [args=RecordButton]");
            }
            finally
            {
                logger.RemoveAppender(memory);
                logger.Hierarchy.Configured = configured;
                Trace.Listeners.RemoveAt(Trace.Listeners.Count - 1);
                logging.Dispose();
            }

            string line = File.ReadAllText(file);
            File.Delete(file);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{3} \[\d+\] Information - Event raised by SpeechMike device; \[args=RecordButton\]", line);
            Assert.Equal("Event raised by SpeechMike device; [args=RecordButton]", memory.GetEvents()[0].RenderedMessage);
        }
    }
}
