using System;
using System.Collections.Generic;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// A set of files moved between the datasite and the file system (or within the datasite) in
    /// one go: PushFileSet, PullFileSet and CopyFileSet of the datasite take it.
    /// </summary>
    internal sealed class FileSet
    {
        private readonly List<FileTransferInfo> fileTransferInfos = new List<FileTransferInfo>();

        /// <param name="msg">Description of the set, used in log messages and as the FileSetInfo description.</param>
        /// <param name="overwriteDestination">True if files already at the destination may be replaced.</param>
        public FileSet(string msg = null, bool overwriteDestination = true)
        {
            FileSetId = Guid.NewGuid();
            FileSetDescription = msg;
            OverwriteDestination = overwriteDestination;
        }

        public Guid FileSetId { get; set; }

        public string FileSetDescription { get; set; }

        public bool OverwriteDestination { get; set; }

        /// <summary>
        /// Runs inside the transaction of the push or copy after the files are in place; an
        /// exception rolls the set back.
        /// </summary>
        public Func<bool> Action { get; set; }

        public IEnumerable<FileTransferInfo> FileTransferInfos
        {
            get { return fileTransferInfos; }
        }

        public int FileCount
        {
            get { return fileTransferInfos.Count; }
        }

        public void AddFileTransferInfo(FileTransferInfo info)
        {
            fileTransferInfos.Add(info);
        }

        public override string ToString()
        {
            return string.Format("FileSet {0} ({1} files): {2}", FileSetId, FileCount, FileSetDescription);
        }

        /// <summary>
        /// One file of the set: where it is read from and where it goes.
        /// </summary>
        internal sealed class FileTransferInfo
        {
            /// <summary>Path of the file in the datasite to read (pull, copy).</summary>
            public string SourceServerPath { get; set; }

            /// <summary>Path of the file in the datasite to write (push, copy).</summary>
            public string DestinationServerPath { get; set; }

            /// <summary>Local file to push, or where a pulled file was put.</summary>
            public string SourceFileSystemPath { get; set; }

            /// <summary>Content to push when there is no local file.</summary>
            public byte[] SourceFileContent { get; set; }

            /// <summary>Local path a pulled file is written to; empty leaves it in the datasite's file storage or a temporary file.</summary>
            public string DestinationFileSystemPath { get; set; }

            /// <summary>True if SourceFileSystemPath is a temporary file, deleted after the set is done.</summary>
            public bool IsTemporaryFileSourceFileSystemPath { get; set; }

            public string FileDescription { get; set; }

            /// <summary>True if a file already at the destination is removed (with its catalogue entry) rather than replaced in place.</summary>
            public bool NeedsDelete { get; set; }

            /// <summary>A missing optional file does not fail the set.</summary>
            public bool IsOptionalForPull { get; set; }

            /// <summary>Set while the file was pulled by the running PullFileSet.</summary>
            public bool Pulled { get; set; }

            public override string ToString()
            {
                return string.Format("{0} -> {1}", SourceServerPath ?? SourceFileSystemPath, DestinationServerPath ?? DestinationFileSystemPath);
            }
        }
    }
}
