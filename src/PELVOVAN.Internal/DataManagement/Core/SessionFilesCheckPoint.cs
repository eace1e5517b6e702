using System;
using System.IO;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Diagnostics of the session data files: which files of a session folder are there when a
    /// file of it cannot be used.
    /// </summary>
    internal static class SessionFilesCheckPoint
    {
        /// <param name="sessionPath">The session folder, or part of its path.</param>
        /// <param name="exception">The failure that led here, or null.</param>
        /// <param name="asWarning">True logs as a warning, false as debug.</param>
        public static void DumpActiveSessionDataUsages(string sessionPath, Exception exception, bool asWarning)
        {
            string localPath = (sessionPath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            string[] files = Directory.Exists(localPath) ? Directory.GetFiles(localPath, "*", SearchOption.AllDirectories) : new string[0];
            string message = string.Format("Session files of {0}: {1}", sessionPath, files.Length == 0 ? "none" : string.Join(", ", files));
            if (asWarning)
            {
                PELVOVANContainer.CurrentLog.Warn(message, exception);
            }
            else
            {
                PELVOVANContainer.CurrentLog.Debug(message, exception);
            }
        }
    }
}
