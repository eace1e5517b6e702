using System;
using Microsoft.Win32;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// Registry helpers: listing keys without exceptions, and the integer values PELVOVAN keeps in
    /// its own key (HKEY_CURRENT_USER\Software\PELVOVAN).
    /// </summary>
    internal static class RegistryHelper
    {
        private const string PelvovanKeyPath = @"Software\PELVOVAN";

        /// <summary>
        /// The names of the sub keys, or none when the key is missing or cannot be read.
        /// </summary>
        public static string[] GetSubKeyNames(RegistryKey key)
        {
            try
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Warn("Reading the sub keys of " + key + " failed.", ex);
                return new string[0];
            }
        }

        /// <summary>
        /// The names of the values, or none when the key is missing or cannot be read.
        /// </summary>
        public static string[] GetValueNames(RegistryKey key)
        {
            try
            {
                return key?.GetValueNames() ?? new string[0];
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Warn("Reading the values of " + key + " failed.", ex);
                return new string[0];
            }
        }

        /// <summary>
        /// The value of the PELVOVAN key, 0 when it is not set.
        /// </summary>
        public static int GetPelvovanRegistryKeyValue(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PelvovanKeyPath))
            {
                object value = key?.GetValue(valueName);
                return value is int ? (int)value : 0;
            }
        }

        public static void SetPelvovanRegistryKeyValue(string valueName, int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PelvovanKeyPath))
            {
                key.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        public static void RemovePelvovanRegistryKeyValue(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PelvovanKeyPath, true))
            {
                key?.DeleteValue(valueName, false);
            }
        }
    }
}
