/*
 * Logging contract with Error, Debug, Fatal, Warn and Info levels plus detail logging by area.
 * Details and LogDetailsEnabledForArea both take an area name, such as the string constants kept
 * in LogAreaNames.
 */
using System;

namespace PELVOVAN.Common
{
    public interface IPelvovanLog
    {
        bool LogDetailsEnabledForArea(string areaName);

        void Error(object error);

        void Error(object error, Exception ex);

        void Debug(object message);

        void Fatal(object error);

        void Warn(object warning);

        void Info(object info);

        void Details(string areaName, object message);
    }

    public static class LogAreaNames
    {
        public const string LogDetailsAreaNameSAPIActivity = "SAPIActivity";
        public const string LogDetailsRcgAlternatives = "RcgAlternatives";
    }
}
