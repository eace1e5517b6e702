/*
 * Wraps one active SAPI speech session: identity and adaptation figures come from the
 * ActiveSessionData, while file and data-site work goes through the SapiConfiguration.
 * StoreInfoToLC routes by resource kind either to an acoustic profile update or to a
 * reporting-group counter update. Each of those opens a data-site connection and lets
 * StoreSessionFiles persist the session files, then run a callback that writes the changed record.
 * Dispose first runs the profile-file release check, then takes a named mutex. It then either
 * moves the environment files back and releases the session, or tears the session down. Both lock
 * checks share CheckFilesReleased, differing only in which files they select.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    internal sealed class SpeechEngine : IDisposable, ISpeechEngine
    {
        private readonly ActiveSessionData activeSessionData;
        /// <summary>
        /// Guards only Dispose, so two concurrent Dispose calls cannot both run the move or
        /// teardown.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Assigned only in the constructor; Dispose throws if it is null, while GetGrammarPath and
        /// the two Store methods return early instead.
        /// </summary>
        private SapiConfiguration sapiConfiguration;
        /// <summary>
        /// Set in Dispose's finally block, so a dispose that failed and was logged is not run again
        /// on a later call.
        /// </summary>
        private bool disposed;

        internal SpeechEngine(SapiConfiguration configuration, ActiveSessionData sessionData)
        {
            disposed = false;
            sapiConfiguration = configuration;
            activeSessionData = sessionData;
        }

        public Guid Id
        {
            get
            {
                return activeSessionData.Id;
            }
        }

        /// <summary>
        /// The session Guid in string form, which ToString also returns and which Dispose puts into
        /// its error message.
        /// </summary>
        public string Name
        {
            get
            {
                return activeSessionData.Id.ToString();
            }
        }

        public long AcousticAdaptationAmountSeconds
        {
            get
            {
                return activeSessionData.AcousticAdaptationAmountSeconds;
            }
        }

        public string ProfileId
        {
            get
            {
                return sapiConfiguration.ProfileId;
            }
        }

        public string EngineId
        {
            get
            {
                return sapiConfiguration.EngineId;
            }
        }

        /// <summary>
        /// Read from the session data on each access; StoreAcousticAdaptationInfo copies this value
        /// into the acoustic profile.
        /// </summary>
        public long FinalAdaptedMaterialSeconds
        {
            get
            {
                return activeSessionData.GetAdaptedMaterialSeconds();
            }
        }

        internal string ActiveSessionDataFolder
        {
            get
            {
                return activeSessionData.SessionFolder;
            }
        }

        internal ActiveSessionData ActiveSessionData
        {
            get
            {
                return activeSessionData;
            }
        }

        private SapiConfiguration GetSapiConfiguration()
        {
            return sapiConfiguration;
        }

        /// <summary>
        /// Returns true when the acoustic model files are released; exceptionOnError becomes the
        /// strict flag for the path lookup, and usages are dumped whenever the files are held.
        /// </summary>
        public bool CheckIfAcousticModelFilesAreLocked(bool exceptionOnError)
        {
            return CheckAcousticModelFilesReleased(exceptionOnError, true);
        }

        /// <summary>
        /// Returns true when the files without UseCommon are released; here exceptionOnError
        /// becomes dumpUsages, and the path lookup is not strict.
        /// </summary>
        public bool CheckIfProfileFilesAreLocked(bool exceptionOnError)
        {
            return CheckProfileFilesReleased(false, exceptionOnError);
        }

        /// <summary>
        /// Dispatches on the resource kind; numCharsOrWords is ignored for acoustic adaptation, and
        /// every branch runs with strict set to false.
        /// </summary>
        public void StoreInfoToLC(int numCharsOrWords, SpeechResourceFileHandling resourceFileContext)
        {
            switch (resourceFileContext)
            {
                case SpeechResourceFileHandling.AcousticAdaptation:
                    StoreAcousticAdaptationInfo(false);
                    return;
                case SpeechResourceFileHandling.LanguageModelAdaptation:
                    StoreSingleAdaptationFile(numCharsOrWords, FilePropertyFlags.PelvovanLanguageModelFile, false);
                    return;
                case SpeechResourceFileHandling.LexiconAdaptation:
                    StoreSingleAdaptationFile(numCharsOrWords, FilePropertyFlags.PelvovanLexiconFile, false);
                    return;
                // An unknown kind logs a fatal entry and ends the process through
                // Environment.FailFast, so the return after it is not reached.
                default:
                    string text = string.Format("Unexpected speech resource file handling {0}", resourceFileContext);
                    PELVOVANContainer.CurrentLog.Fatal(text);
                    Environment.FailFast(text);
                    return;
            }
        }

        /// <summary>
        /// Returns the session-space path of the first configured file whose key is xgram.xsd,
        /// compared ignoring case, or null when there is no configuration or no such file.
        /// </summary>
        public string GetGrammarPath()
        {
            if (GetSapiConfiguration() == null)
            {
                return null;
            }
            using (IEnumerator<SapiFile> enumerator = GetSapiConfiguration().Files.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SapiFile sapiFile = enumerator.Current;
                    if (sapiFile.Key.Equals("xgram.xsd", StringComparison.OrdinalIgnoreCase))
                    {
                        return sapiFile.GetSessionSpacePath(true);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Closes the session at most once under syncRoot; any exception raised after the
        /// configuration check is logged and not rethrown.
        /// </summary>
        public void Dispose()
        {
            lock (syncRoot)
            {
                if (!disposed)
                {
                    // This throw sits outside the try, so it reaches the caller and disposed stays
                    // false.
                    if (sapiConfiguration == null)
                    {
                        throw new PELVOVANInternalErrorException(string.Format("Session " + Name + " was already closed"));
                    }
                    try
                    {
                        // Runs the profile-file release check with usage dumping before anything
                        // is moved; held files are logged and dumped but do not stop the dispose.
                        CheckIfProfileFilesAreLocked(true);
                        StringBuilder stringBuilder = new StringBuilder();
                        Stopwatch stopwatch = Stopwatch.StartNew();
                        string text = "Dispose";
                        stringBuilder.AppendLine(string.Format("\t{0} started {1} msecs", text, stopwatch.ElapsedMilliseconds));
                        long num = 0L;
                        // The connection stays open across the mutex wait and the move or
                        // teardown, and is closed only after the mutex is released.
                        using (GetSapiConfiguration().DataSite.CreateConnection(text))
                        {
                            CustomMutex customMutex = null;
                            try
                            {
                                num = stopwatch.ElapsedMilliseconds;
                                stringBuilder.AppendLine(string.Format("\tDispose acquired db connection {0} msecs", num));
                                // The named mutex serializes this step with other code using the
                                // same name; the finally below releases it even if the move or
                                // teardown throws.
                                customMutex = new CustomMutex("PELVOVANSapiSessionDispose", "Global\\PELVOVANSapiSessionDispose", 60000);
                                customMutex.OpenAndLock();
                                stringBuilder.AppendLine(string.Format("\tDispose acquired global named mutex {0} msecs", stopwatch.ElapsedMilliseconds));
                                // The move is attempted only when the data site is available; a
                                // failed move and an unavailable site both lead to TearDown, but
                                // only the unavailable case is logged.
                                if (GetSapiConfiguration().DataSite.IsAvailable && GetSapiConfiguration().MoveSapiEnvironmentFilesToAsdFolder(false))
                                {
                                    stringBuilder.AppendLine(string.Format("\tDispose acquired MoveSapiEnvironmentFilesToAsdFolder {0} msecs", stopwatch.ElapsedMilliseconds));
                                    activeSessionData.Release(DateTime.Now);
                                    stringBuilder.AppendLine(string.Format("\tDispose acquired Release {0} msecs", stopwatch.ElapsedMilliseconds));
                                }
                                else
                                {
                                    if (!GetSapiConfiguration().DataSite.IsAvailable)
                                    {
                                        PELVOVANContainer.CurrentLog.Info("Forced to tear down session environment because data site is not available");
                                    }
                                    activeSessionData.TearDown();
                                    stringBuilder.AppendLine(string.Format("\tDispose acquired TearDown {0} msecs", stopwatch.ElapsedMilliseconds));
                                }
                            }
                            finally
                            {
                                if (customMutex != null)
                                {
                                    customMutex.Dispose();
                                }
                            }
                        }
                        stringBuilder.AppendLine(string.Format("\tDispose completed {0} msecs", stopwatch.ElapsedMilliseconds));
                        // num is the time spent getting the connection, so timings are logged only
                        // when the rest took over 60 seconds; for example, a connection at 400 ms
                        // and completion at 61,000 ms gives 61,000 > 60,400, which logs.
                        if (stopwatch.ElapsedMilliseconds > num + 60000L)
                        {
                            PELVOVANContainer.CurrentLog.Info(string.Format("Timings of long dispose:\n: {0}", stringBuilder));
                        }
                        stopwatch.Stop();
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with the session Id instead of being rethrown.
                        PELVOVANContainer.CurrentLog.Error(string.Format("The PELVOVAN closed the SAPI engine, ID={0}, with an exception", Id), ex);
                    }
                    finally
                    {
                        disposed = true;
                    }
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Unlike Dispose, passes true to MoveSapiEnvironmentFilesToAsdFolder, and returns false
        /// without trying when the data site is unavailable.
        /// </summary>
        internal bool UpdateSapiEnvironmentFilesToAsdFolder()
        {
            bool result = false;
            if (GetSapiConfiguration().DataSite.IsAvailable)
            {
                result = GetSapiConfiguration().MoveSapiEnvironmentFilesToAsdFolder(true);
            }
            return result;
        }

        /// <summary>
        /// Copies the adapted seconds into the user's acoustic profile for this language and
        /// device. StoreSessionFiles then stores the acoustic model files and runs the profile
        /// update as its completion callback.
        /// </summary>
        private void StoreAcousticAdaptationInfo(bool strict)
        {
            if (GetSapiConfiguration() == null)
            {
                return;
            }
            StringBuilder stringBuilder = new StringBuilder();
            Stopwatch stopwatch = Stopwatch.StartNew();
            string text = string.Format("{0} {1} {2}", GetSapiConfiguration().User.LogonName, GetSapiConfiguration().Language, GetSapiConfiguration().Device);
            stringBuilder.AppendLine(string.Format("\t{0} started {1} msecs", text, stopwatch.ElapsedMilliseconds));
            long num = 0L;
            using (GetSapiConfiguration().DataSite.CreateConnection(text))
            {
                num = stopwatch.ElapsedMilliseconds;
                stringBuilder.AppendLine(string.Format("\tStoreInfoToLC acquired db connection {0} msecs", num));
                AcousticProfile acousticProfile = GetSapiConfiguration().DataSite.AcousticProfileAdapter.GetUserProfile(GetSapiConfiguration().User, GetSapiConfiguration().Language, GetSapiConfiguration().Device);
                // A missing profile is not an error: the files are still stored, and the callback
                // skips the update.
                if (acousticProfile != null)
                {
                    acousticProfile.MaterialUsedForAdaptationSeconds = FinalAdaptedMaterialSeconds;
                }
                stringBuilder.AppendLine(string.Format("\tStoreInfoToLC acquired adaptationProfile {0} msecs", stopwatch.ElapsedMilliseconds));
                Func<object> updateCompleteAction = () =>
                {
                    if (acousticProfile == null)
                    {
                        return null;
                    }
                    GetSapiConfiguration().DataSite.AcousticProfileAdapter.UpdateObject(acousticProfile);
                    stringBuilder.AppendLine(string.Format("\tStoreInfoToLC exiting, {0} msecs", stopwatch.ElapsedMilliseconds));
                    return null;
                };
                // Reassigned before the label delegate below is created, so each stored file is
                // labelled with this activity text rather than the connection text.
                text = string.Format("StoreAcousticAdaptationInfo '{0}' '{1}' '{2}'", GetSapiConfiguration().User.LogonName, GetSapiConfiguration().Language, GetSapiConfiguration().Device);
                GetSapiConfiguration().StoreSessionFiles(FilePropertyFlags.PelvovanAcousticModelFile, (SapiFile _) => text, updateCompleteAction, strict);
            }
            stringBuilder.AppendLine(string.Format("\tStoreInfoToLC completed {0} msecs", stopwatch.ElapsedMilliseconds));
            // Same rule as in Dispose: logged only when the work after the connection took over 60
            // seconds.
            if (stopwatch.ElapsedMilliseconds > num + 60000L)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format("Timings of long StoreInfoToLC:\n: {0}", stringBuilder));
            }
            stopwatch.Stop();
        }

        /// <summary>
        /// Adds numCharsOrWords to one counter of the configured reporting group, chosen by
        /// fileFlag. It then stores the matching session files with the group update as the
        /// completion callback.
        /// </summary>
        private void StoreSingleAdaptationFile(int numCharsOrWords, FilePropertyFlags fileFlag, bool strict)
        {
            if (GetSapiConfiguration() == null)
            {
                return;
            }
            TimeTracker.StartNew();
            // utcNow marks the start and minValue is set once the connection is open, so their
            // difference is the connection wait.
            DateTime utcNow = DateTime.UtcNow;
            DateTime minValue = DateTime.MinValue;
            try
            {
                string activityId = string.Format("SingleFileAdaptation Pelvovan{0} '{1}'", fileFlag, GetSapiConfiguration().ReportingGroupName);
                TimeTracker.AddItem(string.Format("StoreSingleAdaptationFile {0}", activityId));
                using (GetSapiConfiguration().DataSite.CreateConnection(activityId))
                {
                    minValue = DateTime.UtcNow;
                    TimeTracker.AddItem("dbConnection created");
                    // A null ReportingGroupId looks up NotInitializedId; a non-numeric id makes
                    // long.Parse throw before anything is stored.
                    ReportingGroup @object = GetSapiConfiguration().DataSite.ReportingGroupAdapter
                    .GetObject(GetSapiConfiguration().ReportingGroupId != null ? long.Parse(GetSapiConfiguration().ReportingGroupId) : UniqueObject<long>.NotInitializedId);
                    TimeTracker.AddItem("ReportingGroup retrieved");
                    // For example, 5,000 adaptation chars plus 250 gives 5,250; a lexicon update
                    // adds to AddedUnknownWordCount instead, and any other flag changes neither
                    // counter.
                    if (fileFlag == FilePropertyFlags.PelvovanLanguageModelFile)
                    {
                        @object.ReportingGroupAdaptationChars += numCharsOrWords;
                    }
                    else if (fileFlag == FilePropertyFlags.PelvovanLexiconFile)
                    {
                        @object.AddedUnknownWordCount += numCharsOrWords;
                    }
                    Func<object> updateCompleteAction = () =>
                    {
                        GetSapiConfiguration().DataSite.
                        ReportingGroupAdapter.UpdateObject(@object);
                        return null;
                    };
                    ConsoleMessageFactory.AddNewMessage(activityId, TraceEventType.Verbose);
                    string path = "Adapted with additional '" + @object.Name;
                    GetSapiConfiguration().StoreSessionFiles(fileFlag, (SapiFile _) => path, updateCompleteAction, strict);
                    TimeTracker.AddItem("StoreSessionFiles");
                }
                TimeTracker.AddItem("Done");
            }
            finally
            {
                TimeTracker.AddItem("PendingUpdates");
                // The threshold is the connection wait plus 60,000 ms; if the connection was never
                // opened, minValue is still DateTime.MinValue and the value is large and negative.
                TimeTracker.Flush((minValue - utcNow).TotalMilliseconds + 60000.0);
            }
        }

        /// <summary>
        /// Returns CheckFilesReleased for acoustic model files, adding a debug log line when they
        /// are still held.
        /// </summary>
        private bool CheckAcousticModelFilesReleased(bool strict, bool dumpUsages)
        {
            if (!CheckFilesReleased(IsAcousticModelFile, dumpUsages, strict))
            {
                PELVOVANContainer.CurrentLog.Debug("Acoustic model files are not yet written to disk");
                return false;
            }
            return true;
        }

        private bool CheckProfileFilesReleased(bool strict, bool dumpUsages)
        {
            if (!CheckFilesReleased(IsProfileFile, dumpUsages, strict))
            {
                PELVOVANContainer.CurrentLog.Debug("Profile files are not yet written to disk");
                return false;
            }
            return true;
        }

        /// <summary>
        /// selector picks the files, dumpUsages asks for their usages to be dumped when they are
        /// held, and strict is handed to GetCurrentPath. The release check runs once more after
        /// the dump, and that second result is returned.
        /// </summary>
        private bool CheckFilesReleased(Predicate<SapiFile> selector, bool dumpUsages, bool strict)
        {
            List<string> list = new List<string>();
            foreach (SapiFile file in GetSapiConfiguration().Files)
            {
                if (selector(file))
                {
                    list.Add(file.GetCurrentPath(strict));
                }
            }
            if (FileSystemHelper.CheckIfReleased(list))
            {
                return true;
            }
            PELVOVANContainer.CurrentLog.Warn(string.Format("Waiting for {0} files to be released in sesion space", list.Count));
            // Dumping only writes logs and usage dumps; the release state is read again
            // afterwards, so files freed in the meantime still yield true.
            if (dumpUsages)
            {
                foreach (string item in list)
                {
                    PELVOVANContainer.CurrentLog.Warn(string.Format("Trying to free up {0}", item));
                    SessionFilesCheckPoint.DumpActiveSessionDataUsages(item, null, true);
                }
            }
            return FileSystemHelper.CheckIfReleased(list) ? true : false;
        }

        private static bool IsAcousticModelFile(SapiFile file)
        {
            // Acoustic model files without UseCommon; these are a subset of what IsProfileFile
            // selects, which is every file without UseCommon.
            return file.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile) && !file.UseCommon;
        }

        private static bool IsProfileFile(SapiFile file)
        {
            return !file.UseCommon;
        }
    }
}
