using System;
using System.Linq;
using System.Management;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Facts about the operating system, read once from WMI (Win32_OperatingSystem and
    /// Win32_ComputerSystem). Where WMI cannot be read (Mono on Linux) the values come from
    /// <see cref="Environment"/>.
    /// </summary>
    internal sealed class SystemInformation
    {
        private static readonly Lazy<SystemInformation> instance = new Lazy<SystemInformation>(() => new SystemInformation());

        private SystemInformation()
        {
            OSCaption = Environment.OSVersion.VersionString;
            OSArchitecture = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption, OSArchitecture, ProductType FROM Win32_OperatingSystem"))
                {
                    var os = searcher.Get().Cast<ManagementObject>().FirstOrDefault();
                    if (os != null)
                    {
                        OSCaption = Convert.ToString(os["Caption"]);
                        OSArchitecture = Convert.ToString(os["OSArchitecture"]);
                        // ProductType 1 is a workstation, 2 a domain controller, 3 a server.
                        IsServerOS = Convert.ToUInt32(os["ProductType"]) != 1;
                    }
                }

                using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                {
                    var cs = searcher.Get().Cast<ManagementObject>().FirstOrDefault();
                    if (cs != null)
                    {
                        TotalPhysicalMemory = Convert.ToUInt64(cs["TotalPhysicalMemory"]);
                    }
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Debug("WMI system information not available: " + ex.Message);
            }
        }

        public static SystemInformation Instance => instance.Value;

        public string OSCaption { get; }

        public string OSArchitecture { get; }

        public bool IsServerOS { get; }

        /// <summary>
        /// The physical memory in bytes (0 when unknown).
        /// </summary>
        public ulong TotalPhysicalMemory { get; }
    }
}
