using System;
using System.Collections.Generic;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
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

        internal int AcousticProfileVersion => AcousticProfile == null ? 0 : AcousticProfile.Version;

        internal long AcousticProfileMaterialUsedForAdaptationSeconds => AcousticProfile == null ? 0 : AcousticProfile.MaterialUsedForAdaptationSeconds;

        internal string ReportingGroupName => ReportingGroup?.Name;

        internal string ReportingGroupId => ReportingGroup?.Id.ToString();

        /// <summary>
        /// All files of the configuration by key, the package files included.
        /// </summary>
        internal Dictionary<string, SapiFile> InstallerDictionary => _installerDictionary;

        /// <summary>
        /// All files of the configuration.
        /// </summary>
        internal ICollection<SapiFile> Files => _installerDictionary.Values;

        /// <summary>
        /// The registry keys the speech engine environment of this configuration owns; torn down with
        /// its session (none are written here: the engine side lies in the speech engine wrapper).
        /// </summary>
        internal List<string> RegistryKeys { get; } = new List<string>();

        /// <summary>
        /// The id of the speech engine profile of this environment.
        /// </summary>
        internal string ProfileId => EnvironmentGuid.ToString("B");

        /// <summary>
        /// The id of the speech engine this environment runs on: the one of its language.
        /// </summary>
        internal string EngineId => Language.ToString();

        /// <summary>
        /// Builds the session space of the environment: every file that is not used from the common
        /// copy is copied from the datasite into the session folder, from the file itself or, while
        /// that does not exist yet, from the file it is created from. A reused environment keeps the
        /// files it already holds unless the engine is reset.
        /// </summary>
        /// <exception cref="PELVOVANInternalErrorException">A file that is not optional is missing in the datasite.</exception>
        internal void BuildSapiEnvironment(bool isReusedEnvironment, bool resetEngine, string activity)
        {
            PELVOVANContainer.CurrentLog.Info(activity);
            Directory.CreateDirectory(Utilities.GetSessionFolder(this));
            foreach (SapiFile file in Files)
            {
                if (file.UseCommon)
                {
                    continue;
                }
                string target = file.GetSessionSpacePath(true);
                if (isReusedEnvironment && !resetEngine && File.Exists(target))
                {
                    continue;
                }
                SapiFile source = file;
                if (file.DatabasePath == null || !DataSite.FileExists(file.DatabasePath))
                {
                    source = GetSourceFile(file);
                    if (source == null || source.DatabasePath == null || !DataSite.FileExists(source.DatabasePath))
                    {
                        if (file.IsOptional)
                        {
                            continue;
                        }
                        throw new PELVOVANInternalErrorException(string.Format("The file {0} of the speech engine environment {1} is missing in the datasite.", file, EnvironmentGuid), null, true);
                    }
                }
                File.WriteAllBytes(target, DataSite.PullFile(source.DatabasePath));
            }
        }

        /// <summary>
        /// Stores the session files with the given flag (those not used from the common copy) into
        /// the datasite, each with its description; the update action runs in the same transaction
        /// once the files are in place.
        /// </summary>
        internal void StoreSessionFiles(FilePropertyFlags flags, Func<SapiFile, string> description, Func<object> updateCompleteAction, bool strict)
        {
            var fileSet = new FileSet(string.Format("Store session files {0} of {1}", flags, EnvironmentGuid));
            foreach (SapiFile file in Files)
            {
                if (!file.HasFlag(flags) || file.UseCommon || file.DatabasePath == null)
                {
                    continue;
                }
                string path = file.GetCurrentPath(strict);
                if (!File.Exists(path))
                {
                    if (file.IsOptional)
                    {
                        continue;
                    }
                    throw new PELVOVANInternalErrorException(string.Format("The session file {0} does not exist.", path), null, strict);
                }
                fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo
                {
                    SourceFileSystemPath = path,
                    DestinationServerPath = file.DatabasePath,
                    FileDescription = description(file)
                });
            }
            fileSet.Action = () =>
            {
                updateCompleteAction?.Invoke();
                return true;
            };
            DataSite.PushFileSet(ref fileSet, true);
        }

        /// <summary>
        /// Brings the files of the environment back to the session (ASD) folder. The engine works in
        /// the session folder itself, so this only checks that the engine has released them: true
        /// when none is held.
        /// </summary>
        internal bool MoveSapiEnvironmentFilesToAsdFolder(bool strict)
        {
            var paths = new List<string>();
            foreach (SapiFile file in Files)
            {
                if (!file.UseCommon)
                {
                    paths.Add(file.GetCurrentPath(strict));
                }
            }
            return FileSystemHelper.CheckIfReleased(paths);
        }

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

            using (var tempFile = new TemporaryFile("SapiConfiguration", KnownTemporaryDirectories.Misc.ToString()))
            {
                File.WriteAllBytes(tempFile.FullName, content);
                var ini = new IniFile(tempFile.FullName, false);
                foreach (string key in ini.GetSectionNames())
                {
                    var file = new SapiFile(
                        key,
                        ini.GetString(key, "Path", key),
                        ini.Get(key, "Flags", FilePropertyFlags.None),
                        ini.GetString(key, "CopyOf", null),
                        ini.GetBoolean(key, "Optional", false),
                        ini.GetBoolean(key, "UseCommon", false));
                    file.Configuration = this;
                    file.DatabasePath = GetDatabasePath(file);
                    _installerDictionary[key] = file;
                }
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

        /// <summary>
        /// The configuration the file belongs to.
        /// </summary>
        internal SapiConfiguration Configuration { get; set; }

        /// <summary>
        /// Where the engine uses the file: the common copy in the datasite for files that use it
        /// (strict is handed to the datasite lookup), else the file in the session space.
        /// </summary>
        internal string GetCurrentPath(bool strict)
        {
            return UseCommon ? Configuration.DataSite.GetFileSystemPath(DatabasePath, strict) : GetSessionSpacePath(false);
        }

        /// <summary>
        /// The path of the file in the session folder of its environment; the folders on the way are
        /// created on request.
        /// </summary>
        internal string GetSessionSpacePath(bool createFolder)
        {
            string path = System.IO.Path.Combine(Utilities.GetSessionFolder(Configuration), Path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            if (createFolder)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            }
            return path;
        }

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
