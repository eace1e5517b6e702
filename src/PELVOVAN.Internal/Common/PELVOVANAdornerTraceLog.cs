/*
 * Closes the base log, then also closes any rolling file appender named
 * PELVOVANAdornerTraceAppender in the logger's repository.
 */
using PELVOVAN.Internal.Core;
using log4net;
using log4net.Appender;
using log4net.Core;

namespace PELVOVAN.Internal.Common
{
    class PELVOVANAdornerTraceLog : PELVOVANLog
    {
        public PELVOVANAdornerTraceLog(ILogger logger) : base(logger)
        {
        }

        public override void Close()
        {
            base.Close();
            // Scans all appenders in the whole repository; only a rolling file appender with that
            // exact name is closed, and other appenders stay open.
            foreach (IAppender action in this.Logger.Repository.GetAppenders())
            {
                if (action is RollingFileAppender file)
                {
                    if (file.Name == @"PELVOVANAdornerTraceAppender")
                    {
                        file.Close();
                    }
                }
            }
        }
    }
}
