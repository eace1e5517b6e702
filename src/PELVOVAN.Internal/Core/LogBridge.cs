using System;
using PELVOVAN.Common;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Hands the process log to the parts that log through PELVOVAN.Common.IPelvovanLog: the
    /// speech engine (SapiWrapperClr), its phonetic lexicons and the audio device layer (MmWrapper).
    /// GetInstance gives the one bridge of the process, over PELVOVANContainer.CurrentLog.
    /// </summary>
    internal class LogBridge : IPelvovanLog
    {
        private static readonly object InstanceLock = new object();
        private static LogBridge instance;
        private readonly PELVOVANLog log;

        public LogBridge(PELVOVANLog log)
        {
            this.log = log;
        }

        public static LogBridge GetInstance()
        {
            lock (InstanceLock)
            {
                if (instance == null)
                {
                    instance = new LogBridge(PELVOVANContainer.CurrentLog);
                }

                return instance;
            }
        }

        public bool LogDetailsEnabledForArea(string areaName)
        {
            return this.log.LogDetailsEnabledForArea(areaName);
        }

        public void Details(string areaName, object message)
        {
            this.log.Details(areaName, message);
        }

        public void Error(object error)
        {
            this.log.Error(error);
        }

        public void Error(object error, Exception ex)
        {
            this.log.Error(error, ex);
        }

        public void Debug(object message)
        {
            this.log.Debug(message);
        }

        public void Fatal(object error)
        {
            this.log.Fatal(error);
        }

        public void Warn(object warning)
        {
            this.log.Warn(warning);
        }

        public void Info(object info)
        {
            this.log.Info(info);
        }
    }
}
