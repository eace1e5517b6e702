using System;
using System.IO;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Where the datasites put temporary files: below the PELVOVAN folder of the user's temporary
    /// directory.
    /// </summary>
    internal static class TemporaryFileSystemInfo
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "PELVOVAN");

        /// <summary>
        /// The temporary folder of the given name (relative path), created if missing.
        /// </summary>
        public static string GetFolder(string folderName)
        {
            var folder = Path.Combine(Root, ToLocalPath(folderName));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A new, unique file path in the given temporary folder.
        /// </summary>
        /// <param name="prefix">Start of the file name, or null.</param>
        /// <param name="folderName">The folder below the temporary root.</param>
        /// <param name="extension">The extension (with or without dot), or null for ".tmp".</param>
        public static string GenerateFullFilePathName(string prefix, string folderName, string extension)
        {
            var ext = string.IsNullOrEmpty(extension) ? ".tmp" : (extension.StartsWith(".") ? extension : "." + extension);
            return Path.Combine(GetFolder(folderName), (prefix ?? string.Empty) + Guid.NewGuid().ToString("N") + ext);
        }

        private static string ToLocalPath(string path)
        {
            return (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
