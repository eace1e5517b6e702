using System;
using System.IO;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The folders below the temporary root (TemporaryFileSystemInfo) that temporary files go to.
    /// </summary>
    internal enum KnownTemporaryDirectories
    {
        Misc,
        PelvovanApi,
        AcousticModelIni
    }

    /// <summary>
    /// A uniquely named file in a temporary folder, deleted on Dispose.
    /// </summary>
    internal sealed class TemporaryFile : IDisposable
    {
        /// <param name="prefix">Start of the file name.</param>
        /// <param name="folderName">The folder below the temporary root.</param>
        public TemporaryFile(string prefix, string folderName)
        {
            FullName = TemporaryFileSystemInfo.GenerateFullFilePathName(prefix, folderName, null);
        }

        /// <summary>
        /// Full path of the file (the file itself is not created).
        /// </summary>
        public string FullName { get; }

        public void Dispose()
        {
            if (File.Exists(FullName))
            {
                File.Delete(FullName);
            }
        }
    }

    /// <summary>
    /// A uniquely named folder in a temporary folder, deleted with its content on Dispose.
    /// </summary>
    internal sealed class TemporaryDirectory : IDisposable
    {
        /// <param name="prefix">Start of the folder name.</param>
        /// <param name="folderName">The folder below the temporary root.</param>
        public TemporaryDirectory(string prefix, string folderName)
        {
            FullName = Path.Combine(TemporaryFileSystemInfo.GetFolder(folderName), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FullName);
        }

        /// <summary>
        /// Full path of the folder.
        /// </summary>
        public string FullName { get; }

        public void Dispose()
        {
            if (Directory.Exists(FullName))
            {
                Directory.Delete(FullName, true);
            }
        }
    }
}
