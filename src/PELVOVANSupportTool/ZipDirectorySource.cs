/*
 * Packs a whole directory into a zip archive written to the output stream, reporting per-entry
 * progress. The constructor only counts the directory's entries to build a description. The
 * archive holds whatever the directory contains when WriteContent runs.
 */
using System;
using System.IO;
using Ionic.Zip;

sealed class ZipDirectorySource : StreamSource
{
    string path;

    public ZipDirectorySource(string path, string extension, string title)
        : base(extension, title, null)
    {
        this.path = path;

        if (Directory.Exists(path))
        {
            // Counts the files and subfolders directly inside path, not recursively.
            string[] files = Directory.GetFileSystemEntries(path);
            SetEntry(string.Format(Localization.ZipFile_DescriptionExisting, files.Length, path));
        }
        else
        {
            SetEntry(Localization.ZipFile_DescriptionNonExisting + path);    
        }
    }

    protected override void WriteContent(Stream stream)
    {
        if (Directory.Exists(path))
        {
            using (ZipFile file = new ZipFile())
            {
                file.AddProgress += new EventHandler<AddProgressEventArgs>(file_AddProgress);
                file.SaveProgress += new EventHandler<SaveProgressEventArgs>(file_SaveProgress);
                // -1 turns off DotNetZip's parallel deflate, so entries are compressed on a single
                // thread.
                file.ParallelDeflateThreshold = -1;
                file.AddDirectory(path); 
                file.Save(stream);
            }
        }
        else
        {
            // If the directory is gone at write time, nothing is written to the stream and only a
            // warning is logged.
            Program.GetLogger().ReportWarning(string.Format(Localization.ZipFile_DirectoryNotFoundWarning, path), null);
        }
    }

    private void file_AddProgress(object sender, AddProgressEventArgs e)
    {
        string description;
        // Only the after-add event reports a message; other add events are ignored.
        switch (e.EventType)
        {
            case ZipProgressEventType.Adding_AfterAddEntry:
                description = string.Format(LocalizedStrings.LocalizedMessage01(), e.ArchiveName);
                ReportMessage(description);
                break;
            default:
                break;
        }
    }

    private void file_SaveProgress(object sender, SaveProgressEventArgs e)
    {
        string description;
        switch (e.EventType)
        {
            case ZipProgressEventType.Saving_BeforeWriteEntry:
                description = string.Format(LocalizedStrings.LocalizedMessage01(), e.ArchiveName);
                // Reported just before each entry is written, with the library's saved and total
                // entry counts.
                ReportProgress(description, e.EntriesSaved, e.EntriesTotal);
                break;
            default:
                break;
        }
    }
}
