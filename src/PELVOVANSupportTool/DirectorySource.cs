/*
 * Lists the files under a folder as FileEntry snapshots and wraps them in a DirectoryListing. Load
 * enumerates the matching paths and builds one FileEntry per path, optionally with a content hash.
 * It then sorts the entries by full path and hands them to DirectoryListing, which can render a
 * text summary or write a CSV. Each FileEntry records its size, read-only flag, parent folder,
 * relative path and checksum once, in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;

class DirectorySource : DataSourceBase
{
    private string folderName;
    private string filter;
    private SearchOption searchOption;
    private bool includeHash;

    /// <summary>
    /// Shared by all instances and created on the first Load. It compares FullName with
    /// string.CompareTo, which is culture-sensitive rather than ordinal.
    /// </summary>
    private static Comparison<FileEntry> comparison;

    /// <summary>
    /// Defaults to every file ("*.*") in the folder and in all its subfolders.
    /// </summary>
    public DirectorySource(string folder, bool includeHash)
        : this(folder, "*.*", SearchOption.AllDirectories, includeHash)
    {
    }

    public DirectorySource(string folder, string filter, SearchOption searchOption, bool includeHash)
    {
        this.folderName = folder;
        this.filter = filter;
        this.searchOption = searchOption;
        this.includeHash = includeHash;
    }

    public override string GetSourceName()
    {
        return "FileInfo: " + folderName;
    }

    protected string GetDirectoryPath()
    {
        return folderName;
    }

    public override ObservableSource Load()
    {
        // The start message is reported even when the folder turns out not to exist.
        string description = string.Format(LocalizedStrings.LocalizedMessage04(), folderName);
        ReportMessage(description);

        string searchPath = Path.Combine(folderName, filter);

        // A missing folder yields null instead of an empty listing, and SourceGroup skips null
        // results.
        if (!Directory.Exists(folderName)) return null;

        string[] filePaths = Directory.GetFiles(folderName, filter, searchOption);
        List<FileEntry> resultFiles;

        resultFiles = new List<FileEntry>();

        int currentCount = 1;
        int totalCount = filePaths.Length;

        foreach (string s in filePaths)
        {
            // Progress is reported before each entry is built. For 3 files the calls carry 1/3,
            // 2/3 and 3/3, and nothing is sent after the last file is done.
            ReportProgress(description, currentCount, totalCount);
            currentCount++;
            // Each FileEntry reads the file's attributes here, and hashes the whole file when
            // includeHash is set, so with hashing on this loop's cost grows with file sizes.
            resultFiles.Add(new FileEntry(s, folderName, includeHash));
        }

        if (comparison == null)
            comparison = delegate(FileEntry x, FileEntry y) { return x.FullName.CompareTo(y.FullName); };

        resultFiles.Sort(comparison);

        // DirectoryListing copies the sorted list into a list of its own.
        return new DirectoryListing(folderName, resultFiles);
    }

    /// <summary>
    /// Fixed snapshot of one file taken when it is constructed. Delete is blocked, so an entry
    /// cannot be used to remove the file.
    /// </summary>
    protected sealed class FileEntry : FileSystemInfo
    {
        private bool exists;
        private string name;

        private string fullPath;
        private string directory;
        private bool isReadOnly;
        private long length;
        private string hash;

        public FileEntry(string fileName, string basePath, bool hash)
            : this(new FileInfo(fileName), basePath, hash)
        {
        }

        public FileEntry(FileInfo file, string basePath, bool hash)
        {
            exists = file.Exists;
            name = file.Name;
            this.OriginalPath = file.FullName;
            this.FullPath = file.FullName;
            // Cuts the base folder and the separator after it off the full path. For example, base
            // C:\logs and file C:\logs\a\b.txt give a\b.txt. A null base leaves the relative path
            // null.
            SetRelativePath((basePath == null) ? null : this.FullPath.Substring(basePath.Length + 1));
            SetParentDirectory(file.DirectoryName);
            SetReadOnly(file.IsReadOnly);
            SetSize(file.Length);
            if (hash)
            {
                try
                {
                    SetChecksum(PELVOVAN.Internal.Common.Utils.Cryptography.ComputeHash(file));
                }
                catch (Exception ex)
                {
                    // A failed hash is logged, and the exception's type name is stored in place of
                    // the checksum, so the listing and its CSV row still get produced.
                    Program.GetLogger().ReportError(string.Format(Localization.FileInfo_FileHashFailedWarning, file.FullName), ex);
                    SetChecksum(ex.GetType().FullName);
                }
            }
            else
            {
                SetChecksum(hash ? PELVOVAN.Internal.Common.Utils.Cryptography.ComputeHash(file) : Localization.FileInfo_NA);
            }
        }

        public override bool Exists
        {
            get { return exists; }
        }

        public override string Name
        {
            get { return name; }
        }
        
        public string GetRelativePath()
        {
            return fullPath;
        }

        private void SetRelativePath(string value)
        {
            fullPath = value;
        }

        public string GetParentDirectory()
        {
            return directory;
        }

        private void SetParentDirectory(string value)
        {
            directory = value;
        }

        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        private void SetReadOnly(bool value)
        {
            isReadOnly = value;
        }

        public long GetSize()
        {
            return length;
        }

        private void SetSize(long value)
        {
            length = value;
        }

        public string GetChecksum()
        {
            return hash;
        }

        private void SetChecksum(string value)
        {
            hash = value;
        }

        public override void Delete()
        {
            throw new InvalidOperationException();
        }
    }

    protected sealed class DirectoryListing : ObservableSource
    {
        string folderName;
        List<FileEntry> files;

        public DirectoryListing(string folderName, IEnumerable<FileEntry> files)
        {
            this.folderName = folderName;
            this.files = new List<FileEntry>(files);
        }

        public override string GetName()
        {
            return "FileInfo: " + folderName;
        }

        public override string GetTitle()
        {
            // The title is the literal ".files.xml" followed directly by the folder name.
            return ".files.xml" + folderName;
        }

        /// <summary>
        /// Builds a readable summary: a header formatted from the entry count and folder, then one
        /// "  - relative path" line per entry, in sorted order.
        /// </summary>
        public override string GetPath()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat(Localization.FileInfo_FilesInfo, files.Count, folderName);
            foreach (FileEntry info in files)
            {
                result.AppendLine("  - " + info.GetRelativePath());
            }

            return result.ToString();
        }

        public FileEntry[] GetEntries()
        {
            return files.ToArray();
        }

        /// <summary>
        /// Writes one CSV header row, then one row per entry in sorted order. Extension,
        /// CreationTimeUtc and LastWriteTimeUtc come from the FileSystemInfo base through the
        /// FullPath set in FileEntry's constructor. Length and Hash are the values captured at
        /// construction.
        /// </summary>
        public override void SetPath(string fileName)
        {
            CsvWriter writer = new CsvWriter(fileName);
            try
            {
                writer.WriteStrings(new string[] { "FullName", "Extension", "Length", "CreationTimeUtc", "LastWriteTimeUtc", "Hash" });
                
                int currentCount = 1;
                int totalCount = files.Count;

                foreach (FileEntry info in files)
                {
                    OnStatusChanged(new ProgressEventArgs(string.Format(LocalizedStrings.LocalizedMessage21(), info.Name), currentCount, totalCount));
                    currentCount++;
                    writer.WriteObjects(new object[] { info.FullName, info.Extension, info.GetSize(), info.CreationTimeUtc, info.LastWriteTimeUtc, info.GetChecksum() });
                }
            }
            finally
            {
                ((IDisposable)writer).Dispose();
            }
        }
    }
}
