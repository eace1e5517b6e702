/*
 * Builds or reuses a cached SAPI speech environment for a user, reporting group and input device,
 * and wraps it in a SpeechEngine that the class keeps as its current engine. The public build
 * method calls the private overload, which scans session folders under the active-session path and
 * loads each folder's ActiveSessionData image under a named mutex. It filters those sessions by
 * owner, group, device, profile type, process and acoustic version, then compares their registered
 * files against database metadata. A rejected candidate is released or torn down, and a new
 * environment with a fresh Guid is created when none fits. Static and instance cleanup methods
 * tear down cached sessions that are not in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
	internal class SapiManagement : AppDataProvider, IDisposable, ISapiManagement
	{
		#region members
		/// <summary>
		/// The engine from the latest successful build; GetSpeechEngine looks it up by Id and
		/// Dispose releases it.
		/// </summary>
		private SpeechEngine m_SpeechEngine;
		#endregion

		#region construction and destruction
		public SapiManagement(PELVOVANDataSite datasite) : base(datasite)
		{
			
		}
		#endregion

		#region static members and methods
		private static DateTime LastCleanupTime = DateTime.UtcNow;
		#endregion

		#region methods
		/// <summary>
		/// Build up a SAPI environment/speech application pool for the given User, InputDeviceType and
		/// ReportingGroup on the given AudioDevice.
		/// </summary>
		/// <param name="user">the User, who wants to recognize speech</param>
		/// <param name="inputDeviceType">specifies the input device to be used</param>
		/// <param name="reportingGroup">the reporting group to be used to build up the SAPI environment</param>
		/// <param name="audioDevice">on which audio device the output is expected</param>
		/// <returns>the speech engine working on the environment/speech application pool</returns>
		public ISpeechEngine BuildUpSAPIProfileAndEngine(User user, InputDeviceType inputDeviceType, ReportingGroup reportingGroup, AudioDevice audioDevice, ProfileType profileType, bool onlyReusableSessions = false)
		{
			// resetEngine is the inverse of onlyReusableSessions, and engineUsage appears only in
			// the log text; for example, onlyReusableSessions = true gives resetEngine = false and
			// engineUsage = 1.
			var resetEngine = !onlyReusableSessions;
			// A null user yields an empty owner name, which is still passed to the resource sync
			// below.
			var ownerName = user == null ? string.Empty : user.LogonName;
			var engineUsage = onlyReusableSessions ? 1 : 2;
			ActiveSessionData activeSessionData = null;
		    SapiConfiguration cfg;
            // The first failure with a known PELVOVAN exception, such as a missing acoustic profile,
            // triggers one sync of user resources and a single retry. Any other exception, or a
            // failure during the retry, is wrapped as an internal error.
            try
            {
				// The private overload returns the configuration and fills activeSessionData with
				// either a reused session or a newly created one.
				cfg = BuildUpSAPIProfileAndEngine(user, reportingGroup, inputDeviceType, audioDevice, profileType, out activeSessionData, onlyReusableSessions);
		    }
		    catch (PELVOVANExceptionBase)
		    {
                // known exceptions like missing acoustic profiles
				PELVOVANContainer.CurrentLog.Info($"Building SAPI profile and engine caused an exception. Trying to fetch remote resources...");
		        if (string.IsNullOrEmpty(ownerName))
		        {
		            PELVOVANContainer.CurrentLog.Warn($"The owner name is empty, which only makes sense on a terminal server (TS or RDS).");
		        }
                // The sync always requests Recognition usage, whatever profileType was asked for.
                AppDataAccess.SyncManager.SynchronizeUserResources(ownerName, inputDeviceType, reportingGroup.Name, SpeechEngineUsage.Recognition);
				// An exception thrown by this retry leaves the method unwrapped, because the
				// sibling catch below does not handle exceptions raised inside another catch block
				// of the same try.
				cfg = BuildUpSAPIProfileAndEngine(user, reportingGroup, inputDeviceType, audioDevice, profileType, out activeSessionData, onlyReusableSessions);
                PELVOVANContainer.CurrentLog.Info($"Remote asset download and retry finished successfully.");
			}
		    catch (Exception e)
		    {
				PELVOVANContainer.CurrentLog.Error("Building SAPI profile and engine failed.", e);
			    throw new PELVOVANInternalErrorException("Error getting all user resources.", e, true);
		    }
			// Second phase: the environment is built from cfg. An internal error here triggers a
			// resource sync, then a full rebuild of both the configuration and the session before
			// the environment is built again.
			try
			{
			    var text = $"Building up the SAPI environment for engine usage {engineUsage}...";
                // The reuse flag from the session data and the reset flag tell
                // BuildSapiEnvironment whether it is working on a reused environment and whether
                // to reset the engine.
                cfg.BuildSapiEnvironment(activeSessionData.IsReusedEnvironment, resetEngine, text);
				activeSessionData.UpdateAcousticAdaptedMaterial();
			}
			catch (PELVOVANInternalErrorException ex)
			{
				try
				{
					PELVOVANContainer.CurrentLog.Info($"Building SAPI profile and engine caused an exception. Trying to fetch remote resources...", ex);
					if (string.IsNullOrEmpty(ownerName))
					{
						PELVOVANContainer.CurrentLog.Warn($"The owner name is empty, which only makes sense for LC (owner={ownerName}).");
					}
					AppDataAccess.SyncManager.SynchronizeUserResources(ownerName, inputDeviceType, reportingGroup.Name, SpeechEngineUsage.Recognition);
					// The rebuild goes through the whole candidate scan again, so it may pick a
					// different cached session or create one with a new Guid. Any failure in this
					// block is wrapped as an internal error.
					cfg = BuildUpSAPIProfileAndEngine(user, reportingGroup, inputDeviceType, audioDevice, profileType, out activeSessionData, onlyReusableSessions);
					cfg.BuildSapiEnvironment(activeSessionData.IsReusedEnvironment, resetEngine, $"Building up the SAPI environment for engine usage {engineUsage}...");
					activeSessionData.UpdateAcousticAdaptedMaterial();
				}
				catch (Exception e)
				{
					throw new PELVOVANInternalErrorException("Building up IDL from SAPI speech resources failed.", e, true);
				}
			}
#pragma warning disable CS0618 // Type or member is obsolete
			catch (ArgumentNullException ex)
			{
				if (ex.ParamName == "rulesBasePath")
				{
					throw new PELVOVANInternalErrorException("Constructing IDL from SAPI speech resources failed.", ex, true);
				}
			}
#pragma warning restore CS0618 // Type or member is obsolete
			catch (NullReferenceException e)
			{
				PELVOVANContainer.CurrentLog.Error("Constructing IDL from SAPI speech resources failed.", e);
				throw new PELVOVANInternalErrorException("Constructing IDL from SAPI speech resources failed.", e, true);
			}

			// The new engine replaces the stored reference and is what GetSpeechEngine and Dispose
			// act on afterwards.
			m_SpeechEngine = new SpeechEngine(cfg, activeSessionData);
			return m_SpeechEngine;
		}

		public ISpeechEngine GetSpeechEngine(Guid engineId)
		{
			// Only the engine from the last build-up can be looked up. If none was built,
			// m_SpeechEngine is null and this line throws a NullReferenceException, not the PELVOVAN
			// error.
			if (m_SpeechEngine.Id == engineId) return m_SpeechEngine;
			throw new PELVOVANInternalErrorException("No Speech Engine availlable.");
		}

		/// <summary>
		/// Candidates come from GetActiveSessions for this system's Guid, with the timeout passed
		/// through and reported in milliseconds in the log. Sessions still marked in use are
		/// skipped and the rest are torn down.
		/// </summary>
		public void CleanupEnvironments(int timeout)
		{
			var systemGuid = AppDataAccess.ClientDatasiteHeader.SystemGuid;
			var activeSessions = ActiveSessionData.GetActiveSessions(systemGuid, Guid.Empty, timeout);
			PELVOVANContainer.CurrentLog.Info($"Trying to clean up SAPI environments unused for at least {timeout:D}ms. Found {activeSessions.Length:D} candidate(s).");
			if (activeSessions.Length > 0)
			{
				foreach (var data in activeSessions)
				{
					if (data.IsInUse)
						PELVOVANContainer.CurrentLog.Debug($"Won't tear down {data}; it's still in use.");
					else
					{
						PELVOVANContainer.CurrentLog.Debug($"{data} will be torn down; it's not used anymore.");
						data.TearDown();
					}
				}
			}
            PELVOVANContainer.CurrentLog.Info($"Cleanup SAPI environments unused for at least {timeout:D}ms is done.");
        }
		#endregion

		#region IDisposable support
		/// <summary>
		/// Only the current engine is disposed. The field is cleared, so a second call does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			m_SpeechEngine?.Dispose();
			m_SpeechEngine = null;
		}
		#endregion

		/// <summary>
		/// Unlike CleanupEnvironments, this passes 0 to GetActiveSessions and does its own age
		/// check on LastUseTime. For example, with maximumUnusedHours = 24, an idle session last
		/// used 30 hours ago gives TotalHours 30 &gt; 24 and is torn down. One idle for exactly 24
		/// hours stays, because the comparison is strict.
		/// </summary>
		internal static void Cleanup(double maximumUnusedHours)
		{
			PELVOVANContainer.CurrentLog.Debug("Cleanup cached Remote SAPI Environments...");
			var systemGuid = AppDataAccess.ClientDatasiteHeader.SystemGuid;
			var model = ActiveSessionData.GetActiveSessions(systemGuid, Guid.Empty, 0);
			foreach (var session in model)
			{
				if (!session.IsInUse)
				{
					var lastUse = session.LastUseTime;
					var duration = DateTime.UtcNow - lastUse;
					if (duration.TotalHours > maximumUnusedHours)
					{
						PELVOVANContainer.CurrentLog.Info($"SAPI Environment {session.Id} unused for {duration.TotalHours} hours (Maximum = {maximumUnusedHours} hours). Requesting cleanup.");
						session.TearDown();
					}
				}
			}
			LastCleanupTime = DateTime.UtcNow;
			PELVOVANContainer.CurrentLog.Debug("Cleanup cached Remote SAPI Environments aborted.");
		}

		#region Reuse

		/// <summary>
		/// Result codes from IsReusable; each call returns exactly one of them. OK is the only
		/// value that allows reuse, and the caller releases the session on FileLocked but tears it
		/// down for every other failure.
		/// </summary>
		private enum ReuseDescription
		{
			OK = 0x00,
			HashMismatch = 0x01,
			SizeMismatch = 0x02,
			ResourceCorrupt = 0x04,
			FileCountMismatch = 0x1001,
			FileNotRegistered = 0x1002,
			FileDoesNotExist = 0x1004,
			LeftoverFileFound = 0x1008,
			FileNotAvailableInDatabase = 0x1010,
			FileLocked = 0x1040,
		}

		/// <summary>
		/// Collects files queued by IsReusable for a later integrity check. CheckReservations runs
		/// only after a candidate has been accepted and the connection scope has closed, so a fresh
		/// instance per candidate keeps the checks limited to the accepted session.
		/// </summary>
		private sealed class CheckChangesForReuse
		{
			private class ResourceItem
			{
				private readonly string m_Path;
				private readonly string m_Hash;
				private readonly long m_Size;
				private readonly FilePropertyFlags m_Flags;

				internal ResourceItem(string path, string hash, long size, FilePropertyFlags flags)
				{
					m_Path = path;
					m_Hash = hash;
					m_Size = size;
					m_Flags = flags;
				}

				/// <summary>
				/// Recomputes the hash of the file on disk and compares it, together with the
				/// current length, to the release values stored at queue time. The hash is compared
				/// case-insensitively, and any mismatch is logged and thrown as
				/// PELVOVANSpeechResourceException.
				/// </summary>
				internal void ThrowIfIntegrityFailed(Guid environmentGuid, string creatorProcess)
				{
					FileInfo info;
					string hashAtRelease;
#pragma warning disable CA2000 // Dispose objects before losing scope
					CustomMutex hashingMutex = null;
#pragma warning restore CA2000 // Dispose objects before losing scope
					try
					{
						// Only paths ending in Data.irs are hashed while holding the global named
						// mutex, created with a timeout value of 60000. The finally block disposes
						// that mutex even if locking or hashing throws.
						if (m_Path.EndsWith("Data.irs"))
						{
							hashingMutex = new CustomMutex("HashingIrsFile", $"{Configuration.Common.PathSeparator}BaseNamedObjects{Configuration.Common.PathSeparator}Global", 60000);
							hashingMutex.OpenAndLock();
						}
						info = new FileInfo(m_Path);
						hashAtRelease = Cryptography.ComputeHash(info);
					}
					finally
					{
						if (hashingMutex != null)
						{
							hashingMutex.Dispose();
							hashingMutex = null;
						}
					}

					// info.Length is read after the mutex has been released; the hash was taken
					// while it was held.
					if (info.Length != m_Size || !m_Hash.Equals(hashAtRelease, StringComparison.OrdinalIgnoreCase))
					{
						var msg = $"{environmentGuid}: Resource {creatorProcess}'s reservation corrupt for file flags {m_Flags}. Size {info.Length:D} / {m_Size:D}; Hash {hashAtRelease} / {m_Hash}.";
						PELVOVANContainer.CurrentLog.Error(msg);
						throw new PELVOVANSpeechResourceException(msg);
					}
				}
			}

			private readonly List<ResourceItem> resourcesToVerify = new List<ResourceItem>();
			private Guid environmentGuid;
			private string creatorProcess;

			/// <summary>
			/// The Guid and creator process are used only to build the error message in
			/// ThrowIfIntegrityFailed.
			/// </summary>
			internal void SetEnvironment(Guid ignoreEnvironmentGuid, string process)
			{
				environmentGuid = ignoreEnvironmentGuid;
				creatorProcess = process;
			}

			internal void AddResourceToReserveCheck(string path, string hash, long size, FilePropertyFlags flags)
			{
				resourcesToVerify.Add(new ResourceItem(path, hash, size, flags));
			}

			/// <summary>
			/// Items are checked in the order they were queued; the first failure throws and the
			/// remaining items are not checked. An empty list does nothing.
			/// </summary>
			internal void CheckReservations()
			{
				foreach (var resourceItem in resourcesToVerify)
					resourceItem.ThrowIfIntegrityFailed(environmentGuid, creatorProcess);
			}
		}

		/// <summary>
		/// Compares the session's registered files with the files the new configuration needs and
		/// returns the first reason reuse is not possible. Along the way it queues files for a
		/// later integrity check in checkChangesForReuse.
		/// </summary>
		static private ReuseDescription IsReusable(ActiveSessionData data, SapiConfiguration cfg, ref CheckChangesForReuse checkChangesForReuse)
		{
			checkChangesForReuse.SetEnvironment(cfg.EnvironmentGuid, data.CreatorProcess);
			// When the counts differ, the result is FileCountMismatch before any single file is
			// examined.
			if (data.Files.Count != cfg.Files.Count)
			{
				foreach (var file in cfg.Files)
				{
					try
					{
						var exists = data.Files.ContainsKey(file.Key);
					}
					catch (Exception e)
					{
						PELVOVANContainer.CurrentLog.Warn($"File not found for cfg {file.Key}", e);
					}
				}

				return ReuseDescription.FileCountMismatch;
			}

			var currentLog = PELVOVANContainer.CurrentLog;
			using (var connection = cfg.DataSite.CreateConnection($"Checking if sapi file can be reused", false))
			{
				foreach (var sapiFile in cfg.Files)
				{
					// For each file the checks run in this order: registered in the session,
					// present on disk, not locked, has a source file, still in the database, and
					// finally the size and hash comparisons.
					if (!data.Files.ContainsKey(sapiFile.Key))
					{
						return ReuseDescription.FileNotRegistered;
					}
					var fileInfoData = data.Files[sapiFile.Key];
					var targetPath = fileInfoData.Path;
					if (fileInfoData.ShouldExist)
					{
						if (!File.Exists(targetPath))
						{
							currentLog.Warn($"Rejecting ({cfg.EnvironmentGuid}: {ReuseDescription.FileDoesNotExist}) '{targetPath}'; size and hash at buildup: [{fileInfoData.SizeAtBuildup}/{fileInfoData.HashAtBuildup}]");
							return ReuseDescription.FileDoesNotExist;
						}

						// Files with UseCommon skip the lock test. For other files, a lock makes
						// the handle tool list the locking processes before the session is
						// rejected.
						if (!sapiFile.UseCommon && FileSystemHelper.IsFileLocked(targetPath))
						{
							currentLog.Error($"Rejecting ({cfg.EnvironmentGuid}: {ReuseDescription.FileLocked}) {sapiFile.Key} '{targetPath}' as it's already locked. Release functions will not be able to distinguish between corrupt and reused files; using handle.exe to get locking pids...");
							Handles.GetMutexOrFileRelatedProcessesUsingHandleExe(targetPath, $"{Configuration.Common.PathSeparator}BaseNamedObjects{Configuration.Common.PathSeparator}Global", null);
							return ReuseDescription.FileLocked;
						}
					}

					// A file with no source in the configuration is acceptable unless the session
					// had copied it; a copied one counts as a leftover.
					var splSapiFile = cfg.GetSourceFile(sapiFile);
					if (splSapiFile == null)
					{
						if (fileInfoData.Copied)
						{
							currentLog.Warn($"Rejecting ({cfg.EnvironmentGuid}: {ReuseDescription.LeftoverFileFound}) '{targetPath}' as it's found in localizeddcp before it should be (by data schema).");
							return ReuseDescription.LeftoverFileFound;
						}
						continue;
					}

					// Fresh database metadata for the source file, used as the reference for the
					// size and hash comparisons below.
					var newDnaFileInfoData = new FileInfoData(cfg.DataSite, splSapiFile.DatabasePath, true);
					var dnaFileExists = newDnaFileInfoData.FileExists;

					if (!dnaFileExists && fileInfoData.Copied)
					{
						var targetFileExists = File.Exists(targetPath);
						currentLog.Warn($"Rejecting ({cfg.EnvironmentGuid}: {ReuseDescription.FileNotAvailableInDatabase}) '{targetPath}' as it's not available({dnaFileExists}) in database anymore (shouldn't fail on TS due to previous checks). Path: {fileInfoData.CopyOf} (Exists: {dnaFileExists}) Db Meta Info: {newDnaFileInfoData.FileMetaInfo} Data: {newDnaFileInfoData.FileInfo}. befInfo: ({fileInfoData.Copied}, {targetFileExists}).");
						return ReuseDescription.FileNotAvailableInDatabase;
					}

					if (dnaFileExists)
					{
						// Flag derivation example: in an AcousticAdaptation session, a file
						// flagged PelvovanAcousticModelFile gives isPelvovanAcousticAdaptedFile
						// true. isPelvovanAcousticProfileFile stays false, because that requires
						// ReportingGroupAdaptation.
						var shouldUpdateAfterBuildup = ActiveSessionData.ProfileTypeForRecognition(data.ProfileType);
						var isAcousticProfile = data.ProfileType == ProfileType.AcousticAdaptation;
						var isReportingGroupAdaptation = data.ProfileType == ProfileType.ReportingGroupAdaptation;
						var isPelvovanAcousticModelFile = (fileInfoData.Flags & FilePropertyFlags.PelvovanAcousticModelFile) == FilePropertyFlags.PelvovanAcousticModelFile;
						var isPelvovanLanguageModelFile = (fileInfoData.Flags & FilePropertyFlags.PelvovanLanguageModelFile) == FilePropertyFlags.PelvovanLanguageModelFile;
						var isPelvovanAcousticProfileFile = isPelvovanAcousticModelFile && isReportingGroupAdaptation;
						var isPelvovanAcousticAdaptedFile = isPelvovanAcousticModelFile && isAcousticProfile;
						var createdByRecognition = (fileInfoData.Flags & FilePropertyFlags.CreatedDuringRecognition) == FilePropertyFlags.CreatedDuringRecognition;
						// True only when both PELVOVANConfigurationAdapt and
						// BooleanNGramRsGroupTxtFile are set; one of them alone is not enough.
						var shouldVerifyRuntimeAdaptationLmSize = (fileInfoData.Flags & (FilePropertyFlags.PELVOVANConfigurationAdapt | FilePropertyFlags.BooleanNGramRsGroupTxtFile)) == (FilePropertyFlags.PELVOVANConfigurationAdapt | FilePropertyFlags.BooleanNGramRsGroupTxtFile);
						var sizeCanBeUpdatedAfterBuildup = shouldUpdateAfterBuildup && (isPelvovanAcousticModelFile || createdByRecognition);
						var lmSizeChangesAreOk = shouldVerifyRuntimeAdaptationLmSize && isReportingGroupAdaptation;
						var modelResourceWasAdapted = isPelvovanAcousticAdaptedFile && fileInfoData.SizeAtRelease == newDnaFileInfoData.Size;
						var modelResourceWasAdaptedByMatchingHash = isPelvovanAcousticAdaptedFile && fileInfoData.HashAtRelease.Equals(newDnaFileInfoData.HashString, StringComparison.OrdinalIgnoreCase);
						// A size change between buildup and release is rejected for acoustic model
						// files in reporting-group adaptation. It is also rejected for
						// language-model files not created during recognition when the session is
						// acoustic adaptation or a recognition type. Because && binds tighter than
						// ||, the createdByRecognition and profile conditions apply only to the
						// language-model part.
						if (fileInfoData.SizeAtBuildup != fileInfoData.SizeAtRelease)
						{
							if (isPelvovanAcousticProfileFile || isPelvovanLanguageModelFile && !createdByRecognition && (isAcousticProfile || shouldUpdateAfterBuildup))
							{
								currentLog.Error($"{cfg.EnvironmentGuid}: {ReuseDescription.ResourceCorrupt} '{data.CreatorProcess}' has reserved resource and can't update it (Flags: {fileInfoData.Flags}) '{targetPath}' size/hash at buildup: [{fileInfoData.SizeAtBuildup}]=>[{fileInfoData.SizeAtRelease}].");
								return ReuseDescription.ResourceCorrupt;
							}
						}
						// Same rule for a hash change between buildup and release. Here the hashes
						// are compared with != (ordinal, case-sensitive), while the database
						// comparisons below ignore case.
						if (fileInfoData.HashAtBuildup != fileInfoData.HashAtRelease)
						{
							if (isPelvovanAcousticModelFile && isReportingGroupAdaptation || isPelvovanLanguageModelFile && !createdByRecognition && (isAcousticProfile || shouldUpdateAfterBuildup))
							{
								currentLog.Error($"{cfg.EnvironmentGuid}: {ReuseDescription.ResourceCorrupt} '{data.CreatorProcess}' has reserved resource and can't update it (Flags: {fileInfoData.Flags}) '{targetPath}' hash/size at buildup: [{fileInfoData.HashAtBuildup}/{fileInfoData.SizeAtBuildup}]=>[{fileInfoData.HashAtRelease}/{fileInfoData.SizeAtRelease}].");
								return ReuseDescription.ResourceCorrupt;
							}
						}
						// Buildup size versus database size is tolerated for runtime LM files in
						// reporting-group adaptation, or for an adapted acoustic model whose
						// release size equals the database size. Example: buildup 100, release
						// 120, database 120 for an acoustic model file in AcousticAdaptation
						// passes here and in the release check below.
						if (fileInfoData.SizeAtBuildup != newDnaFileInfoData.Size)
						{
							if(!(lmSizeChangesAreOk || modelResourceWasAdapted))
							{
								return ReuseDescription.SizeMismatch;
							}
						}
						// Release size versus database size is tolerated only when the profile
						// type allows updates after buildup and the file is an acoustic model or
						// was created during recognition.
						if (fileInfoData.SizeAtRelease != newDnaFileInfoData.Size)
						{
							if(!sizeCanBeUpdatedAfterBuildup)
							{
								currentLog.Error($"{cfg.EnvironmentGuid}: {ReuseDescription.SizeMismatch} '{data.CreatorProcess}' has reserved resource and can't update it (Flags: {fileInfoData.Flags}) '{targetPath}' size at release: [{fileInfoData.SizeAtRelease}], on database: [{newDnaFileInfoData.Size}].");
								return ReuseDescription.SizeMismatch;
							}
						}

						// Hash counterpart of the buildup-size check, except that an adapted
						// acoustic model must match the database by hash rather than by size.
						if (!fileInfoData.HashAtBuildup.Equals(newDnaFileInfoData.HashString, StringComparison.OrdinalIgnoreCase))
						{
							if (!(lmSizeChangesAreOk || modelResourceWasAdaptedByMatchingHash))
							{
								return ReuseDescription.HashMismatch;
							}
						}

						// Hash counterpart of the release-size check, with the same
						// sizeCanBeUpdatedAfterBuildup exemption.
						if (!fileInfoData.HashAtRelease.Equals(newDnaFileInfoData.HashString, StringComparison.OrdinalIgnoreCase))
						{
							if (!sizeCanBeUpdatedAfterBuildup)
							{
								return ReuseDescription.HashMismatch;
							}
						}

						// Queues only files that should exist, and only when verification is
						// enabled in configuration; the stored release hash and size become the
						// expected values.
						if (Configuration.DataManagement.VerifyReusedSpeechResources)
						{
							if (fileInfoData.ShouldExist)
							{
								checkChangesForReuse.AddResourceToReserveCheck(targetPath, fileInfoData.HashAtRelease, fileInfoData.SizeAtRelease, fileInfoData.Flags);
							}
						}
					}
				}
			}

			return ReuseDescription.OK;
		}
		#endregion

		#region helpers
		/// <summary>
		/// Returns null unless both user and device are given and the stored calibration holds an
		/// entry for that device and terminal client name; a null or empty client name is logged as
		/// "[all]".
		/// </summary>
		private static InputDeviceCalibrationData GetClientTypeCalibrationData(User user, AudioDevice device, string wtsClientName)
		{
			PELVOVANContainer.CurrentLog.Debug($"Getting calibration info for user {user}, audio device {(device == null ? "[none]" : device.ToString())}, wtsClient {(string.IsNullOrEmpty(wtsClientName) ? "[all]" : wtsClientName)}.");
			InputDeviceCalibrationData result = null;
			if (user != null && device != null)
			{
				var calibration = UserAudioCalibration.Load(user.Guid, user.LogonName);
				if (calibration.ContainsCalibrationData(device, wtsClientName))
				{
					result = calibration.GetInputDeviceCalibrationData(device, wtsClientName);
				}
			}
			return result;
		}

		/// <summary>
		/// The fallback name takes part in session matching like a real name, so it only matches
		/// sessions created under the same fallback.
		/// </summary>
		private static string GetCreatorProcess()
		{
			try
			{
				return PELVOVANContainer.ProcessInfo.ProcessName;
			}
			catch
			{
				return "Unknown process";
			}
		}

		private static SpeechEngineUsage GetSpeechEngineUsage(ProfileType profileType)
		{
			switch (profileType)
			{
				case ProfileType.FrontendRecognition:
				case ProfileType.FrontendRemoteRecognition:
				case ProfileType.DeferredRecognition:
					return SpeechEngineUsage.Recognition;
				case ProfileType.AcousticAdaptation:
					return SpeechEngineUsage.AcousticAdaptation;
				case ProfileType.ReportingGroupAdaptation:
					return SpeechEngineUsage.ReportingGroupAdaptation;
				case ProfileType.Unspecified:
				default:
					return SpeechEngineUsage.Unspecified;
			}
		}

		/// <summary>
		/// For a null user, the assignment and profile checks are skipped and the profile stays
		/// null. The caller then uses acoustic version 0 and NotInitializedId as the user id.
		/// </summary>
		private Tuple<User, ReportingGroup, AcousticProfile> GetResourcesForEnvironment(User user, ReportingGroup reportingGroup, InputDeviceType inputDeviceType)
		{
			if (user != null && !ClientSite.ReportingGroupAssignmentAdapter.IsUserAssignedToReportingGroup(user.Id, reportingGroup.Id))
			{
				throw new PELVOVANUserIsNotAssignedToReportingGroupException(user.LogonName, reportingGroup.Name);
			}

			AcousticProfile profile = null;
			if (user != null)
			{
				profile = ClientSite.AcousticProfileAdapter.GetUserProfile(user, reportingGroup.Language, inputDeviceType);
				if (profile == null)
				{
					throw new PELVOVANAcousticProfileNotAssignedException(user.LogonName, reportingGroup.Language, inputDeviceType);
				}
			}
			return new Tuple<User, ReportingGroup, AcousticProfile>(user, reportingGroup, profile);
		}

		/// <summary>
		/// Returns a configuration for either a reused cached session or a new one with a fresh
		/// Guid. A reused session's queued files are verified only after the connection is closed.
		/// </summary>
		private SapiConfiguration BuildUpSAPIProfileAndEngine(User user, ReportingGroup reportingGroup, InputDeviceType inputDeviceType, AudioDevice audioDevice, ProfileType profileType, out ActiveSessionData sessionData, bool onlyReusableSessions)
		{
			var logInfo = $"BuildUpSAPIProfileAndEngine({user}, {reportingGroup}, {inputDeviceType}, {audioDevice}, {profileType})";

			sessionData = null;
			SapiConfiguration cfg = null;
			CheckChangesForReuse checkChangesForReuse = new CheckChangesForReuse();
			var foundReusableEnvironment = false;
			using (var connection = ClientSite.CreateConnection(logInfo))
			{
				var userName = user == null ? string.Empty : user.LogonName;
				var resources = GetResourcesForEnvironment(user, reportingGroup, inputDeviceType);
				var calibration = user == null ? null : GetClientTypeCalibrationData(resources.Item1, audioDevice, WTSInfo.WTSClientName);

				var acousticProfileVersion = resources.Item3 == null ? 0 : resources.Item3.Version;
				var userId = resources.Item1 == null ? UniqueObject<long>.NotInitializedId : resources.Item1.Id;
				var reportingGroupId = resources.Item2.Id;
				var creatorProcessName = GetCreatorProcess();

				// A cache scan happens only when the profile type is reusable, caching is not
				// disabled and the session folder exists; otherwise a new environment is created
				// straight away.
				if (ActiveSessionData.ReusableProfileType(profileType) &&
				    !Configuration.DataManagement.DisableProfileCaching &&
				    Directory.Exists(CommonConfiguration.ActiveSessionPath))
                {
                    var directories = Directory.GetDirectories(CommonConfiguration.ActiveSessionPath);
					var candidates = directories.Where(DirectoryBelongsToThisProcess);
					foreach (var candidate in candidates)
					{
						var imagePath = Path.Combine(candidate, "ActiveSessionData.Image");
						// Each candidate passes three stages: the image loads under its mutex, the
						// identity fields match, and a second load under the mutex shows it is not
						// in use.
						if (LoadActiveSessionData(out sessionData, candidate, imagePath))
						{
							if (ActiveSessionDataIsUsable(ref sessionData, userId, reportingGroupId, creatorProcessName, inputDeviceType, profileType, acousticProfileVersion))
							{
								var lastUseTime = DateTime.MinValue;
								if (ReusePossible(imagePath, ref sessionData, ref lastUseTime))
								{
									cfg = new SapiConfiguration(ClientSite, sessionData.Id, resources, calibration, GetSpeechEngineUsage(profileType));
									// A fresh checker per candidate means files queued for a
									// rejected candidate are never verified.
									checkChangesForReuse = new CheckChangesForReuse();
									var result = IsReusable(sessionData, cfg, ref checkChangesForReuse);
									if (result != ReuseDescription.OK)
									{
										var hoursUnused = DateTime.UtcNow - lastUseTime;
										// A locked file leads to a release with the use time
										// captured before Touch; every other rejection tears the
										// session down. A failing release is only logged.
										if (result == ReuseDescription.FileLocked)
										{
											try
											{
												sessionData.Release(lastUseTime);
											}
											catch (Exception e)
											{
												PELVOVANContainer.CurrentLog.Warn($"Release for reused {sessionData.Id} failed", e);
											}
										}
										else
										{
											sessionData.TearDown();
										}
									}
									else
									{
										// Marking the session as reused makes the public method
										// pass this flag to BuildSapiEnvironment.
										sessionData.IsReusedEnvironment = true;
										sessionData.DumpAsdFolder("Reusing", "asdump.txt");
										foundReusableEnvironment = true;

										// Stops at the first reusable environment.
										// checkChangesForReuse holds only the items queued for
										// this candidate.
										break;
									}
								}
							}
						}
					}

					// No candidate passed all checks, so a new environment is created and the
					// reservation check is skipped.
					if (!foundReusableEnvironment)
					{
						cfg = new SapiConfiguration(ClientSite, Guid.NewGuid(), resources, calibration, GetSpeechEngineUsage(profileType));
						sessionData = new ActiveSessionData(cfg, profileType, onlyReusableSessions);
						return cfg;
					}
				}
				else
				{
					cfg = new SapiConfiguration(ClientSite, Guid.NewGuid(), resources, calibration, GetSpeechEngineUsage(profileType));
					sessionData = new ActiveSessionData(cfg, profileType, onlyReusableSessions);
					return cfg;
				}
			}

			// Reached only for a reused session; a failed integrity check throws out of this
			// method.
			checkChangesForReuse.CheckReservations();

			return cfg;
		}

		/// <summary>
		/// Locks the per-session named mutex (timeout value 5000) while reading the image. A
		/// missing image returns false, and any exception, including a failed lock, is logged and
		/// also returns false.
		/// </summary>
		private bool LoadActiveSessionData(out ActiveSessionData data, string candidate, string imagePath)
		{
			var id = ActiveSessionData.GetActiveSessionDataIdFromFolderPath(candidate);
			data = null;
			try
			{
				using (CustomMutex dataMutex = new CustomMutex(id, $"{Configuration.Common.PathSeparator}BaseNamedObjects", 5000))
				{
					dataMutex.OpenAndLock();
					if (File.Exists(imagePath))
					{
						data = new ActiveSessionData(imagePath);
					}
					else
					{
						return false;
					}
				}
			}
			catch (Exception e)
			{
				PELVOVANContainer.CurrentLog.Error($"Loading image from {imagePath} failed.", e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// A mismatched system Guid, match id or acoustic version marks the session as stale, and
		/// it is torn down. A mismatch in user, group, device, profile type or process only skips
		/// the session. The system check is skipped when the current system Guid is empty.
		/// </summary>
		private bool ActiveSessionDataIsUsable(ref ActiveSessionData data, long userId, long reportingGroupId, string creatorProcessName, InputDeviceType inputDeviceType, ProfileType profileType, int acousticModelVersion)
		{
			var systemGuid = AppDataAccess.ClientDatasiteHeader.SystemGuid;
			if (systemGuid != Guid.Empty)
			{
				if (!data.CentralDbId.Equals(systemGuid))
				{
					PELVOVANContainer.CurrentLog.Warn($"{data.Id}'s system guid {systemGuid} does not match current system {data.CentralDbId}.");
					data.TearDown();
					return false;
				}
			}

			var asdLcMatchId = Configuration.DataManagement.AsdLcMatchId;
			if (data.ActiveSessionGuid != asdLcMatchId)
			{
				data.TearDown();
				return false;
			}

			if (data.UserId != userId)
			{
				return false;
			}
			if (data.ReportingGroupId != reportingGroupId)
			{
				return false;
			}

			if (data.Device != inputDeviceType)
			{
				return false;
			}

			if (data.ProfileType != profileType)
			{
				return false;
			}

			if (!creatorProcessName.Equals(data.CreatorProcess))
			{
				return false;
			}

			if (data.AcousticModelVersion != acousticModelVersion)
			{
				data.TearDown();
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Reloads the image under the session mutex so the in-use state is current, refuses
		/// sessions in use, and returns the previous LastUseTime before Touch updates it. The mutex
		/// is disposed on every path, but errors from creating or locking it propagate to the
		/// caller.
		/// </summary>
		private bool ReusePossible(string imagePath, ref ActiveSessionData sessionData, ref DateTime lastUseTime)
		{
			CustomMutex dataMutex = null;
			try
			{
				dataMutex = new CustomMutex(sessionData.Id.ToString(), $"{Configuration.Common.PathSeparator}BaseNamedObjects", 5000);
				dataMutex.OpenAndLock();
				try
				{
					if (File.Exists(imagePath))
					{
						sessionData = new ActiveSessionData(imagePath);
					}
					else
					{
						return false;
					}
				}
				catch (Exception e)
				{
					PELVOVANContainer.CurrentLog.Error($"Loading image from {imagePath} failed.", e);
					return false;
				}

				if (sessionData.IsInUse)
				{
					return false;
				}
				lastUseTime = sessionData.LastUseTime;
				sessionData.Touch();
			}
			finally
			{
				if (dataMutex != null)
				{
					dataMutex.Dispose();
					dataMutex = null;
				}
			}

			return true;
		}

		/// <summary>
		/// A substring test: any folder path that contains the process name anywhere counts as
		/// belonging to this process.
		/// </summary>
		private static bool DirectoryBelongsToThisProcess(string candidate)
		{
			var name = PELVOVANContainer.ProcessInfo.ProcessName;
			return candidate.Contains(name);
		}
		#endregion
	}
}
