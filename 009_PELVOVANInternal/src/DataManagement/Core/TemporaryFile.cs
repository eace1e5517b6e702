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
        PelvovanApi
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
}
