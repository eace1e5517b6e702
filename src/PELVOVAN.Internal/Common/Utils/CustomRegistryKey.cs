namespace PELVOVAN.Internal.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Security.AccessControl;

    using Microsoft.Win32;

    using PELVOVAN.Internal.Common.Exceptions;
    using static PELVOVAN.Internal.Common.Resources;

    /// <summary>
    /// Represents a wrapper class for <see cref="Microsoft.Win32.RegistryKey"/>.
    /// </summary>
    internal sealed class CustomRegistryKey : IDisposable
    {
        private static readonly char[] PathSeparators = new[] { '\\', '/' };
        private RegistryKey regKey;
        
        /// <summary>
        /// Initializes a new instance of the RegistryKey class based on the given path and access rights.
        /// </summary>
        /// <param name="path">Registry path of which a new instance is created.</param>
        /// <param name="accessMode">Read or ReadWrite access.</param>
        /// <param name="create">If true, a new key will be created if given path cannot be open.</param>
        /// <exception cref="ArgumentNullException">The given path is null or empty.</exception>
        public CustomRegistryKey(string path, AccessMode accessMode = AccessMode.Read, bool create = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                var errorMessage = string.Format(CommonResources.CustomRegistryKeyCtorArgumentNullForRegKeyFormat, path);
                PELVOVANContainer.CurrentLog.Error(errorMessage);

                throw new ArgumentNullException(CommonResources.PathCannotBeEmpty, errorMessage);
            }

            try
            {
                this.regKey = OpenRegKeyFromPath(path, accessMode != AccessMode.Read);
                if (this.regKey == null)
                {
                    if (create)
                    {
                        this.regKey = CreateRegKeyByPath(path);
                    }
                }
            }
            catch (SecurityException ex)
            {
                var message = string.Format(
                        CommonResources.CustomRegistryKeyCtorSecurityExceptionForRegKeyFormat, path);
                PELVOVANContainer.CurrentLog.Error(message, ex);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(CommonResources.CustomRegistryKeyCtorErrorForRegKeyFormat, path), ex);
            }
        }

        /// <summary>
        /// Gets a key-value pair of all string-related registry keys.
        /// </summary>
        public IDictionary<string, string> StringValues
        {
            get
            {
                return AddValue(this);
            }
        } 
        
        /// <summary>
        /// Retrieves an array of strings containing all subkey names.
        /// </summary>
        public string[] SubKeyNames
        {
            get
            {
                return RegistryHelper.GetSubKeyNames(this.regKey);
            }
        }

        /// <summary>
        /// Retrieves an array of strings containing all value names.
        /// </summary>
        public string[] ValueNames
        {
            get
            {
                return RegistryHelper.GetValueNames(this.regKey);
            }
        }

        /// <summary>
        /// Gets the name of our registry.
        /// </summary>
        public string Name
        {
            get
            {
                return this.regKey.Name;
            }
        }     

        /// <summary>
        /// Retrieves a value indicating whether this registry key is open or not.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.regKey != null;
            }
        }

        /// <summary>
        /// Gets the volume of a device from its name.
        /// </summary>
        /// <param name="deviceName">The name of a device.</param>
        /// <returns>
        /// The volume of a device with name <paramref name="deviceName"/>.
        /// If any error happens in this method, -1 will be returned.
        /// </returns>
        public static int GetVolume(string deviceName)
        {
            string deviceRootPath = Path.Combine(PELVOVANRegKeyPathList.HKLMLocalMachine, deviceName);
            string deviceParentKeyPath = string.Empty;

            try
            {
                // get the subkey
                deviceParentKeyPath = RetrieveRegistryPathByFoundingKey(deviceRootPath, PELVOVANRegKeyList.PowerManagement);
                using (var registryKey = new CustomRegistryKey(deviceParentKeyPath))
                {
                    if (registryKey.IsOpen)
                    {
                        foreach (var valueName in registryKey.ValueNames)
                        {
                            if (valueName.Contains(PELVOVANRegKeyList.Volume))
                            {
                                var retValue = registryKey.GetValue(valueName);
                                var value = Convert.ToInt32(retValue);
                                return value;
                            }
                        }
                    }
                    else
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format(CommonResources.DeviceSubKeysNotOpenFormat, deviceParentKeyPath));
                    }
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(CommonResources.FoundingDeviceVolumeErrorFormat, deviceRootPath, deviceParentKeyPath), ex);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Gets the SNR of device from its name.
        /// </summary>
        /// <param name="deviceName">The name of a device.</param>
        /// <returns>
        /// The SNR of a device with name <paramref name="deviceName"/>.
        /// If any error happens in this method, -1 will be returned.
        /// </returns>
        public static int GetSNR(string deviceName)
        {
            string deviceRootPath = Path.Combine(PELVOVANRegKeyPathList.HKLMLocalMachine, deviceName);
            string deviceParentKeyPath = string.Empty;

            try
            {
                // get the SNR subkey
                deviceParentKeyPath = RetrieveRegistryPathByFoundingKey(deviceRootPath, PELVOVANRegKeyList.Snr);
                using (var registryKey = new CustomRegistryKey(deviceParentKeyPath))
                {
                    if (registryKey.IsOpen)
                    {
                        foreach (var valueName in registryKey.ValueNames)
                        {
                            if (valueName.Contains(PELVOVANRegKeyList.Volume))
                            {
                                var retValue = registryKey.GetValue(valueName);
                                var value = Convert.ToInt32(retValue);
                                return value;
                            }
                        }
                    }
                    else
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format(CommonResources.DeviceSubKeysNotOpenFormat, deviceParentKeyPath));
                    }
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(CommonResources.FoundingDeviceVolumeErrorFormat, deviceRootPath, deviceParentKeyPath), ex);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Determines whether PELVOVAN has been installed.
        /// </summary>
        /// <returns>A value indicating whether PELVOVAN has been installed.</returns>
        public static bool IsPelvovanInstalled()
        {
            using (var regKey = new CustomRegistryKey(PELVOVANRegKeyPathList.HKLMSoftMicrosoftWindowsCurrentVersionUninstall))
            {
                foreach (var subKeyName in regKey.SubKeyNames)
                {
                    using (var childKey = regKey.OpenSubKey(subKeyName))
                    {
                        var uninstallString = childKey.GetStringValue(PELVOVANRegKeyList.UninstallString);
                        if (uninstallString.Contains(PELVOVANRegKeyList.PartnerSdkApplicationsFolder))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Performs a DFS operation to find the full path of a sub key.
        /// </summary>
        /// <param name="majorPath">The major path from where we intend to find the key.</param>
        /// <param name="foundingKey">The founding key.</param>
        /// <returns>The full path of founding key if it has been found, and null otherwise.</returns>
        private static string RetrieveRegistryPathByFoundingKey(string majorPath, string foundingKey)
        {
            // Create a new instance of CustomRegistryKey based on major path.
            CustomRegistryKey key = new CustomRegistryKey(majorPath, CustomRegistryKey.AccessMode.Read, false);

            try
            {
                // Check if the major path exists in Windows registry.
                if (!key.IsOpen)
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("Path doesn't exist: {0}", majorPath));
                    return null;
                }

                // Get the sub keys of this major path.
                var subKeys = key.SubKeyNames;
                foreach (var item in subKeys)
                {
                    // Combine foundingKey and subKey
                    string subMajorPath = majorPath + "\\" + item;

                    if (item.Equals(foundingKey))
                    {
                        // Found the key. Return it immediately.
                        return subMajorPath;
                    }

                    // Recursively call this method to check if the founding key is a subKey of other subkeys.
                    string result = RetrieveRegistryPathByFoundingKey(subMajorPath, foundingKey);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            finally
            {
                key.Dispose();
            }

            // Return null if the founding key hasn't been found.
            return null;
        }

        private static IDictionary<string, string> AddValue(CustomRegistryKey regKey)
        {
            IDictionary<string, string> result = new Dictionary<string, string>();
            AddValue(regKey, result);
            return result;
        }

        private static void AddValue(CustomRegistryKey regKey, IDictionary<string, string> values)
        {
            if (!regKey.IsOpen)
            {
                throw new ArgumentNullException(CommonResources.RegKeyMustBeOpenBeforeGetValue);
            }

            var valueNames = regKey.ValueNames;
            foreach (var valueName in valueNames)
            {
                var value = regKey.GetStringValue(valueName);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var fullValueName = System.IO.Path.Combine(regKey.ToString(), valueName);
                    if (!values.ContainsKey(fullValueName))
                    {
                        values.Add(fullValueName, value);
                    }
                }
            }

            var subKeys = regKey.SubKeyNames;
            foreach (var subKey in subKeys)
            {
                using (var newRegKey = regKey.OpenSubKey(subKey))
                {
                    if (newRegKey.IsOpen)
                    {
                        AddValue(newRegKey, values);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a new instance of <see cref="CustomRegistryKey"/> from an existing instance of <see cref="CustomRegistryKey"/>, open it as readonly.
        /// </summary>
        /// <param name="subKeyName">The name or path of subkey.</param>
        /// <param name="accessMode">Read or ReadWrite access.</param>
        /// <returns>The subkey specified.</returns>
        public CustomRegistryKey OpenSubKey(string subKeyName, AccessMode accessMode = AccessMode.Read)
        {
            if (this.regKey != null)
            {
                return new CustomRegistryKey(Path.Combine(this.regKey.ToString(), subKeyName), accessMode);
            }

            return null;
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <param name="defaultValue">The default value to be retrieved, if valueName was not found.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <paramref name="defaultValue"/>.</returns>
        public DateTime GetDateValue(string valueName, DateTime defaultValue)
        {
            string dateTimeString = this.GetStringValue(valueName);

            DateTime result;
            var parsed = DateTime.TryParseExact(
                dateTimeString,
                PELVOVANRegKeyList.DateTimeFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out result);
            return parsed ? result : defaultValue;
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <param name="defaultValue">The default value to be retrieved, if valueName was not found.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <paramref name="defaultValue"/>.</returns>
        public TEnum GetEnumValue<TEnum>(string valueName, TEnum defaultValue) where TEnum : struct
        {
            return (TEnum)this.regKey.GetValue(valueName, defaultValue);
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise Guid.Empty.</returns>
        public Guid GetGuidValue(string valueName)
        {
            return this.GetGuidValue(valueName, Guid.Empty);
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <param name="defaultValue">The default value to be retrieved, if valueName was not found.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <paramref name="defaultValue"/>.</returns>
        public Guid GetGuidValue(string valueName, Guid defaultValue)
        {
            var guidAsString = this.GetStringValue(valueName, string.Empty);
            Guid result;
            if (Guid.TryParse(guidAsString, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <param name="defaultValue">The default value to be retrieved, if valueName was not found.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <paramref name="defaultValue"/>.</returns>
        public int GetIntValue(string valueName, int defaultValue)
        {
            if (this.regKey == null)
            {
                return defaultValue;
            }

            return (int)this.regKey.GetValue(valueName, defaultValue);
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <param name="defaultValue">The default value to be retrieved, if valueName was not found.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <paramref name="defaultValue"/>.</returns>
        public long GetLongValue(string valueName, long defaultValue)
        {
            if (this.regKey == null)
            {
                return defaultValue;
            }

            return (long)this.regKey.GetValue(valueName, defaultValue);
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <see cref="string.Empty"/>.</returns>
        public string GetStringValue(string valueName)
        {
            if (this.regKey == null)
            {
                return null;
            }

            return this.regKey.GetValue(valueName, string.Empty) as string;
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <param name="defaultValue">The default value to be returned, if valueName was not found.</param>
        /// <returns>The value queried, specified <paramref name="valueName"/> was found in registry, otherwise, <paramref name="defaultValue"/>.</returns>
        public string GetStringValue(string valueName, string defaultValue)
        {
            if (this.regKey == null)
            {
                return null;
            }

            return this.regKey.GetValue(valueName, defaultValue) as string;
        }

        /// <summary>
        /// Retrieves the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be retrieved.</param>
        /// <returns>The value queried, if <paramref name="valueName"/> was found in registry, otherwise, null.</returns>
        public object GetValue(string valueName)
        {
            if (this.regKey == null)
            {
                return null;
            }

            return this.regKey.GetValue(valueName);
        }

        /// <summary>
        /// Gives a new value to an already existing registry key.
        /// </summary>
        /// <param name="valueName">The name of registry key to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry key.</param>
        public void Set(string valueName, DateTime value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value.ToUniversalTime().ToString(PELVOVANRegKeyList.DateTimeFormat), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gives a new value to an already existing registry key.
        /// </summary>
        /// <param name="valueName">The name of registry key to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry key.</param>
        public void Set(string valueName, Enum value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gives a new value to an already existing registry key.
        /// </summary>
        /// <param name="valueName">The name of registry key to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry key.</param>
        public void Set(string valueName, Guid value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value.ToString(), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gives a new value to an already existing registry key.
        /// </summary>
        /// <param name="valueName">The name of registry key to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry key.</param>
        public void Set(string valueName, int value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gives a new value to an already existing registry key.
        /// </summary>
        /// <param name="valueName">The name of registry key to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry key.</param>
        public void Set(string valueName, long value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value, RegistryValueKind.QWord);
            }
        }

        /// <summary>
        /// Gives a new value to an already existing registry key.
        /// </summary>
        /// <param name="valueName">The name of registry key to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry key.</param>
        public void Set(string valueName, string value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gives a new value to an already existing registry path.
        /// </summary>
        /// <param name="valueName">The name of path to be set.</param>
        /// <param name="value">A new value to be assigned to an already existing registry path.</param>
        public void SetValue(string valueName, object value)
        {
            if (this.regKey != null)
            {
                this.regKey.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Sets a new value to the specified registry path in current instance of a registry key.
        /// </summary>
        /// <param name="valueName">The name of sub-module (the actual value) to be set.</param>
        /// <param name="valueToSet">Registry path to be set.</param>
        /// <param name="valueKind">The kind of registry path to be set.</param>
        public void SetValue(string valueName, string valueToSet, string valueKind)
        {
            if (valueName == null)
            {
                PELVOVANContainer.CurrentLog.Error(CommonResources.CustomRegistryKeyPathExceptionMessage);
                throw new ArgumentException(CommonResources.CustomRegistryKeyPathExceptionMessage, nameof(valueName));
            }

            if (valueToSet == null)
            {
                PELVOVANContainer.CurrentLog.Error(CommonResources.CustomRegistryKeyValueExceptionMessage);
                throw new ArgumentException(CommonResources.CustomRegistryKeyValueExceptionMessage, nameof(valueName));
            }

            var kind = GetValueKindFromString(valueKind);
            if (kind == RegistryValueKind.Unknown)
            {
                PELVOVANContainer.CurrentLog.Error(CommonResources.CustomRegistryKeyCannotBeUnknown);
                throw new ArgumentException(CommonResources.CustomRegistryKeyCannotBeUnknown, CommonResources.CustomRegistryKeyKindName);
            }

            object valueAsObject = null;
            int tmpInt;
            long tmpLong;
            int indexOfDelimiter;
            string delimiter;
            string[] splitStrings;
            string typeUnknown;
            switch (kind)
            {
                case RegistryValueKind.Binary:
                    valueAsObject = Cryptography.ParseHexString(valueToSet);
                    break;
                case RegistryValueKind.DWord:
                    if (!int.TryParse(valueToSet, out tmpInt))
                    {
                        tmpInt = 0;
                    }

                    valueAsObject = tmpInt;
                    break;
                case RegistryValueKind.QWord:
                    if (!long.TryParse(valueToSet, out tmpLong))
                    {
                        tmpLong = 0;
                    }

                    valueAsObject = tmpLong;
                    break;
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    valueAsObject = valueToSet;
                    break;
                case RegistryValueKind.MultiString:
                    indexOfDelimiter = valueToSet.IndexOf(':');
                    if (indexOfDelimiter < 1)
                    {
                        PELVOVANContainer.CurrentLog.Error(CommonResources.CustomRegistryKeyMultiStringDelimiterNotFound);
                        throw new ArgumentException(CommonResources.CustomRegistryKeyMultiStringDelimiterNotFound);
                    }

                    delimiter = valueToSet.Substring(0, indexOfDelimiter);
                    splitStrings = valueToSet.Substring(indexOfDelimiter + 1).Split(new[] { delimiter }, StringSplitOptions.None);
                    valueAsObject = splitStrings;
                    break;
                case RegistryValueKind.None:
                    break;
                default:
                    typeUnknown = string.Format(CommonResources.CustomRegistryKeyTypeIsUnknownFormat, kind);
                    PELVOVANContainer.CurrentLog.Error(typeUnknown);
                    throw new NotImplementedException(typeUnknown);
            }

            if (valueAsObject == null)
            {
                throw new PELVOVANInternalErrorException(string.Format(CommonResources.RegistryKeyCannotBeSetNameFormat, this.Name, valueName));
            }

            try
            {
                this.regKey.SetValue(valueName, valueAsObject, kind);
            }
            catch (Exception ex)
            {
                throw new PELVOVANInternalErrorException(string.Format(CommonResources.RegistryKeyCannotBeSetNameInnerExceptionFormat, this.Name, valueName), ex, true);
            }
        }

        /// <summary>
        /// Deletes the specified value queried.
        /// </summary>
        /// <param name="valueName">The value to be deleted.</param>
        public void DeleteValue(string valueName)
        {
            this.regKey.DeleteValue(valueName);
        }

        /// <summary>
        /// Retrieves whether a value is <see cref="string"/> kind.
        /// </summary>
        /// <param name="valueName">The value to be checked.</param>
        /// <returns>A value indicating whether value is <see cref="string"/>.</returns>
        public bool ValueIsString(string valueName)
        {
            return this.regKey.GetValueKind(valueName) == RegistryValueKind.String;
        }

        /// <summary>
        /// Deletes a sub key, recursively.
        /// </summary>
        /// <param name="subKeyName">The name or path of sub key to delete.</param>
        public void DeleteSubKeyTree(string subKeyName)
        {
            this.regKey.DeleteSubKeyTree(subKeyName);
        }

        /// <summary>
        /// Performs the task needed to free, release, or reset resources.
        /// </summary>
        public void Dispose()
        {
            if (this.regKey != null)
            {
                this.regKey.Close();
                this.regKey.Dispose();
                this.regKey = null;
            }
        }

        /// <summary>
        /// Retrieves a <see cref="string"/> representation of the current <see cref="CustomRegistryKey"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> containing the path of represented registry key.</returns>
        public override string ToString()
        {
            return this.regKey.ToString();
        }
        
        /// <summary>
        /// Creates a new instance of <see cref="RegistryKey"/> based on the specified path.
        /// </summary>
        /// <param name="path">Path to the key to be created.</param>
        /// <returns>A new instance of <see cref="RegistryKey"/>.</returns>
        private static RegistryKey CreateRegKeyByPath(string path)
        {
            try
            {
                string subKey;

                // Separate path and subkey.
                using (var key = GetBaseAndSubKeyFromKey(path, out subKey))
                {
                    if (key == null)
                    {
                        throw new PELVOVANInternalErrorException(string.Format(CommonResources.CustomRegistryKeyUnknownRootKey, path));
                    }

                    // key is this PC: HKEY_LOCAL_MACHINE (CurrentUser or whatever.)
                    if (subKey.Length == 0)
                    {
                        return key;
                    }

                    // Construct the subkey
                    var result = key.CreateSubKey(subKey);
                    if (result == null)
                    {
                        throw new PELVOVANInternalErrorException(string.Format(CommonResources.CustomRegistryKeyCannotCreateSubkeyForPath, path));
                    }

                    return result;
                }
            }
            catch (PELVOVANExceptionBase)
            {
                throw;
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(CommonResources.CustomRegistryKeyCannotCreateSubkeyForPath, path), ex);
                throw;
            }
        }

        private static RegistryKey GetBaseAndSubKeyFromKey(string path, out string subKey)
        {
            var indexOfSlash = path.IndexOf('\\');
            var baseKeyName = path.Substring(0, indexOfSlash).ToUpper();
            subKey = path.Substring(indexOfSlash + 1);
            return FindBaseKeyFromName(baseKeyName);
        }

        /// <summary>
        /// Opens an instance of <see cref="RegistryKey"/> based on the specified path.
        /// </summary>
        /// <param name="path">Path to the key to be opened.</param>
        /// <param name="write">If true, the key is opened with write access.</param>
        /// <returns>A new instance of <see cref="RegistryKey"/>.</returns>
        private static RegistryKey OpenRegKeyFromPath(string path, bool write)
        {
            var index = path.IndexOfAny(PathSeparators);
            if (index < 0)
            {
                return FindBaseKeyFromName(path);
            }
            else
            {
                var rootKey = path.Substring(0, index).ToUpper();
                var subKeyPath = path.Substring(index + 1);

                var permissionCheck = write ? RegistryKeyPermissionCheck.ReadWriteSubTree : RegistryKeyPermissionCheck.ReadSubTree;
                var rights = write ? RegistryRights.FullControl : RegistryRights.ReadKey;
                using (var baseKey = FindBaseKeyFromName(rootKey))
                {
                    return baseKey.OpenSubKey(subKeyPath, permissionCheck, rights);
                }
            }
        }

        /// <summary>
        /// Finds the corresponding RegistryHive key.
        /// </summary>
        /// <param name="keyName">The name of the RegistryHive.</param>
        /// <returns>Corresponding RegistryHive key.</returns>
        private static RegistryKey FindBaseKeyFromName(string keyName)
        {
            switch (keyName)
            {
                case PELVOVANRegKeyPathList.HKEY_CLASSES_ROOT:
                case PELVOVANRegKeyPathList.HKCR:
                    return RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Default);

                case PELVOVANRegKeyPathList.HKEY_CURRENT_CONFIG:
                case PELVOVANRegKeyPathList.HKCFG:
                case PELVOVANRegKeyPathList.HKEY_CURRENT_USER:
                case PELVOVANRegKeyPathList.HKCU:
                    return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);

                case PELVOVANRegKeyPathList.HKEY_LOCAL_MACHINE:
                case PELVOVANRegKeyPathList.HKLM:
                case PELVOVANRegKeyPathList.HKLMLocalMachine:
                    return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

                case PELVOVANRegKeyPathList.HKEY_USERS:
                case PELVOVANRegKeyPathList.HKU:
                    return RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Default);

                case PELVOVANRegKeyPathList.HKEY_PERFORMANCE_DATA:
                case PELVOVANRegKeyPathList.HKPD:
                    return RegistryKey.OpenBaseKey(RegistryHive.PerformanceData, RegistryView.Default);

                case PELVOVANRegKeyPathList.HKEY_DYN_DATA:
                    return RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView.Default);

                case PELVOVANRegKeyPathList.HKEY_PERFORMANCE_NLSTEXT:
                case PELVOVANRegKeyPathList.HKEY_PERFORMANCE_TEXT:
                    throw new ArgumentException(CommonResources.RegisteryKeyEnumeratonNameToDetermineKeyWrongKeyMessage, CommonResources.RegisteryKeyEnumeratonNameToDetermineKey);

                default:
                    throw new ArgumentException(string.Format(CommonResources.RegisteryKeyEnumeratonNameToDetermineKeyWrongNameMessage, keyName), CommonResources.RegisteryKeyEnumeratonNameToDetermineKey);
            }
        }

        /// <summary>
        /// Gets the <see cref="RegistryValueKind"/> kind equivalent of the given string.
        /// <param name="kind">The type name.</param>
        /// <returns><see cref="RegistryValueKind"/> type equivalent of the given name.</returns>
        /// </summary>
        private static RegistryValueKind GetValueKindFromString(string kind)
        {
            RegistryValueKind result;
            if (Enum.TryParse(kind, true, out result))
            {
                return result;
            }

            switch (kind.ToUpper())
            {
                case PELVOVANRegKeyPathList.RegValueKindDWord:
                case PELVOVANRegKeyPathList.RegValueKindDWordWithUnderscore:
                case PELVOVANRegKeyPathList.RegValueKindSuperUInt32:
                    return RegistryValueKind.DWord;

                case PELVOVANRegKeyPathList.RegValueKindQWord:
                case PELVOVANRegKeyPathList.RegValueKindQWordWithUnderscore:
                    return RegistryValueKind.QWord;

                case PELVOVANRegKeyPathList.RegValueKindBinary:
                    return RegistryValueKind.Binary;

                case PELVOVANRegKeyPathList.RegValueKindExpandString:
                    return RegistryValueKind.ExpandString;

                case PELVOVANRegKeyPathList.RegValueKindMultiString:
                    return RegistryValueKind.MultiString;

                case PELVOVANRegKeyPathList.RegValueKindNone:
                    return RegistryValueKind.None;

                case PELVOVANRegKeyPathList.RegValueKindString:
                case PELVOVANRegKeyPathList.RegValueKindSuperString:
                case PELVOVANRegKeyPathList.RegValueKindText:
                    return RegistryValueKind.String;

                case PELVOVANRegKeyPathList.RegValueKindSuperUInt64:
                    return RegistryValueKind.QWord;

                default:
                    {
                        var message = string.Format(CommonResources.CustomRegistryKeyUnrecognizedKind, kind);
                        PELVOVANContainer.CurrentLog.Error(message);
                        throw new ArgumentException(message, CommonResources.CustomRegistryKeyKindName);
                    }
            }
        }

        /// <summary>
        /// Specifies the type of key to be opened.
        /// </summary>
        public enum AccessMode
        {
            /// <summary>
            /// To open this key with read-only permission.
            /// </summary>
            Read = 0,

            /// <summary>
            /// The same as <see cref="Read"/>, under the name some callers use.
            /// </summary>
            ReadOnly = Read,

            /// <summary>
            /// To open this key with read-and-write permission.
            /// </summary>
            ReadWrite = 1
        }
    }
}
