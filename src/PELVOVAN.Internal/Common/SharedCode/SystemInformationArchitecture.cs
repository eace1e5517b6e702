using System;
using System.Diagnostics;
using System.IO;

namespace PELVOVAN.Internal.Common.SharedCode
{
    /// <summary>
    /// The Windows version as kernel32.dll gives it (its file version; the version the process
    /// reports may be a compatibility version).
    /// </summary>
    internal static class SystemInformationArchitecture
    {
        /// <summary>
        /// The major file version of kernel32.dll; 0 when there is no kernel32.dll.
        /// </summary>
        public static int GetMajorVersionFromKernel32()
        {
            string kernel32 = Path.Combine(Environment.SystemDirectory, "kernel32.dll");
            return File.Exists(kernel32) ? FileVersionInfo.GetVersionInfo(kernel32).FileMajorPart : 0;
        }
    }
}
