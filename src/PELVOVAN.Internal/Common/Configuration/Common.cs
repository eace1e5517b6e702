using System;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Settings shared by all parts.
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// Initializes static members of the <see cref="Common"/> class.
        /// </summary>
        static Common()
        {
            throwExceptionForNonDisposedResources = ConfigFramework.GetBool(new Guid("5b0f4c1e-6a3d-4f57-9c3e-2d8a41b7e901"));
            sysInternalsHandleExePath = ConfigFramework.GetString(new Guid("7d2e9a40-13c6-4b8e-a5f1-9e6c0b3d2f74"));
        }

        /// <summary>
        /// The separator of the parts of a kernel object path (\BaseNamedObjects\Global).
        /// </summary>
        public static string PathSeparator
        {
            get { return @"\"; }
        }

        /// <summary>
        /// Gets a value indicating whether an object found not disposed raises an exception (besides
        /// being logged).
        /// </summary>
        [PelvovanSetting(
            "5b0f4c1e-6a3d-4f57-9c3e-2d8a41b7e901",
            Key = "ThrowExceptionForNonDisposedResources",
            Section = "PELVOVAN.Common",
            DefaultValue = "False",
            Description = "If ThrowExceptionForNonDisposedResources=true: an object found not disposed raises an exception; if false (default): it is only logged.")]
        public static bool ThrowExceptionForNonDisposedResources
        {
            get { return throwExceptionForNonDisposedResources; }
        }

        /// <summary>
        /// Gets the path of the SysInternals handle.exe used to log which processes hold a file.
        /// </summary>
        [PelvovanSetting(
            "7d2e9a40-13c6-4b8e-a5f1-9e6c0b3d2f74",
            Key = "SysInternalsHandleExePath",
            Section = "PELVOVAN.Common",
            DefaultValue = "",
            Description = "Path of the SysInternals handle.exe used to log which processes hold a locked file. Empty (default): not used.")]
        public static string SysInternalsHandleExePath
        {
            get { return sysInternalsHandleExePath; }
        }

        private static bool throwExceptionForNonDisposedResources;

        private static string sysInternalsHandleExePath;
    }
}
