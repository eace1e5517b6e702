using System;
using System.Collections.Generic;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Names of the speech engine files that a speech recognition package brings along.
    /// </summary>
    internal static class Sapi
    {
        /// <summary>
        /// The speech engine configuration file of a package: in the package folder on install,
        /// and stored per language in the datasite (see SapiConfiguration.GetConfigurationFileName).
        /// </summary>
        internal const string SapiConfigurationFileName = "SapiConfiguration.ini";
    }

    /// <summary>
    /// The files of one speech engine environment (user, reporting group, acoustic profile),
    /// read from the speech engine configuration file of its language.
    /// </summary>
    /// <remarks>
    /// The configuration file is an ini-file with one section per file; the section name is the
    /// file key. Keys: Path (file name), Flags (FilePropertyFlags names), CopyOf (key of the
    /// package file this file is created from), Optional, UseCommon.
    /// </remarks>
    internal sealed class SapiConfiguration
    {
        private readonly Dictionary<string, SapiFile> _installerDictionary = new Dictionary<string, SapiFile>(StringComparer.OrdinalIgnoreCase);

        internal SapiConfiguration(PELVOVANDataSite dataSite, Guid environmentGuid, Tuple<User, ReportingGroup, AcousticProfile> resources,
            InputDeviceCalibrationData calibration, SpeechEngineUsage usage, Package package = null)
        {
            DataSite = dataSite;
            EnvironmentGuid = environmentGuid;
            User = resources.Item1;
            ReportingGroup = resources.Item2;
            AcousticProfile = resources.Item3;
            Calibration = calibration;
            Usage = usage;
            Package = package;

            // The language comes from the most specific resource given.
            if (AcousticProfile != null)
            {
                Language = AcousticProfile.Language;
                Device = AcousticProfile.DeviceType;
            }
            else if (ReportingGroup != null)
            {
                Language = ReportingGroup.Language;
            }
            else if (package is SpeechRecognitionPackage srPackage)
            {
                Language = srPackage.Language;
            }
            else if (package is TopicPackage topicPackage)
            {
                Language = topicPackage.Language;
            }

            ReadConfigurationFile();
        }

        internal PELVOVANDataSite DataSite { get; }

        internal Guid EnvironmentGuid { get; }

        internal User User { get; }

        internal ReportingGroup ReportingGroup { get; }

        internal AcousticProfile AcousticProfile { get; }

        internal InputDeviceCalibrationData Calibration { get; }

        internal SpeechEngineUsage Usage { get; }

        internal Package Package { get; }

        internal SRLanguage Language { get; }

        internal InputDeviceType Device { get; }

        internal string ReportingGroupName => ReportingGroup?.Name;

        internal string ReportingGroupId => ReportingGroup?.Id.ToString();

        /// <summary>
        /// All files of the configuration by key, the package files included.
        /// </summary>
        internal Dictionary<string, SapiFile> InstallerDictionary => _installerDictionary;

        /// <summary>
        /// The datasite path of the speech engine configuration file of a language.
        /// </summary>
        internal static string GetConfigurationFileName(SRLanguage language)
        {
            return string.Join("\\", "SRPackages", language.ToString(), Sapi.SapiConfigurationFileName);
        }

        /// <summary>
        /// The file the given one is created from, or null if it is no copy or its source is not part of this configuration.
        /// </summary>
        internal SapiFile GetSourceFile(SapiFile file)
        {
            SapiFile source;
            if (string.IsNullOrEmpty(file.CopyOf) || !_installerDictionary.TryGetValue(file.CopyOf, out source))
            {
                return null;
            }
            return source;
        }

        private void ReadConfigurationFile()
        {
            string configurationFileName = GetConfigurationFileName(Language);
            byte[] content = DataSite.PullFile(configurationFileName);
            if (content == null)
            {
                throw new FileNotFoundException("The speech engine configuration file was not found in the datasite.", configurationFileName);
            }

            string tempFileName = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempFileName, content);
                var ini = new IniFile(tempFileName, false);
                foreach (string key in ini.GetSectionNames())
                {
                    var file = new SapiFile(
                        key,
                        ini.GetString(key, "Path", key),
                        ini.Get(key, "Flags", FilePropertyFlags.None),
                        ini.GetString(key, "CopyOf", null),
                        ini.GetBoolean(key, "Optional", false),
                        ini.GetBoolean(key, "UseCommon", false));
                    file.DatabasePath = GetDatabasePath(file);
                    _installerDictionary[key] = file;
                }
            }
            finally
            {
                File.Delete(tempFileName);
            }

            foreach (SapiFile file in _installerDictionary.Values)
            {
                file.IsInstallable = file.DatabasePath != null && GetSourceFile(file) != null;
            }
        }

        /// <summary>
        /// Where the file of this configuration lies in the datasite; null when the resource its
        /// scope needs (user, profile, reporting group, package) is not given.
        /// </summary>
        private string GetDatabasePath(SapiFile file)
        {
            if (file.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile))
            {
                return User == null || AcousticProfile == null ? null : string.Join("\\", "Users", User.Id.ToString(), Language.ToString(), Device.ToString(), file.Path);
            }
            if (file.HasFlag(FilePropertyFlags.PelvovanUserFile))
            {
                return User == null ? null : string.Join("\\", "Users", User.Id.ToString(), file.Path);
            }
            if (file.HasFlag(FilePropertyFlags.PelvovanReportingGroupFile))
            {
                return ReportingGroup == null ? null : string.Join("\\", "ReportingGroups", ReportingGroup.Id.ToString(), file.Path);
            }
            if (file.HasFlag(FilePropertyFlags.PelvovanTopicFile))
            {
                Guid topicId = ReportingGroup != null ? ReportingGroup.TopicPackageId : (Package as TopicPackage)?.ProductId ?? Guid.Empty;
                return topicId == Guid.Empty ? null : string.Join("\\", "Topics", topicId.ToString(), file.Path);
            }
            return string.Join("\\", "SRPackages", Language.ToString(), file.Path);
        }
    }

    /// <summary>
    /// One file of a speech engine configuration.
    /// </summary>
    internal sealed class SapiFile
    {
        internal SapiFile(string key, string path, FilePropertyFlags flags, string copyOf, bool isOptional, bool useCommon)
        {
            Key = key;
            Path = path;
            Flags = flags;
            CopyOf = copyOf;
            IsOptional = isOptional;
            UseCommon = useCommon;
        }

        internal string Key { get; }

        /// <summary>
        /// The file name, relative to the folder of its scope.
        /// </summary>
        internal string Path { get; }

        internal FilePropertyFlags Flags { get; }

        /// <summary>
        /// Key of the file this one is created from, or null.
        /// </summary>
        internal string CopyOf { get; }

        internal bool IsOptional { get; }

        internal bool UseCommon { get; }

        /// <summary>
        /// The path of the file in the datasite.
        /// </summary>
        internal string DatabasePath { get; set; }

        /// <summary>
        /// True if the file can be created from its source file of the same configuration.
        /// </summary>
        internal bool IsInstallable { get; set; }

        internal bool HasFlag(FilePropertyFlags flag)
        {
            return (Flags & flag) == flag;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Key, DatabasePath);
        }
    }
}
