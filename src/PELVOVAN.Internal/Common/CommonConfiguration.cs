using System;
using System.IO;
using System.Reflection;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The folders, files and names PELVOVAN works with, derived from the local file repository
    /// and the common settings.
    /// </summary>
    internal static class CommonConfiguration
    {
        /// <summary>
        /// The local cache: the local file repository.
        /// </summary>
        public static string LocalCachePath => ConfigFramework.LocalFileRepository;

        /// <summary>
        /// The folder of the active session files.
        /// </summary>
        public static string ActiveSessionPath => Path.Combine(LocalCachePath, "ActiveSessions");

        /// <summary>
        /// The folder of the files cached from the data site.
        /// </summary>
        public static string LocalFileCachePath => Path.Combine(LocalCachePath, "FileCache");

        /// <summary>
        /// The folder of temporary files.
        /// </summary>
        public static string TempPath => Path.Combine(LocalCachePath, "Temp");

        /// <summary>
        /// The Speex ACM driver, installed beside the PELVOVAN assemblies.
        /// </summary>
        public static string SpeexAcmDriverPath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "speexw.acm");

        /// <summary>
        /// The SysInternals handle.exe (empty when not configured).
        /// </summary>
        public static string SysInternalsHandleExePath => Configuration.Common.SysInternalsHandleExePath;

        /// <summary>
        /// The name of the mutex guarding the writing of phone segments.
        /// </summary>
        public static string PhoneSegmentWriteMutexName => "PELVOVANPhoneSegmentWrite";

        /// <summary>
        /// The kernel object path of the global mutexes.
        /// </summary>
        public static string MutexSecurityIdentifier => @"\BaseNamedObjects\Global";

        /// <summary>
        /// The file that records objects whose constructor failed.
        /// </summary>
        public static string ConstructorThrowFuseFileName => "PELVOVANConstructorFailed.log";

        /// <summary>
        /// The file that records objects found not disposed.
        /// </summary>
        public static string ObjectNotDisposedFinalizerFuseFileName => "PELVOVANObjectNotDisposed.log";
    }
}
