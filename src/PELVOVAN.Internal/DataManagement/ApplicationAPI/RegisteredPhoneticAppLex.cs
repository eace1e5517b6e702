/*
 * Registers a phonetic application lexicon file with the speech wrapper for one language and
 * environment guid, and records it in a registry category so it can be removed later. The
 * constructor calls RegisterApplex. Under a global mutex, that method writes a subkey named from
 * the language and guid, stores the file path beneath it, and then calls the wrapper. Dispose
 * unregisters only when registration returned true. CheckForLeftoverPhoneticApplex scans the
 * category for "PApplex_" subkeys, deletes each recorded file, reads its language and unregisters
 * it; the constructor runs it when registration throws.
 */
using System;
using System.IO;

using PELVOVAN.Internal.Common;

using PELVOVAN.Internal.Common.Utils;

using PELVOVAN.Internal.Core;
using SapiWrapperClr;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
	public partial class RegisteredPhoneticAppLex : IDisposable
	{
		/// <summary>
		/// Environment id given to the constructor; it becomes the guid part of the lexicon name
		/// and the unregister key.
		/// </summary>
		private Guid _registrationID;
		private long _reportingGroupId;
		private SRLanguage _srLanguage;
		/// <summary>
		/// Gates the unregister in Dispose; it stays false when the file is missing or registration
		/// was logged as failed.
		/// </summary>
		private bool _isRegistered;
		/// <summary>
		/// Set only when an exception escapes RegisterApplex; a plain false return leaves it false,
		/// and Failed() reports it.
		/// </summary>
		private bool _registrationFailed;
		private string _fileNameWithPath;

		public RegisteredPhoneticAppLex(long reportingGroupId, SRLanguage language, Guid environmentId, string appLexFileNameWithPath)
		{
			this._registrationID = environmentId;
			this._srLanguage = language;
			this._reportingGroupId = reportingGroupId;
			this._registrationFailed = false;
			this._fileNameWithPath = appLexFileNameWithPath;

			try
			{
				this._isRegistered = RegisterApplex(this._reportingGroupId, language, this._registrationID, this._fileNameWithPath);
			}
			catch (Exception ex)
			{
				this._isRegistered = false;
				this._registrationFailed = true;
				try
				{
					// Cleanup errors are swallowed so the constructor itself never throws.
					CheckForLeftoverPhoneticApplex();
				}
				catch (Exception)
				{ }
			}
		}

		/// <summary>
		/// Checks for remaining applexes that are not removed from the registry.
		/// </summary>
		public static bool CheckForLeftoverPhoneticApplex()
		{
			CustomMutex lockControl = null;
			bool allRemoved = true;
			try
			{
				// Ensure single thread execution
				lockControl = new CustomMutex("Global", mutexName, 60000);
				// The mutex is held for the whole scan and released in the finally block.
				lockControl.OpenAndLock();

				// Forcefully remove all remaining applexes that are not removed from registry
				using(CustomRegistryKey rootCategory = new CustomRegistryKey(GetCategoryName(), CustomRegistryKey.AccessMode.ReadOnly, false))
				{
					string[] pendingPApplexName = rootCategory.SubKeyNames;

					foreach (string item in pendingPApplexName)
					{
						// Finding any matching subkey sets allRemoved to false before removal is
						// attempted.
						if (item.Contains("PApplex_"))
						{
							PELVOVANContainer.CurrentLog.Error(string.Format("Unloading pending PApplex_ registry value {0}.", item));
							allRemoved = false;
							// Get registration id
							string tempRegistrationId = item.Substring(item.IndexOf("PApplex_") + "PApplex_".Length, Guid.NewGuid().ToString().Length);
							Guid registrationID = Guid.Parse(tempRegistrationId);
							// Get full applex path
							string fullPathApplex = KeyFullPath;
							try
							{
								var _applexStoreKeyName = string.Format("{0}\\{1}", item, REGISTRYKEY_VALUE_OWNERINSTANCE);
								// Reads the lexicon path from the item's owner-instance subkey and
								// deletes that file if it exists.
								using (var instanceRegistryValue = new CustomRegistryKey(Path.Combine(GetCategoryName(), _applexStoreKeyName), CustomRegistryKey.AccessMode.ReadOnly, false))
								{
									fullPathApplex = instanceRegistryValue.GetStringValue(REGISTRYKEY_VALUE_APPLEX_FULLPATH);

									if (System.IO.File.Exists(fullPathApplex))
									{
										System.IO.File.Delete(fullPathApplex);
										PELVOVANContainer.CurrentLog.Warn(string.Format("Forcefully unloading item {0} with applex from location {1}.", instanceRegistryValue, fullPathApplex));
									}
								}
							}
							catch(Exception ex)
							{
								PELVOVANContainer.CurrentLog.Error(string.Format("Unable to forcefully remove registry item {0} for applex from location {1}.", item, fullPathApplex), ex);
							}

							// -1 is the sentinel for "language unknown"; it is also the default
							// passed to GetIntValue.
							var srLanguageInt = -1;
							try
							{
								var _keyRootOwnerInstance = string.Format("{0}\\{1}", item, REGISTRYKEY_NAME_LANGUAGE);
								using(var instanceRegistryValue = new CustomRegistryKey(Path.Combine(GetCategoryName(), _keyRootOwnerInstance), CustomRegistryKey.AccessMode.ReadOnly, false))
								{
									srLanguageInt = instanceRegistryValue.GetIntValue(REGISTRYKEY_VALUE_LANGUAGE, srLanguageInt);
								}
							}
							catch (Exception ex)
							{
								PELVOVANContainer.CurrentLog.Error(string.Format("Unable to get language for registry item {0}.", item), ex);
							}

							// Without a language the lexicon name can't be rebuilt, so the
							// registry entry is left in place.
							if (srLanguageInt < 0)
							{
								// we have no language info, so forget about it....
								PELVOVANContainer.CurrentLog.Error("Unable to remove applex from registry (insufficient parameterization) - will free on next update...");
								continue;
							}
							// Passing true skips taking the unregister mutex, so only the scan
							// mutex is held.
							allRemoved = UnRegisterApplex(registrationID, (SRLanguage)srLanguageInt, true);
						}
					}
				}
			}
			finally
			{
				if (lockControl != null)
				{
					lockControl.Dispose();
					lockControl = null;
				}
			}
			return allRemoved;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The file name convention is FFFF.PHL_123.APPLEXID where the "FFFF" is the hex
		/// number of the language ID and the "123" is the revision number. 'APPLEXID' is
		/// the ownerInstance guid of the prompt set that instantiated the applex object.
		/// </summary>
		internal static string GetAppLexName(SRLanguage language, string owner)
		{
			// The language value is formatted as four lowercase hex digits: 1033 gives "0409", so
			// the name becomes "0409.PHL_123.PApplex_" plus the owner.
			ushort langID = (ushort) language;
			string fileName = string.Format("{0:x4}.PHL_123.PApplex_{1}", langID, owner);
			return fileName;
		}
		internal static string GetCategoryName()
		{
			return REGISTRYKEY_NAME_ROOTCATEGORY;
		}

		internal bool Failed()
		{
			return this._registrationFailed;
		}

		/// <summary>
		/// Registers the application lexicon
		/// </summary>
		/// <param name="reportingGroupId">ReportingGroupId</param>
		/// <param name="language">SRLanguage</param>
		/// <param name="environmentId">registration Id</param>
		/// <param name="appLexFileNameWithPath">Path</param>
		/// <returns>Success <c>True</c>, Failure <c>False</c></returns>
		private static bool RegisterApplex(long reportingGroupId, SRLanguage language, Guid environmentId, string appLexFileNameWithPath)
		{
			CustomMutex lockControl = null;
			bool success = false;
			ushort langID = (ushort) language;

			// If the file doesn't exist there is nothing to do...
			if (!System.IO.File.Exists(appLexFileNameWithPath))
			{
				// A missing file returns false without taking the lock or touching the registry.
				return success;
			}

			// Same format as GetAppLexName, so unregistering and the leftover scan address the
			// same subkey.
			string applexFileName = string.Format("{0:x4}.PHL_123.PApplex_{1}", langID, environmentId);
			string applexStoreKeyName = string.Format("{0}\\{1}", REGISTRYKEY_NAME_ROOTCATEGORY, applexFileName);

			try
			{
				lockControl = new CustomMutex("Global", registerMutexName, 60000);
				lockControl.OpenAndLock();

				// Wrapper logging is routed through LogBridge before any wrapper call.
				CRegisteredPhoneticLexicon.InitLogging(LogBridge.GetInstance());

				//1) Write General Information

				using (var instanceRegistryValue = new CustomRegistryKey(applexStoreKeyName, CustomRegistryKey.AccessMode.ReadWrite, true))
				{
					// The root subkey and its owner values are created with write access, with the
					// third argument set to true.
					instanceRegistryValue.SetValue(string.Empty, REGISTRYKEY_VALUE_ROOT, KEYDEF_STRING);
					instanceRegistryValue.SetValue(REGISTRYKEY_VALUE_OWNERINSTANCENAME, REGISTRYKEY_VALUE_OWNERINSTANCE, KEYDEF_STRING);
					instanceRegistryValue.SetValue(REGISTRYKEY_VALUE_OWNERGUID, string.Format(OWNERGUID_FORMAT, environmentId, reportingGroupId), KEYDEF_STRING);
					instanceRegistryValue.SetValue(REGISTRYKEY_VALUE_NOOVERWRITE, NOOVERWRITE_VALUE, KEYDEF_STRING);

					string _keyRootOwnerInstance = string.Format("{0}\\{1}", applexStoreKeyName, REGISTRYKEY_VALUE_OWNERINSTANCE);
					using (var ownerInstanceKey = new CustomRegistryKey(_keyRootOwnerInstance, CustomRegistryKey.AccessMode.ReadWrite, true))
					{
						string _keyOwnerInstanceValues = string.Format(OWNERINSTANCE_KEY_FORMAT, _keyRootOwnerInstance);
						using (var ownerInstanceValues = new CustomRegistryKey(_keyOwnerInstanceValues, CustomRegistryKey.AccessMode.ReadWrite, true))
						{
							// The stored path is what CheckForLeftoverPhoneticApplex later reads
							// to delete the file.
							ownerInstanceValues.SetValue(REGISTRYKEY_VALUE_APPLEX_FULLPATH, appLexFileNameWithPath, KEYDEF_STRING);
						}
					}
				}

				//register appLex for this process.
				CRegisteredPhoneticLexicon.RegisterPhoneticAppLex((ushort) language, applexFileName, environmentId.ToString());

				success = true;
			}
			catch(Exception ex)
			{
				// Any failure is logged and reported as false; the finally block still releases
				// the mutex.
				string msg = string.Format("Unable to register PApplex {0} for {1} from file {2}.", environmentId, applexStoreKeyName, appLexFileNameWithPath);
				PELVOVANContainer.CurrentLog.Error(msg, ex);
				success = false;
			}
			finally
			{
				if (lockControl != null)
				{
					lockControl.Dispose();
					lockControl = null;
				}
			}
			return success;
		}

		private static bool UnRegisterApplex(Guid environmentId, SRLanguage language, bool calledFromCrashHanlder)
		{
			CustomMutex lockControl = null;
			bool success = true;

			// Rebuilt from the language and guid, so it matches the subkey RegisterApplex created.
			string applexFileName = GetAppLexName(language, environmentId.ToString());

			try
			{
				// The mutex is taken only on the normal dispose path; the leftover scan already
				// holds its own.
				if (calledFromCrashHanlder == false)
				{
					lockControl = new CustomMutex("Global", unregisterMutexName, 60000);
					lockControl.OpenAndLock();
				}

				CRegisteredPhoneticLexicon.InitLogging(LogBridge.GetInstance());

				ushort langID = (ushort) language;
				CRegisteredPhoneticLexicon.UnRegisterPhoneticAppLex(langID, applexFileName, environmentId.ToString());
			}
			catch(Exception Ex)
			{
				// When the wrapper call fails, the registry entries are removed directly: first
				// every child subkey of the lexicon key, then the key itself under the category.
				success = false;

				string msg = string.Format("Unable to unregister PApplex {0}.", environmentId);
				PELVOVANContainer.CurrentLog.Info(msg, Ex);

				string _categoryName = GetCategoryName();
				string _applexStoreKeyName = Path.Combine(_categoryName, applexFileName);

				bool writeable = false;
				using (var instanceRegistryValue = new CustomRegistryKey(_applexStoreKeyName, CustomRegistryKey.AccessMode.ReadWrite, writeable))
				{
					// Either key may already be absent; deletion runs only when it opened.
					if (instanceRegistryValue.IsOpen == true)
					{
						string[] promptSetNames = instanceRegistryValue.SubKeyNames;
						foreach (string promptSetName in promptSetNames)
						{
							instanceRegistryValue.DeleteSubKeyTree(promptSetName);
						}
					}
				}

				using (var instanceRegistryValue = new CustomRegistryKey(_categoryName, CustomRegistryKey.AccessMode.ReadWrite, writeable))
				{
					if (instanceRegistryValue.IsOpen == true)
					{
						instanceRegistryValue.DeleteSubKeyTree(applexFileName);
					}
				}
				// The fallback counts as success, so only an exception from the registry deletion
				// escapes.
				success = true;
			}
			finally
			{
				if (lockControl != null)
				{
					lockControl.Dispose();
					lockControl = null;
				}
			}
			return success;
		}

		private void Dispose(bool disposing)
		{
			// Called whatever the disposing argument is, and it does not clear _isRegistered.
			if (this._isRegistered)
			{
				UnRegisterApplex(this._registrationID, this._srLanguage, false);
			}
		}
	}
}
