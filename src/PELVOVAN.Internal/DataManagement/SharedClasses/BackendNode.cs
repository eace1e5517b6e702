/*
 * Describes one backend machine as a row in PELVOVAN_Node. The row holds its hardware and OS
 * facts, heartbeat and modification times, assigned activities, and per-node counts of acoustic
 * adaptation, deferred recognition, reporting group adaptation and frontend remote connections.
 * The constructor sets defaults, and LoadMachineInfo fills the hardware columns and derives a
 * single OverallPerformance score. PrepareForInsert and Reset set both timestamps to the
 * installation date after the base class has run. Every value LoadMachineInfo writes is read from
 * the machine it runs on.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32;

using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {
    [Table(Name = "PELVOVAN_Node")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="This class is indirectly instantiated in a foreach loop when the result of a LINQ query for a table object is iterated.")]
    internal class BackendNode : InstalledObjectWithInt {
        private String _computerName;
        private String _operatingSystem;
        private Version _osVersion;
        private Int32 _cpuCoreCount;
        /// <summary>
        /// Filled by LoadMachineInfo as TotalPhysicalMemory shifted right by 10 bits, i.e. divided
        /// by 1024.
        /// </summary>
        private Int32 _physicalMemory;
        /// <summary>
        /// Integer score computed at the end of LoadMachineInfo, between 0 and 1,000,000 for
        /// non-negative inputs.
        /// </summary>
        private Int32 _overallPerformance;
        /// <summary>
        /// Free space on the local cache drive in MiB (bytes shifted right by 20).
        /// </summary>
        private Int32 _freeDiskSpace;
        private SecurityIdentifier _computerSid;
        private DateTime _lastHeartBeat;
        private BackendActivity _assignedActivities;
        private Int32 _acousticAdaptationInstances;
        private Int32 _deferredRecognitionInstances;
        private Int32 _rgAdaptationInstances;
        private Int32 _frontendRemoteConnections;
        private DateTime _lastModificationDate;

        /// <summary>
        /// LastModificationDate copies LastHeartBeat, so both start at the same UTC instant. The
        /// counts default to 1 per job kind and 50 frontend connections, and the node starts valid.
        /// </summary>
        internal BackendNode(BackendActivity assignedActivities = BackendActivity.None) {
            LastHeartBeat = DateTime.UtcNow;
            AssignedActivities = assignedActivities;
            LastModificationDate = LastHeartBeat;
            AcousticAdaptationInstances = 1;
            DeferredRecognitionInstances = 1;
            ReportingGroupAdaptationInstances = 1;
            FrontendRemoteConnections = 50;
            IsValid = true;
        }

        [Required]
        [Column(Name = "computerName")]
        [StringLength(256)]
        public String ComputerName {
            get { return _computerName; }
            set { _computerName = value; }
        }
        
        [Required]
        [Column(Name = "operatingSystem")]
        [StringLength(256)]
        public String OperatingSystem {
            get { return _operatingSystem; }
            set { _operatingSystem = value; }
        }

        [Required]
        [Column(Name = "operatingSystemVersion")]
        public Version OsVersion {
            get { return _osVersion; }
            set { _osVersion = value; }
        }
        
        [Required]
        [Column(Name = "cpuCoreCount")]
        public Int32 CpuCoreCount {
            get { return _cpuCoreCount; }
            set { _cpuCoreCount = value; }
        }
        
        [Required]
        [Column(Name = "physicalMemory")]
        public Int32 PhysicalMemory {
            get { return _physicalMemory; }
            set { _physicalMemory = value; }
        }

        [Required]
        [Column(Name = "overallPerformance")]
        public Int32 OverallPerformance {
            get { return _overallPerformance; }
            set { _overallPerformance = value; }
        }
        
        [Required]
        [Column(Name = "freeDiskSpace")]
        public Int32 FreeDiskSpace {
            get { return _freeDiskSpace; }
            set { _freeDiskSpace = value; }
        }

        [Required]
        [Column(Name = "securityIdentifier")]
        public SecurityIdentifier ComputerSid {
            get { return _computerSid; }
            set { _computerSid = value; }
        }
        
        [Required]
        [Column(Name="lastHeartbeat")]
        public DateTime LastHeartBeat
        {
            get { return _lastHeartBeat; }
            set { _lastHeartBeat = value; }
        }
        
        [Required]
        [Column(Name = "assignedActivities")]
        public BackendActivity AssignedActivities
        {
            get { return _assignedActivities; }
            set { _assignedActivities = value; }
        }

        [Required]
        [Column(Name = "acousticAdaptationInstances")]
        public Int32 AcousticAdaptationInstances {
            get { return _acousticAdaptationInstances; }
            set { _acousticAdaptationInstances = value; }
        }

        [Required]
        [Column(Name = "deferredRecognitionInstances")]
        public Int32 DeferredRecognitionInstances
        {
            get { return _deferredRecognitionInstances; }
            set { _deferredRecognitionInstances = value; }
        }
        
        [Required]
        [Column(Name = "rgAdaptationInstances")]
        public Int32 ReportingGroupAdaptationInstances
        {
            get { return _rgAdaptationInstances; }
            set { _rgAdaptationInstances = value; }
        }
        
        [Required]
        [Column(Name = "frontendRemoteConnections")]
        public Int32 FrontendRemoteConnections
        {
            get { return _frontendRemoteConnections; }
            set { _frontendRemoteConnections = value; }
        }

        [Required]
        [Column(Name = "lastModificationDate")]
        public DateTime LastModificationDate {
            get { return _lastModificationDate; }
            set { _lastModificationDate = value; }
        }

        /// <summary>
        /// One-line diagnostic dump of identity, validity, heartbeat, activities, per-kind counts
        /// and modification date; the hardware columns are left out.
        /// </summary>
        public String ToStringDetailed() {
            String result = String.Format("Id = {0}; Valid = {1}; ComputerName = {2}; LastHeartBeat = {3}; AssignedActivities = {4}; AcousticAdaptationInstances = {5}; DeferredRecognitionInstances = {6}; ReportingGroupAdaptations = {7}; FrontendRemoteConnections = {8}; LastModificationDate = {9};", 
                Id, Valid, ComputerName, LastHeartBeat, AssignedActivities, AcousticAdaptationInstances, DeferredRecognitionInstances,ReportingGroupAdaptationInstances, FrontendRemoteConnections, LastModificationDate);           
            return result;
        }

        public void LoadMachineInfo() {
            ComputerName = System.Environment.MachineName;
            ComputerSid = SidHelper.MachineSid;
            OperatingSystem = String.Format("{0} {1} ({2})", SystemInformation.Instance.OSCaption, SystemInformation.Instance.OSArchitecture, Environment.OSVersion.VersionString);
            OsVersion = Environment.OSVersion.Version;
            CpuCoreCount = Environment.ProcessorCount;
            PhysicalMemory = (Int32) (SystemInformation.Instance.TotalPhysicalMemory >> 10);

            // Only the registry block below is guarded; a failure opening this drive or reading
            // its free space propagates out of LoadMachineInfo.
            DriveInfo drive = new DriveInfo(CommonConfiguration.LocalCachePath);
            FreeDiskSpace = (Int32) (drive.AvailableFreeSpace >> 20);

            // Stays 0 when the CentralProcessor key is missing. Otherwise it becomes the average
            // of each processor subkey's ~MHz value, and it is forced to 500 if anything in the
            // registry block throws.
            Single avgCpuFreq = 0;

            try {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)) {
                    using (RegistryKey cpuKey = localKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor")) {
                        if (cpuKey != null) {
                            String[] subKeyNames = RegistryHelper.GetSubKeyNames(cpuKey);
                            
                            // A subkey that cannot be opened is logged but still counted in the
                            // divisor below, so three subkeys reading 3000 plus one failure
                            // average to 9000 / 4 = 2250.
                            foreach (String subKeyName in subKeyNames) {
                                using (RegistryKey numberSubKey = cpuKey.OpenSubKey(subKeyName)) {
                                    if (numberSubKey == null) {
                                        PELVOVANContainer.CurrentLog.Error(String.Format("Unable to open sub key '{0}\\{1}'", cpuKey.ToString(), subKeyName));
                                    } else {
                                        // A missing ~MHz value reads as 0; a value that is not an
                                        // Int32 throws InvalidCastException, which the outer catch
                                        // turns into the 500 fallback.
                                        Int32 subKeyCpuFreq = (Int32)numberSubKey.GetValue("~MHz", 0);
                                        avgCpuFreq += subKeyCpuFreq;
                                    }
                                }
                            }
                            
                            avgCpuFreq = avgCpuFreq / subKeyNames.Length;
                        }
                        else
                        {
                            // Unable to determine CPU speed...
                            PELVOVANContainer.CurrentLog.Error("Unable to determine local system CPU speed");
                        }
                    }
                }
            }
            catch {
                avgCpuFreq = 500f;
            }

            // Want memory values to be normalized between 0 and 1
            Single memComponent = Math.Min(1f, (Single) PhysicalMemory / 16384f);
            // Each factor is clamped to at most 1: memory against 16384, cores against 32, clock
            // against 5000 MHz and free disk against 32768 MiB.
            Single cpuCoresComponent = Math.Min(1f, (Single) CpuCoreCount / 32f);
            Single cpuFreqComponent = Math.Min(1f, avgCpuFreq / 5000f);
            Single diskComponent = Math.Min(1f, (Single) FreeDiskSpace / 32768f);
            // The performance will also decrease as the utilized resources decrease
            Single cpuAndDisk = (memComponent * 0.4f) + (cpuCoresComponent * 0.3f) + (diskComponent * 0.2f) + (cpuFreqComponent * 0.1f);
            // The weakest of the four factors is added to the 0.4/0.3/0.2/0.1 weighted sum above,
            // whose weights total 1. The sum can therefore reach 2, and one weak resource lowers
            // the score through both terms.
            Single memAndDisk = Math.Min(Math.Min(cpuCoresComponent, cpuFreqComponent), Math.Min(memComponent, diskComponent));
            // Example: 8192 memory, 8 cores, 3000 MHz and 16384 MiB free give factors 0.5, 0.25,
            // 0.6 and 0.5. The weighted sum is 0.2 + 0.075 + 0.1 + 0.06 = 0.435 and the minimum is
            // 0.25, so the score is about 0.685 × 500000 ≈ 342500 before truncation to Int32.
            OverallPerformance = (Int32)((cpuAndDisk + memAndDisk) * 500000f);
        }

        internal override void PrepareForInsert() {
            base.PrepareForInsert();

            // Runs after the base preparation, so both timestamps take the InstallationDate value
            // the base left, replacing the constructor's UtcNow.
            LastHeartBeat = LastModificationDate = InstallationDate;
        }

        internal override void Reset() {
            base.Reset();

            // Same timestamp rule as PrepareForInsert, applied after the base reset.
            LastHeartBeat = LastModificationDate = InstallationDate;
        } 

    }
}
