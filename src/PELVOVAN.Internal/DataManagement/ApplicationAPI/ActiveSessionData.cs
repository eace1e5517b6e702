/*
 * Holds the state of one active speech session, built either from a live SapiConfiguration, with
 * one EnvironmentFileInfo per profile file, or by reading an ActiveSessionData.cfg XML file back
 * from that session's folder under the active session path. SaveInfo writes the state back out as
 * an XmlEnvironmentConfig. Touch, Release and UpdateAcousticAdaptedMaterial change a few fields
 * and then save; the last two do it while holding a named CustomMutex keyed by the session Id. The
 * static GetActiveSessions overloads scan every session folder, load each file under a per-session
 * mutex and filter the results. Release calls TearDown for non-reusable profile types, which
 * removes the session's registry subkeys, the speech files those keys reference and the session
 * folder; DumpAsdFolder can optionally snapshot the folder when these events happen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.SapiBlobs;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    #region Active Session Info
    /// <summary>
    /// This is the internal class holding on session information
    /// 
    /// IMPORTANT: Remember to add properties to the Xml serialization as part of the SaveInfo method.
    /// </summary>
    internal class ActiveSessionData
    {
        #region Private Fields

        /// <summary>
        /// Profile files of the session, keyed by EnvironmentFileInfo.Key. The constructor fills it
        /// from the configuration and LoadInfo fills it from the XML file. SaveInfo writes every
        /// entry back out.
        /// </summary>
        private readonly IDictionary<string, EnvironmentFileInfo> files = new Dictionary<string, EnvironmentFileInfo>();

        #endregion

        /// <summary>
        /// Constructor for SDK and backoffice
        /// </summary>
        internal ActiveSessionData(SapiConfiguration sapiConfiguration, ProfileType givenProfileType, bool isReusedEnvironment)
        {
            // A null configuration is rejected up front, because nearly every field below is
            // copied from it.
            if (sapiConfiguration == null)
            {
                throw new ArgumentNullException("sapiConfiguration", "SapiConfiguration was null when creating ActiveSessionData");
            }

            this.Id = sapiConfiguration.EnvironmentGuid;
            // A configuration without a user gives an empty logon name and
            // UniqueObject<long>.NotInitializedId as the user id, so no later code has to deal
            // with a null User.
            this.LogonName = sapiConfiguration.User == null ? string.Empty : sapiConfiguration.User.LogonName;
            this.UserId = sapiConfiguration.User == null ? UniqueObject<long>.NotInitializedId : sapiConfiguration.User.Id;
            this.ReportingGroup = sapiConfiguration.ReportingGroupName;
            // A null ReportingGroupId becomes NotInitializedId. Any other value must parse as a
            // long, so a non-numeric or out-of-range string makes long.Parse throw and
            // construction fails.
            this.ReportingGroupId = sapiConfiguration.ReportingGroupId != null ? long.Parse(sapiConfiguration.ReportingGroupId) : UniqueObject<long>.NotInitializedId;
            this.Device = sapiConfiguration.Device;
            this.Language = sapiConfiguration.Language;
            this.AcousticModelVersion = sapiConfiguration.AcousticProfileVersion;
            this.AcousticAdaptationAmountSeconds = sapiConfiguration.AcousticProfileMaterialUsedForAdaptationSeconds;
            this.ProfileType = givenProfileType;
            // Identifies the central database this session belongs to. The
            // GetActiveSessions(centralDbId, ...) overload filters on this value.
            this.CentralDbId = AppDataAccess.ClientDatasiteHeader.SystemGuid;
            this.SessionFolder = Utilities.GetSessionFolder(sapiConfiguration);
            this.LastUseTime = DateTime.UtcNow;
            this.RegistryKeys = sapiConfiguration.RegistryKeys;
            // Comes from the global DataManagement configuration, not from sapiConfiguration.
            this.ActiveSessionGuid = PELVOVAN.Internal.Common.Configuration.DataManagement.AsdLcMatchId;

            this.IsReusedEnvironment = false;
            this.CreatorProcess = PELVOVANContainer.ProcessInfo.ProcessName;
            // Describes the creating process. MatchPid expects this text to be three ';'-separated
            // parts starting with the process id, and IsInUse passes it to
            // ProcessHelper.LookupProcess.
            this.OwnerDescriptor = ProcessHelper.GetProcessDescription(PELVOVANContainer.ProcessInfo);
            this.WindowsUserName = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", Environment.UserDomainName, Environment.UserName);

            #region See Code Analysis
            this.WindowsUserSID = GetCurrentWindowsUserSid();
            #endregion

            PELVOVANContainer.CurrentLog.Debug(System.String.Format(
                CultureInfo.InvariantCulture, 
                "Created ActiveSessionData: LogonName:{0}, ReportingGroup:{1}, Device:{2}, Language:{3}, OwnerDescriptor:{4}, ProfileType:{5}, CreatorProcess:{6}({7}), WindowsUserName:{8}",
                this.LogonName,
                this.ReportingGroup,
                this.Device,
                this.Language,
                this.OwnerDescriptor,
                this.ProfileType,
                this.CreatorProcess,
                PELVOVANContainer.ProcessInfo.ProcessId.ToString(CultureInfo.InvariantCulture),
                this.WindowsUserName));

            // The writer and stopwatch collect a timing trace of the file loop. The trace is only
            // written to the log when that loop turns out to be slow (see the check after the
            // using block).
            StringWriter stringWriter = new StringWriter();
            Stopwatch stopWatch = Stopwatch.StartNew();
            this.files = new Dictionary<string, EnvironmentFileInfo>();
            const string MethodToSp = "UspUpdate_Dt_Sapi_File_Info";
            stringWriter.WriteLine(string.Format(CultureInfo.CurrentCulture, "SP: CreateConnection {0}. Elapsed Msec:{1}", MethodToSp, stopWatch.ElapsedMilliseconds));
            long connectionElapsedMilliseconds = 0L;
            using (PELVOVANDataSite.IDatabaseConnection connection = sapiConfiguration.DataSite.CreateConnection(MethodToSp, false))
            {
                connectionElapsedMilliseconds = stopWatch.ElapsedMilliseconds;
                stringWriter.WriteLine(string.Format(CultureInfo.CurrentCulture, "DB Handler Created Successfully.. Elapsed Msec:{0}", connectionElapsedMilliseconds));
                // Each SapiFile is wrapped in an EnvironmentFileInfo. Dictionary.Add throws
                // ArgumentException if two files produce the same Key, which aborts construction.
                foreach (SapiFile sapiFile in sapiConfiguration.Files)
                {
                    EnvironmentFileInfo environmentFileInfo = new EnvironmentFileInfo(sapiFile, sapiConfiguration, isReusedEnvironment);
                    this.files.Add(environmentFileInfo.Key, environmentFileInfo);
                    stringWriter.WriteLine(string.Format(CultureInfo.CurrentCulture, "Added file to Dictionary{0}; Msec:{1}", sapiFile, stopWatch.ElapsedMilliseconds));
                }
            }
            stringWriter.WriteLine(string.Format(CultureInfo.CurrentCulture, "exit using..Msec:{0}", stopWatch.ElapsedMilliseconds));
            // The trace is logged only when the file loop took more than 60000 ms beyond the time
            // needed to open the connection. Example: the connection was ready at 200 ms and the
            // loop finished at 60,500 ms; since 60,500 > 60,200, the trace is logged.
            if (stopWatch.ElapsedMilliseconds > connectionElapsedMilliseconds + 60000L)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(CultureInfo.CurrentCulture, "ActiveSessionData Ctor: {0}", stringWriter));
            }
            stopWatch.Stop();
        }

        /// <summary>
        /// Constructor for SDK and backoffice
        /// </summary>
        internal ActiveSessionData(string activeSessionDataPath)
        {
            // Every property, including Files, is filled from the persisted XML at this path;
            // nothing is read from the database.
            this.LoadInfo(activeSessionDataPath);
        }


        internal Guid Id { get; private set; }

        internal string LogonName { get; private set; }

        internal long UserId { get; private set; }

        internal Guid UserGuid { get; private set; }

        internal string ReportingGroup { get; private set; }

        internal long ReportingGroupId { get; private set; }

        internal InputDeviceType Device { get; private set; }

        internal SRLanguage Language { get; private set; }

        internal int AcousticModelVersion { get; private set; }

        internal ProfileType ProfileType { get; private set; }

        internal Guid CentralDbId { get; private set; }

        internal string SessionFolder { get; private set; }

        /// <summary>
        /// Set to DateTime.UtcNow by the constructor and by Touch, and to the caller's time by
        /// Release. It is persisted as UTC ticks.
        /// </summary>
        internal DateTime LastUseTime { get; private set; }

        /// <summary>
        /// Flagging that this session was created for scenarios where we don't really care about that info (for example modeling/adapt)
        /// </summary>
        internal bool IsReusedEnvironment { get; set; }

        /// <summary>
        /// Checks the process
        /// </summary>
        internal bool IsInUse
        {
            get
            {
                // Asks ProcessHelper whether the process described by OwnerDescriptor can still be
                // found. Release clears the descriptor to string.Empty before saving.
                return ProcessHelper.LookupProcess(this.OwnerDescriptor);
            }
        }

        /// <summary>
        /// Description of owner... from expanded version of process id
        /// </summary>
        internal string OwnerDescriptor { get; private set; }

        /// <summary>
        /// Full windows user name
        /// </summary>
        internal string WindowsUserName { get; private set; }

        /// <summary>
        /// SID of windows user name
        /// </summary>
        internal string WindowsUserSID { get; private set; }

        /// <summary>
        /// Process name of the process that created this session
        /// </summary>
        internal string CreatorProcess { get; private set; }

        /// <summary>
        /// The Active Session Data GUID
        /// </summary>
        internal Guid ActiveSessionGuid { get; private set; }

        /// <summary>
        /// Summary of adaptation material used in seconds
        /// </summary>
        internal long AcousticAdaptationAmountSeconds { get; private set; }

        internal List<string> RegistryKeys { get; private set; }

        /// <summary>
        /// Returns the live dictionary, not a copy, so entries added or removed by callers are what
        /// SaveInfo persists.
        /// </summary>
        internal IDictionary<string, EnvironmentFileInfo> Files
        {
            get
            {
                return this.files;
            }
        }

        internal string AcousticModelFilePath
        {
            get
            {
                // The acoustic model file is looked up by the key built from
                // SapiFileTypes.AmFile.Id. Dictionary's indexer throws KeyNotFoundException if the
                // session has no such file.
                string fileKey = EnvironmentFileInfo.GetSapiFileKeyString(SapiFileTypes.AmFile.Id);
                var fileInfo = this.Files[fileKey];
                return fileInfo.Path;
            }
        }

        private void LoadInfo(string sessionFileName)
        {
            GetActiveSessionDataIdFromFilePath(sessionFileName);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlEnvironmentConfig));
            // The reader is disposed in the finally block whether deserialization succeeds or
            // throws. A malformed file therefore surfaces as an exception from the constructor.
            StreamReader streamReader = new StreamReader(sessionFileName);
            try
            {
                XmlEnvironmentConfig xmlEnvironmentConfig = (XmlEnvironmentConfig)xmlSerializer.Deserialize(streamReader);
                this.AcousticModelVersion = xmlEnvironmentConfig.AcousticModelVersion;
                this.CentralDbId = xmlEnvironmentConfig.CentralDbId;
                this.CreatorProcess = xmlEnvironmentConfig.CreatorProcess;
                this.Device = xmlEnvironmentConfig.Device;
                this.Id = xmlEnvironmentConfig.Id;
                this.Language = xmlEnvironmentConfig.Language;
                // Rebuilds the DateTime from the stored tick count that SaveInfo wrote from
                // ToUniversalTime().Ticks.
                this.LastUseTime = new DateTime(xmlEnvironmentConfig.LastUseTime);
                this.LogonName = xmlEnvironmentConfig.LogonName;
                this.OwnerDescriptor = xmlEnvironmentConfig.OwnerDescriptor;
                this.WindowsUserName = xmlEnvironmentConfig.WindowsUserName;
                this.WindowsUserSID = xmlEnvironmentConfig.WindowsUserSID;
                this.ReportingGroup = xmlEnvironmentConfig.ReportingGroup;
                this.ReportingGroupId = xmlEnvironmentConfig.ReportingGroupId;
                this.SessionFolder = xmlEnvironmentConfig.SessionFolder;
                this.ProfileType = xmlEnvironmentConfig.ProfileType;
                this.UserId = xmlEnvironmentConfig.UserId;
                this.UserGuid = xmlEnvironmentConfig.UserGuid;
                this.AcousticAdaptationAmountSeconds = xmlEnvironmentConfig.AcousticAdaptationMaterialSeconds;
                this.RegistryKeys = xmlEnvironmentConfig.RegistryKeys;
                this.ActiveSessionGuid = xmlEnvironmentConfig.ActiveSessionGuid;
                this.IsReusedEnvironment = false;
                // The dictionary is cleared before it is refilled, so only the files listed in the
                // XML remain.
                this.Files.Clear();
                foreach (XmlProfileFileInfo xmlFile in xmlEnvironmentConfig.Files)
                {
                    EnvironmentFileInfo environmentFileInfo = new EnvironmentFileInfo(xmlFile);
                    this.Files.Add(environmentFileInfo.Key, environmentFileInfo);
                }
            }
            finally
            {
                streamReader.Dispose();
            }
        }


        /// <summary>
        /// Gets all the sessions
        /// </summary>
        public static ActiveSessionData[] GetActiveSessions(Guid centralDbId, Guid sessionId, int pid)
        {
            var centralDbIdFilter = centralDbId;
            var sessionIdFilter = sessionId;
            var pidFilter = pid;
            // Guid.Empty for either id means "do not filter on this field". Both conditions must
            // hold for a session to pass.
            var sessions = ((from s in GetActiveSessions() where (centralDbIdFilter == Guid.Empty || s.CentralDbId == centralDbIdFilter) && (sessionIdFilter == Guid.Empty || s.Id == sessionIdFilter)  select s));

            // A pid of 0 skips process matching. Any other pid keeps only sessions whose
            // OwnerDescriptor starts with that pid (see MatchPid).
            return pidFilter == 0 ? sessions.ToArray() : (from s in sessions where MatchPid(s.OwnerDescriptor, pidFilter) select s).ToArray();
        }

        public static ActiveSessionData[] GetActiveSessions(string creatorProcess, string logonName, string reportingGroup, InputDeviceType inputDeviceType, SRLanguage language, ProfileType profileType, int acousticModelVersion)
        {
            var creatorProcessFilter = creatorProcess;
            var logonNameFilter = logonName;
            var reportingGroupFilter = reportingGroup;
            var deviceFilter = inputDeviceType;
            var languageFilter = language;
            var profileTypeFilter = profileType;
            var acousticModelVersionFilter = acousticModelVersion;
            // All seven fields must be equal to the given values, using string equality for the
            // text fields, so a null filter string matches only sessions where that field is also
            // null.
            var ret = GetActiveSessions().Where(o => o.CreatorProcess == creatorProcessFilter && o.LogonName == logonNameFilter && o.ReportingGroup == reportingGroupFilter && o.Device == deviceFilter && o.Language == languageFilter && o.ProfileType == profileTypeFilter && o.AcousticModelVersion == acousticModelVersionFilter);
            return ret.ToArray();
        }



        public override string ToString()
        {
            // Reading IsInUse here performs a process lookup each time the session is formatted.
            return string.Format(CultureInfo.InvariantCulture, "Id:{0} CreatorProcess:{1} IsInUse:{2}", this.Id, this.CreatorProcess, this.IsInUse);
        }


        /// <summary>
        /// Specifies whether a profile type is reusable for other sessions (with the same key attributes)
        /// </summary>
        internal static bool ReusableProfileType(ProfileType profileType)
        {
            // FrontendRecognition is the only type that is not reusable. Release tears down
            // sessions of that type after saving them.
            bool isReusableType = profileType != ProfileType.FrontendRecognition;
            return isReusableType;
        }

        /// <summary>
        /// Specifies whether a profile type is used for recognition purposes
        /// </summary>
        internal static bool ProfileTypeForRecognition(ProfileType profileType)
        {
            // True only for DeferredRecognition, FrontendRemoteRecognition and
            // FrontendRecognition.
            return profileType == ProfileType.DeferredRecognition || profileType == ProfileType.FrontendRemoteRecognition || profileType == ProfileType.FrontendRecognition;
        }

        internal static string GetActiveSessionDataIdFromFilePath(string sessionFileName)
        {
            // The session id comes from the folder that contains the .cfg file, not from the file
            // name itself.
            string directoryName = Path.GetDirectoryName(sessionFileName);
            return GetActiveSessionDataIdFromFolderPath(directoryName);
        }

        /// <summary>
        /// Returns the last 36 characters of the folder path, the length of a GUID in its
        /// hyphenated form. A folder name shorter than 36 characters makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetActiveSessionDataIdFromFolderPath(string sessionFolder)
        {
            // The session folder is the guid id with a reservation as prefix
            return sessionFolder.Substring(sessionFolder.Length - 36);
        }

        [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1501:StatementMustNotBeOnSingleLine", Justification = "Reviewed.")]
        internal void SaveInfo(bool hashingNeeded)
        {
            // Resolving the file first means that a session whose folder no longer exists throws
            // KeyNotFoundException before anything is written.
            string sessionFileName = this.GetSessionFile();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = Encoding.UTF8
            };

            // Copies the current state into the XML model. Any new property must also be added
            // here, or it is lost on the next LoadInfo.
            XmlEnvironmentConfig toStoreThis = new XmlEnvironmentConfig()
            {
                AcousticModelVersion = this.AcousticModelVersion,
                CentralDbId = this.CentralDbId,
                CreatorProcess = this.CreatorProcess,
                Device = this.Device,
                Id = this.Id,
                Language = this.Language,
                LastUseTime = this.LastUseTime.ToUniversalTime().Ticks,
                LogonName = this.LogonName,
                OwnerDescriptor = this.OwnerDescriptor,
                WindowsUserName = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", Environment.UserDomainName, Environment.UserName),
                WindowsUserSID = GetCurrentWindowsUserSid(),
                ReportingGroup = this.ReportingGroup,
                ReportingGroupId = this.ReportingGroupId,
                SessionFolder = this.SessionFolder,
                ProfileType = this.ProfileType,
                UserId = this.UserId,
                AcousticAdaptationMaterialSeconds = this.AcousticAdaptationAmountSeconds,
                ActiveSessionGuid = this.ActiveSessionGuid
            };
            // The RegistryKeys collection of the new XmlEnvironmentConfig is appended to, which
            // assumes the model creates that list itself.
            toStoreThis.RegistryKeys.AddRange(this.RegistryKeys);
            foreach (EnvironmentFileInfo file in this.files.Values)
            {
                // Release passes true so that each file's release-time hash and size are
                // calculated before they are recorded. Touch and UpdateAcousticAdaptedMaterial
                // pass false and store whatever values the files already hold.
                if (hashingNeeded)
                {
                    file.CalculateHashAndSizeAtRelease();
                }
                XmlProfileFileInfo regFile = new XmlProfileFileInfo()
                {
                    CopyOf = file.CopyOf,
                    HashAtBuildup = file.HashAtBuildup,
                    HashAtRelease = file.HashAtRelease,
                    Key = file.Key,
                    Path = file.Path,
                    SizeAtBuildup = file.SizeAtBuildup,
                    SizeAtRelease = file.SizeAtRelease,
                    FileFlags = (int)file.Flags,
                };
                toStoreThis.Files.Add(regFile);
            }

            {
                try
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlEnvironmentConfig));
                    // The StreamWriter is disposed by the finally block only while nothing else
                    // owns it. Once XmlTextWriter wraps it, the variable is set to null and
                    // disposing the XmlTextWriter closes the stream instead.
                    StreamWriter textWriter = null;
                    try
                    {
                        textWriter = new StreamWriter(sessionFileName, false, xmlWriterSettings.Encoding);
                        using (XmlTextWriter xmlTextWriter = new XmlTextWriter(textWriter))
                        {
                            // Hands ownership of the stream to xmlTextWriter so that the finally
                            // block does not dispose it a second time.
                            textWriter = null;
                            xmlTextWriter.Formatting = Formatting.Indented;

                            xmlSerializer.Serialize(xmlTextWriter, toStoreThis);
                        }
                    }
                    finally
                    {
                        // Reached with a non-null writer only when the XmlTextWriter constructor
                        // throws. In that case the stream would otherwise stay open and keep the
                        // file locked.
                        if (textWriter != null)
                        {
                            textWriter.Dispose();
                            textWriter = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged together with file-handle diagnostics and then rethrown,
                    // so callers still see the original exception.
                    PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.InvariantCulture, "Couldn't persist active session in {0}", sessionFileName), ex);
                    PELVOVANContainer.CurrentLog.LogFileStatusUsingHandleExe(sessionFileName, ex, false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Touch this session
        /// </summary>
        internal void Touch()
        {
            // Called for its exception only: a missing session folder aborts Touch before
            // LastUseTime or the owner are changed.
            this.GetSessionFile();
            this.LastUseTime = DateTime.UtcNow;

            // registering PID
            this.OwnerDescriptor = ProcessHelper.GetProcessDescription(PELVOVANContainer.ProcessInfo);

            this.SaveInfo(false);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "2019-05-02: STF TODO.STF:has no idea why the complaint - logging will be removed again -> TODO: then also remove the suppression")]
        internal void Release(DateTime releaseTime)
        {
            // The owner is cleared before saving, so the persisted file no longer names any
            // process.
            this.LastUseTime = releaseTime;
            this.OwnerDescriptor = string.Empty;
            // Holds the session's named mutex, with a 5000 ms argument, while the file is written
            // with hashing enabled, which serializes the write with other users of that session.
            using (CustomMutex mutexHolder = new CustomMutex(this.Id.ToString(), "Release_ActiveSessionData", 5000))
            {
                mutexHolder.OpenAndLock();

                this.SaveInfo(true);
            }

            // The snapshot is taken after the mutex has been released.
            this.DumpAsdFolder("released", ".ini");

            // Non-reusable sessions (FrontendRecognition) are removed entirely after their final
            // state has been saved.
            if (!ReusableProfileType(this.ProfileType))
            {
                this.TearDown();
            }
        }

        internal void UpdateAcousticAdaptedMaterial()
        {
            try
            {
                // If reading the acoustic model fails, the exception is logged and the previous
                // AcousticAdaptationAmountSeconds is kept. The session is saved in either case.
                this.AcousticAdaptationAmountSeconds = this.GetAdaptedMaterialSeconds();
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Warn("Could not update AM adaptation amount - setting adapt amount to old value", ex);
            }

            // Saves under a mutex name specific to this operation, again keyed by the session Id.
            using (CustomMutex mutexHolder = new CustomMutex(this.Id.ToString(), "UpdateAcousticModelAdaption_ActiveSessionData", 5000))
            {
                mutexHolder.OpenAndLock();

                this.SaveInfo(false);
            }

            this.DumpAsdFolder("SaveInfo in UpdateAcousticAdaptedMaterial", ".ini");
        }

        internal long GetAdaptedMaterialSeconds()
        {
            // Throws KeyNotFoundException outside the try block when the session has no acoustic
            // model entry, so that case is not logged here.
            string amFilePath = this.AcousticModelFilePath;
            try
            {
                // Returns -1 when the recorded path is null or empty;
                // UpdateAcousticAdaptedMaterial then stores -1 as the amount.
                long adaptedAmount = -1L;
                if (!string.IsNullOrEmpty(amFilePath))
                {
                    // The file is opened read-only and only held while the AM blob reads the
                    // adaptation seconds.
                    using (FileStream fileStream = new FileStream(amFilePath, FileMode.Open, FileAccess.Read))
                    {
                        AM amBlob = new AM(fileStream);
                        adaptedAmount = amBlob.GetAcousticAdaptMaterialSeconds();
                    }
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "**WARN**: Fond null value when updating adapted material: {0}", amFilePath));
                }
                return adaptedAmount;
            }
            catch (Exception exception)
            {
                string msg = string.Format(CultureInfo.InvariantCulture, "Exception when getting AmBlob from temporary profile directory. File: {0}", amFilePath);
                PELVOVANContainer.CurrentLog.Error(msg, exception);
                throw;
            }
        }

        private static List<ActiveSessionData> GetActiveSessions()
        {
            var directories = new List<ActiveSessionData>();
            // A missing active session root gives an empty list instead of an exception.
            if (Directory.Exists(CommonConfiguration.ActiveSessionPath))
            {
                string[] sessionDirectory = Directory.GetDirectories(CommonConfiguration.ActiveSessionPath);
                foreach (string directoryName in sessionDirectory)
                {
                    string activeSessionDataId = ActiveSessionData.GetActiveSessionDataIdFromFolderPath(directoryName);
                    string sessionFile = Path.Combine(directoryName, "ActiveSessionData.cfg");
                    try
                    {
                        // Each folder's file is checked and loaded while holding a mutex named
                        // after that folder's session id, with a 30000 ms argument, so it is not
                        // read while another holder of that mutex is using it.
                        using (CustomMutex mutexHolder = new CustomMutex(activeSessionDataId, "GetOrCreateActiveSessionData_Find_Check", 30000))
                        {
                            mutexHolder.OpenAndLock();
                            if (File.Exists(sessionFile))
                            {
                                // Folders without an ActiveSessionData.cfg are skipped silently.
                                directories.Add(new ActiveSessionData(sessionFile));
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // A folder that cannot be locked or parsed is logged and left out, so one
                        // bad session does not stop the others from being listed.
                        PELVOVANContainer.CurrentLog.Error(string.Format(CultureInfo.InvariantCulture, "Could not load {0}", sessionFile), exception);
                    }
                }
            }

            return directories;
        }

        private static bool MatchPid(string ownerDescriptor, int pid)
        {
            // A released session has an empty descriptor and never matches a pid.
            if (string.IsNullOrWhiteSpace(ownerDescriptor))
            {
                return false;
            }

            string[] split = ownerDescriptor.Split(';');
            int temp;

            // Matches only a descriptor of exactly three ';' parts whose first part parses as an
            // int equal to pid. Example: "4321;a;b" matches pid 4321; "4321;a" does not.
            return (split.Length == 3 && int.TryParse(split[0], out temp) && temp == pid);
        }

        /// <summary>
        /// It has failed, try to acquire information about possible blockers
        /// </summary>
        private void DiagnoseFailedDelete()
        {
            PELVOVANContainer.CurrentLog.Info(string.Format(CultureInfo.CurrentCulture, "Diagnosing failed delete of session directory :{0}", this.SessionFolder));

            // Walks the session folder so that handle information for it and for each subfolder is
            // logged.
            this.PrintFolderLockDiagnostics(this.SessionFolder);
        }

        /// <summary>
        /// Recursively go through all the files in the session folder to find blockers
        /// </summary>
        /// <param name="folder">The current recursive position in the completely session folder</param>
        private void PrintFolderLockDiagnostics(string folder)
        {
            // Queries the processes holding handles for the current folder before its files and
            // subfolders are listed.
            Handles.GetMutexOrFileRelatedProcessesUsingHandleExe(folder);

            foreach (string fileName in Directory.GetFiles(folder))
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(CultureInfo.CurrentCulture, "Locking handle on file {0}", fileName));
            }

            foreach (string subFolder in Directory.GetDirectories(folder))
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(CultureInfo.CurrentCulture, "Locking handle on folder {0}", subFolder));
                // Recurses depth-first into each subfolder.
                this.PrintFolderLockDiagnostics(subFolder);
            }
        }

        /// <summary>
        /// Locates the persisted file of this session in the active session folder
        /// </summary>
        private string GetSessionFile()
        {
            if (Directory.Exists(CommonConfiguration.ActiveSessionPath))
            {
                string[] sessionDirectory = Directory.GetDirectories(CommonConfiguration.ActiveSessionPath);
                foreach (string directoryName in sessionDirectory)
                {
                    // Picks the first folder under the active session root whose path contains the
                    // session Id. Folder names are the id with a prefix, so a plain substring test
                    // is enough.
                    if (directoryName.Contains(this.Id.ToString()))
                    {
                        return Path.Combine(directoryName, "ActiveSessionData.cfg");
                    }
                }
            }

            string msg = string.Format(CultureInfo.InvariantCulture, "Could not find the active session folder of session {0}", this.Id.ToString());
            PELVOVANContainer.CurrentLog.Error(msg);
            // No matching folder means the session is not active on disk; callers such as Touch
            // and SaveInfo fail with KeyNotFoundException.
            throw new KeyNotFoundException(msg);
        }

        private static string GetCurrentWindowsUserSid()
        {
            // The identity is disposed after the SID has been read. An empty string is returned
            // when SidHelper finds no user SID.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                SecurityIdentifier user = SidHelper.UserSid(identity);
                if (user != null)
                {
                    return user.ToString();
                }
            }

            return string.Empty;
        }
        
        internal void TearDown()
        {
            // The whole teardown runs under the session's named mutex. Any exception is wrapped in
            // PELVOVANInternalErrorException by the outer catch.
            using (CustomMutex mutexHolder = new CustomMutex(this.Id.ToString(), "TearDown_ActiveSessionData", 5000))
            {
                mutexHolder.OpenAndLock();
                try
                {
                    this.DumpAsdFolder("Destroyed", ".ini");
                    // Speech registry locations are gathered once and used below to find files
                    // referenced by each deleted key.
                    var speechRegistryLocations = RegistryCleanup.GetSpeechRegistryLocations(true);

                    // Maps each file path found under a deleted key to the value RegistryCleanup
                    // returns with it, which the delete-failure logs report as the profile type.
                    var filesFromDeletedRegistryKeys = new Dictionary<string, string>();
                    char[] slashes = { '/', '\\' };
                    var keysWritableByCurrentUser = new List<KeyValuePair<string, string>>();

                    // First pass: split each stored key and decide whether it may be deleted.
                    // Nothing is deleted in this loop.
                    foreach (string registryKey in this.RegistryKeys)
                    {
                        // Splits at the last '/' or '\'. Example: "Root\Parent\Child" gives the
                        // parent "Root\Parent" and the child "Child". A key with no slash makes
                        // Substring(0, -1) throw, which aborts the teardown.
                        int lastSlash = registryKey.LastIndexOfAny(slashes);
                        string leftKeyPart = registryKey.Substring(0, lastSlash);
                        string rightKeyPart = registryKey.Substring(lastSlash + 1); // last slashed removed

                        // We could remove the user name criteria check, but it is expected that this was created by the user that have told SAPI to destroy it.
                        // So the safe path is to assume that windows user and registry user is the same
                        bool userIsAllowed = this.WindowsUserName.Contains(Environment.UserName) || !leftKeyPart.Contains(@"Users\");

                        // Keys are allowed when the stored Windows user name contains the current
                        // Environment.UserName, or when the parent path has no "Users\" segment.
                        if (userIsAllowed)
                        {
                            // getting rid of <count> "integers" in the rightKeyPart in some orderly fashion is complicated,
                            // and we can avoid the complicated stuff if we simply clear away the parent keys too.
                            bool isRootKey = leftKeyPart.Contains(@"SpeechUserData");
                            // Keys whose parent path contains "SpeechUserData" are not queued for
                            // deletion in this pass.
                            if (!isRootKey)
                            {
                                keysWritableByCurrentUser.Add(new KeyValuePair<string, string>(leftKeyPart, rightKeyPart));

                                // Opens the parent read-write only to warn early when it cannot be
                                // opened. The queued entry is kept either way and checked again in
                                // the second pass.
                                using (CustomRegistryKey checkThis = new CustomRegistryKey(leftKeyPart, CustomRegistryKey.AccessMode.ReadWrite))
                                {
                                    if (!checkThis.IsOpen)
                                    {
                                        PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "registry key '{0}' is not open - weird, but not necessarily a problem for tear down. It was supposed to reference an opened key with rights to delete children", leftKeyPart));
                                    }
                                }
                            }
                        }
                        else
                        {
                            PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "tear down cannot allow itself to manipulate the registry key '{0}' as the windows user name:'{1}' and registry sid '{2}' does not match what SAPI needs", leftKeyPart, this.WindowsUserName, this.WindowsUserSID));
                        }
                    }

                    // Second pass: for each queued key, collect the files it references, delete
                    // the subtree, then confirm that it is gone.
                    foreach (KeyValuePair<string, string> keyValuePair in keysWritableByCurrentUser)
                    {
                        // Prepare for deletion subkey
                        string leftKeyPart = keyValuePair.Key;
                        string rightKeyPart = keyValuePair.Value;

                        // A parent key that cannot be opened is logged and skipped, not treated as
                        // an error.
                        using (CustomRegistryKey parentKey = new CustomRegistryKey(leftKeyPart, CustomRegistryKey.AccessMode.ReadWrite))
                        {
                            if (!parentKey.IsOpen)
                            {
                                PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "parent registry key '{0}' is not open - weird, but not necessarily a problem for tear down. It was supposed to reference an opened key with rights to delete children", leftKeyPart));
                                continue;
                            }

                            // Computing subkey and deleting
                            try
                            {
                                // The subkey is opened read-only for reading file references. If
                                // it has already disappeared, it is skipped.
                                using (CustomRegistryKey ownedRegistrySubkey = parentKey.OpenSubKey(rightKeyPart, CustomRegistryKey.AccessMode.ReadOnly))
                                {
                                    if (!ownedRegistrySubkey.IsOpen)
                                    {
                                        PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "parent registry key '{0}' is open, but no subkey '{1}' was open - something must have deleted the sub key in the meantime", leftKeyPart, rightKeyPart));
                                        continue;
                                    }

                                    Dictionary<string, string> files = RegistryCleanup.GetReferencedFilesWithReferringRegistryKey(speechRegistryLocations, ownedRegistrySubkey);
                                    // The referenced files are merged into the running map before
                                    // the key is deleted, since they cannot be read from the key
                                    // afterwards.
                                    filesFromDeletedRegistryKeys.UnionWith(files);

                                    // Delete the sub key
                                    parentKey.DeleteSubKeyTree(rightKeyPart);

                                    // Reopening the deleted name checks the result: if it still
                                    // opens, the key survived DeleteSubKeyTree and an error is
                                    // logged.
                                    using (var afterDelete = parentKey.OpenSubKey(rightKeyPart, CustomRegistryKey.AccessMode.ReadOnly))
                                    {
                                        if (afterDelete.IsOpen)
                                        {
                                            PELVOVANContainer.CurrentLog.Error(string.Format(CultureInfo.CurrentCulture, "Could not delete key {0}", afterDelete.Name));
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Any registry failure for one key stops the teardown; it is
                                // wrapped here and wrapped again by the outer catch.
                                throw new PELVOVANInternalErrorException(string.Format(CultureInfo.CurrentCulture, "Could not open registry subkey '{0}' and delete the subkey '{1}' under-neath", leftKeyPart, rightKeyPart), exception, true);
                            }
                        }
                    }

                    // Third pass: delete the collected files, but only those
                    // RegistryCleanup.IsSpeechFile accepts. Each failure is logged and the loop
                    // continues.
                    if (filesFromDeletedRegistryKeys.Count != 0)
                    {
                        PELVOVANContainer.CurrentLog.Debug(string.Format(CultureInfo.CurrentCulture, "Going to examine {0} owned and speech located files to see if they can (should) be removed as part of speech environment cleanup", filesFromDeletedRegistryKeys.Count));
                        foreach (KeyValuePair<string, string> pair in filesFromDeletedRegistryKeys)
                        {
                            if (RegistryCleanup.IsSpeechFile(pair.Key))
                            {
                                try
                                {
                                    File.Delete(pair.Key);
                                }
                                catch (IOException exception)
                                {
                                    PELVOVANContainer.CurrentLog.Error(string.Format(CultureInfo.CurrentCulture, "IO problems deleting file: {0} for profile type:{1}", pair.Key, pair.Value), exception);
                                    // When the IOException indicates a locked file, a handle
                                    // listing is logged. Errors in that diagnostic step are logged
                                    // too and do not stop the loop.
                                    if (Handles.IsFileLocked(exception))
                                    {
                                        try
                                        {
                                            PELVOVANContainer.CurrentLog.LogFileStatusUsingHandleExe(pair.Key, null, true);
                                        }
                                        catch (Exception exceptionDiag)
                                        {
                                            PELVOVANContainer.CurrentLog.Error("Error printing diagnostics of locks", exceptionDiag);
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    string msg = string.Format(CultureInfo.CurrentCulture, "We could not delete directory or file: {0} for profile type:{1}", pair.Key, pair.Value);
                                    PELVOVANContainer.CurrentLog.Error(msg, exception);
                                }
                            }
                        }
                    }

                    // A blank SessionFolder is skipped with a warning, since Directory.Delete
                    // would fail on it.
                    if (string.IsNullOrWhiteSpace(this.SessionFolder))
                    {
                        PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "Skipping cleanup of empty session folder: Id:{0} Folder:{1}", Id, this.SessionFolder));
                    }
                    else
                    {
                        try
                        {
                            // Recursive delete of the whole session folder, including the
                            // ActiveSessionData.cfg that GetActiveSessions looks for.
                            Directory.Delete(this.SessionFolder, true /*recursive*/);
                        }
                        catch (DirectoryNotFoundException exception)
                        {
                            PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "Could not delete session folder, because: {0} Error: {1}", this.SessionFolder, exception.Message), exception);
                        }
                        catch (IOException exception)
                        {
                            PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "IO problems deleting session folder, some files might not be delete, because: {0} Error: {1}", this.SessionFolder, exception.Message), exception);
                            // For IO failures, handle diagnostics for the folder tree are logged;
                            // the teardown still completes without throwing.
                            this.DiagnoseFailedDelete();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any failure above, including ones already wrapped, ends up as a
                    // PELVOVANInternalErrorException with the original as inner exception.
                    throw new PELVOVANInternalErrorException("Tear Down Sub Session Data Failed", exception, true);
                }
            }
        }

        /// <summary>
        /// Takes snapshots of the session folder and the sound captures after an event
        /// </summary>
        /// <param name="uniqueName">
        /// string representing the current moment in a UTC way. You must generate this before calling FromHereOnOut
        /// because then it will tell you where you came from.
        /// </param>
        /// <param name="extensionDir">Extension appended to the snapshot target</param>
        internal void DumpAsdFolder(string uniqueName, string extensionDir)
        {
            try
            {
                // Does nothing unless the DataManagement DumpAsdFolder setting is on. All errors
                // below are logged and not rethrown, so a snapshot cannot make the calling
                // operation fail.
                if (PELVOVAN.Internal.Common.Configuration.DataManagement.DumpAsdFolder)
                {
                    PELVOVANContainer.CurrentLog.Debug(string.Format(CultureInfo.CurrentCulture, "Taking ASD folder snapshots for session [id:'{0}'] after event '{1}'", Id, uniqueName));

                    // Each snapshot name combines the current UTC time, formatted with the
                    // invariant culture, with the session Id.
                    string fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", DateTime.UtcNow, Id);

                    string target = System.IO.Path.Combine(CommonConfiguration.ActiveSessionPath, fileName);
                    // The extension is appended to the snapshot path; callers in this code pass
                    // ".ini".
                    string snapshotPath = target + extensionDir;

                    const SearchOption recursiveFolder = System.IO.SearchOption.AllDirectories;
                    const bool ignoreExceptions = true;

                    // Exports everything under the session folder, recursively, ignoring per-file
                    // exceptions.
                    FileSystemHelper.ExportFolderContent(snapshotPath, this.SessionFolder, "*", recursiveFolder, ignoreExceptions, FileSystemHelper.FullExportOptions);

                    // For ".ini" snapshots, the event name (uniqueName) is written into an IniFile
                    // at the snapshot path.
                    if (extensionDir.Equals(".ini", StringComparison.OrdinalIgnoreCase))
                    {
                        IniFile file = new IniFile(snapshotPath, false);
                        file.Set("snapshotevent", "anotherpaulworkaround", uniqueName);
                    }

                    // Also exports the local cache's SoundCaptures folder, recursively, to a
                    // "handlehack" path under the snapshot target.
                    FileSystemHelper.ExportFolderContent(target + @"\handlehack" + extensionDir, System.IO.Path.Combine(CommonConfiguration.LocalCachePath, "SoundCaptures"), "*", recursiveFolder, ignoreExceptions, FileSystemHelper.FullExportOptions);
                   
                    
                    {
                        // Create soundcapture tar file...

                        {
                            const int handleRunMsec = 10000;

                            string tarFileNameSoundCaptures = string.Format(CultureInfo.InvariantCulture, @"{0}\handlehack.tar", target);
                            string option = "c";

                            // Starts tar.exe with the archive path followed by the option "c", in
                            // a hidden window.
                            ProcessStartInfo psiSoundCaptures = new ProcessStartInfo
                            {
                                FileName = @"%SystemRoot%\system32\tar.exe",
                                Arguments = string.Format(CultureInfo.InvariantCulture, @"{0} {1}", tarFileNameSoundCaptures, option),
                                WindowStyle = ProcessWindowStyle.Hidden,
                            };
                            using (Process p = Process.Start(psiSoundCaptures))
                            {
                                // Waits at most handleRunMsec (10000 ms); a process still running
                                // after that is only logged, not killed.
                                if (!p.WaitForExit(handleRunMsec))
                                {
                                    PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "waiting for {0} msec and the program {1} with args {2} didn't terminate by its own - WANR!", handleRunMsec, option, tarFileNameSoundCaptures));
                                }
                            }

                            // The result is checked only by whether the archive file exists; a
                            // missing archive is logged as a warning.
                            if (!System.IO.File.Exists(tarFileNameSoundCaptures))
                            {
                                PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "running tar didn't succeed - we couldn't locate the file {0} on disk", tarFileNameSoundCaptures));
                            }
                        }
                    }

                    {
                        // Create session tar file...
                        {
                            const int handleRunMsec = 10000;

                            string option = "c";
                            // The session archive is named after the snapshot target plus ".tar".
                            string tarFileNameSession = string.Format(CultureInfo.InvariantCulture, @"{0}.tar", target);

                            ProcessStartInfo psiSession = new ProcessStartInfo
                            {
                                FileName = @"%SystemRoot%\system32\tar.exe",
                                Arguments = string.Format(CultureInfo.InvariantCulture, @"{0} {1}", tarFileNameSession, option),
                                WindowStyle = ProcessWindowStyle.Hidden,
                            };
                            // Same bounded 10000 ms wait as for the sound capture archive.
                            using (Process p = Process.Start(psiSession))
                            {
                                if (!p.WaitForExit(handleRunMsec))
                                {
                                    PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "waiting for {0} msec and the program {1} with args {2} didn't terminate by its own - WANR!", handleRunMsec, option, tarFileNameSession));
                                }
                            }

                            // Validate
                            if (!System.IO.File.Exists(tarFileNameSession))
                            {
                                PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.CurrentCulture, "running tar didn't succeed - we couldn't locate the file {0} on disk", tarFileNameSession));
                            }
                        }
                    }

                    PELVOVANContainer.CurrentLog.Debug(string.Format(CultureInfo.CurrentCulture, "DONE Taking ASD folder snapshots for session [id:'{0}'] after event '{1}'", Id, uniqueName));
                    return;
                }
            }
            catch (Exception exception)
            {
                // Any exception in the dump is logged with the session id and event name, so
                // Release, TearDown and UpdateAcousticAdaptedMaterial carry on.
                PELVOVANContainer.CurrentLog.Error(string.Format(CultureInfo.CurrentCulture, "An error happened doing dump ASD action for session [id:'{0}'] after event '{1}'", Id, uniqueName), exception);
            }
        }
        #endregion
    }
}
