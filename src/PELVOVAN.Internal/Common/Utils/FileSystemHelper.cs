using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// File system checks and folder snapshots used around the speech engine session space.
    /// </summary>
    internal static class FileSystemHelper
    {
        /// <summary>
        /// What a folder snapshot writes for each file.
        /// </summary>
        [Flags]
        internal enum ExportOptions
        {
            None = 0,
            Size = 1,
            Times = 2,
            Attributes = 4
        }

        internal const ExportOptions FullExportOptions = ExportOptions.Size | ExportOptions.Times | ExportOptions.Attributes;

        /// <summary>
        /// True if the file exists and another handle keeps it from being opened exclusively.
        /// </summary>
        internal static bool IsFileLocked(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// True if none of the files is locked (missing files count as released).
        /// </summary>
        internal static bool CheckIfReleased(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                if (IsFileLocked(path))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a snapshot of the folder content (one ini section per file) into the target file.
        /// A missing source folder gives an empty snapshot.
        /// </summary>
        internal static void ExportFolderContent(string targetFile, string sourceFolder, string searchPattern, SearchOption searchOption, bool ignoreExceptions, ExportOptions options)
        {
            try
            {
                var content = new StringBuilder();
                if (Directory.Exists(sourceFolder))
                {
                    foreach (string fileName in Directory.GetFiles(sourceFolder, searchPattern, searchOption))
                    {
                        var info = new FileInfo(fileName);
                        content.AppendLine(string.Format(CultureInfo.InvariantCulture, "[{0}]", fileName));
                        if ((options & ExportOptions.Size) != 0)
                        {
                            content.AppendLine(string.Format(CultureInfo.InvariantCulture, "Size={0}", info.Length));
                        }
                        if ((options & ExportOptions.Times) != 0)
                        {
                            content.AppendLine(string.Format(CultureInfo.InvariantCulture, "Created={0:o}", info.CreationTimeUtc));
                            content.AppendLine(string.Format(CultureInfo.InvariantCulture, "Modified={0:o}", info.LastWriteTimeUtc));
                        }
                        if ((options & ExportOptions.Attributes) != 0)
                        {
                            content.AppendLine(string.Format(CultureInfo.InvariantCulture, "Attributes={0}", info.Attributes));
                        }
                    }
                }
                string folder = Path.GetDirectoryName(targetFile);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllText(targetFile, content.ToString());
            }
            catch (Exception exception)
            {
                if (!ignoreExceptions)
                {
                    throw;
                }
                PELVOVANContainer.CurrentLog.Warn(string.Format(CultureInfo.InvariantCulture, "Could not export the content of folder '{0}' to '{1}'", sourceFolder, targetFile), exception);
            }
        }
    }
}
