using System;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Tells the kind of remote session from the session name Windows gives (RDP-… for a terminal
    /// services session, ICA-… for Citrix).
    /// </summary>
    internal static class RemoteSessionChecker
    {
        public static RemoteSessionType GetRemoteSession()
        {
            string sessionName = Environment.GetEnvironmentVariable("SESSIONNAME") ?? string.Empty;
            if (sessionName.StartsWith("ICA", StringComparison.OrdinalIgnoreCase))
            {
                return RemoteSessionType.Citrix;
            }

            if (sessionName.StartsWith("RDP", StringComparison.OrdinalIgnoreCase))
            {
                return RemoteSessionType.WTS;
            }

            return RemoteSessionType.None;
        }
    }
}
