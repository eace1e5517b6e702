using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// Finds the files that the speech engine's registry keys refer to, so that they can be removed
    /// together with the keys.
    /// </summary>
    internal static class RegistryCleanup
    {
        private const string SpeechKeyPath = @"SOFTWARE\Microsoft\Speech";

        /// <summary>
        /// The registry locations the speech engine keeps its keys in; the user's own ones are
        /// included on request.
        /// </summary>
        internal static List<string> GetSpeechRegistryLocations(bool includeCurrentUser)
        {
            var locations = new List<string> { @"HKEY_LOCAL_MACHINE\" + SpeechKeyPath };
            if (includeCurrentUser)
            {
                locations.Add(@"HKEY_CURRENT_USER\" + SpeechKeyPath);
            }
            return locations;
        }

        /// <summary>
        /// The existing files named by the string values of the key and its subkeys, each with the
        /// name of the key that refers to it; only keys within the given locations are read.
        /// </summary>
        internal static Dictionary<string, string> GetReferencedFilesWithReferringRegistryKey(List<string> speechRegistryLocations, CustomRegistryKey key)
        {
            var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (key == null || !key.IsOpen || !speechRegistryLocations.Any(location => key.Name.StartsWith(location, StringComparison.OrdinalIgnoreCase)))
            {
                return files;
            }
            foreach (string value in key.StringValues.Values)
            {
                if (!string.IsNullOrEmpty(value) && value.IndexOfAny(Path.GetInvalidPathChars()) < 0 && File.Exists(value))
                {
                    files[value] = key.Name;
                }
            }
            foreach (string subKeyName in key.SubKeyNames)
            {
                using (CustomRegistryKey subKey = key.OpenSubKey(subKeyName, CustomRegistryKey.AccessMode.Read))
                {
                    files.UnionWith(GetReferencedFilesWithReferringRegistryKey(speechRegistryLocations, subKey));
                }
            }
            return files;
        }

        /// <summary>
        /// True for files in the folders the speech engine keeps its user data in (its own
        /// "Speech Files" folders and the active sessions of the local cache).
        /// </summary>
        internal static bool IsSpeechFile(string path)
        {
            string fullPath = Path.GetFullPath(path);
            var folders = new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Speech Files"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Speech Files"),
                CommonConfiguration.ActiveSessionPath
            };
            return folders.Any(folder => fullPath.StartsWith(Path.GetFullPath(folder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }
    }
}
