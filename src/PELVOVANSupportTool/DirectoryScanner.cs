/*
 * Scans a directory tree for assembly files that match two name patterns, wraps each file that can
 * be read in an AssemblyInfo, and hands the list to a report object. Load does the scan, reports
 * progress as it goes, and returns a DirectoryScanReport. That report gives a text summary through
 * GetPath and writes a CSV file through SetPath, both built from the same stored list and
 * directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

internal sealed class DirectoryScanner : DataSourceBase
{
    private string _AssemblyDir;

    public DirectoryScanner(string assemblyDir)
    {
        this._AssemblyDir = assemblyDir;
    }

    public override string GetSourceName()
    {
        return "Assembly Info: " + _AssemblyDir;
    }

    public override ObservableSource Load()
    {
        var assemblyVersions = new List<AssemblyInfo>();

        // Both searches include all subdirectories, and the second pattern is broader than the
        // first.
        string[] files = Directory.GetFiles(_AssemblyDir, "ZALVOMEX.Portal.*.dll", SearchOption.AllDirectories);
        string[] representationAssemblyFiles = Directory.GetFiles(_AssemblyDir, "ZALVOMEX.*.dll", SearchOption.AllDirectories);

        int i = 1;
        // Progress runs over both arrays combined. With 3 and 5 matches, total is 8 and the
        // counter goes from 1 to 8 across the two loops.
        int total = files.Length + representationAssemblyFiles.Length;
        foreach (var file in files)
        {
            ReportProgress(string.Format(LocalizedStrings.LocalizedMessage02(), Path.GetFileName(file)), i++, total);

            // A file that AssemblyInfo cannot read is skipped with no trace. Progress still
            // advances because i was incremented before the attempt.
            try
            {
                assemblyVersions.Add(new AssemblyInfo(file));
            }
            catch
            {
            }

        }

        foreach (var file in representationAssemblyFiles)
        {
            ReportProgress(string.Format(LocalizedStrings.LocalizedMessage02(), Path.GetFileName(file)), i++, total);

            try
            {
                assemblyVersions.Add(new AssemblyInfo(file));
            }
            catch
            {
            }
        }

        return new DirectoryScanReport(_AssemblyDir, assemblyVersions);
    }

    /// <summary>
    /// Snapshot of one scan: the scanned directory and its own copy of the assemblies found.
    /// </summary>
    protected sealed class DirectoryScanReport : ObservableSource
    {
        private string _ZalvoMexDir;
        private List<AssemblyInfo> _AssemblyVersions;

        public DirectoryScanReport(string zalvoMexDir, IEnumerable<AssemblyInfo> assemblyVersions)
        {
            _ZalvoMexDir = zalvoMexDir;
            _AssemblyVersions = new List<AssemblyInfo>(assemblyVersions);
        }

        public override string GetName()
        {
            return "Zalvomex Assembly Version Info";
        }

        public override string GetTitle()
        {
            return "Zalvomex Assembly Version Info: " + _ZalvoMexDir;
        }

        public override string GetPath()
        {
            StringBuilder sb = new StringBuilder();
            // The summary header takes the assembly count and the scanned directory as its two
            // format arguments. One line per assembly follows it.
            sb.AppendFormat(StringDecoder.DecodeString(-1755024757), _AssemblyVersions.Count, _ZalvoMexDir);
            sb.AppendLine();
            foreach (var entry in _AssemblyVersions)
            {
                sb.AppendLine(StringDecoder.DecodeString(-1755024728) + entry.GetAssemblyName());
            }
            return sb.ToString();
        }

        public override void SetPath(string saveFileName)
        {
            // The writer is disposed in the finally block, so the file is closed even when writing
            // a row throws.
            CsvWriter csv = new CsvWriter(saveFileName);
            try
            {
                // write out column headers
                csv.WriteStrings(new[]
                {
                    StringDecoder.DecodeString(-1755024735),
                    StringDecoder.DecodeString(-1755024676),
                    StringDecoder.DecodeString(-1755024694),
                    StringDecoder.DecodeString(-1755024642),
                    StringDecoder.DecodeString(-1755024660),
                    StringDecoder.DecodeString(-1755024609),
                    StringDecoder.DecodeString(-1755024631),
                    StringDecoder.DecodeString(-1755024583)
                });

                // Progress counts from 1 to the number of assemblies, one step per data row; the
                // header row is not counted.
                int i = 1;
                foreach (var entry in _AssemblyVersions)
                {
                    Report(string.Format(LocalizedStrings.LocalizedMessage19(), _ZalvoMexDir), i++, _AssemblyVersions.Count);

                    // Row values follow the order of the eight header columns. An entry with no
                    // assembly name gets an empty processor-architecture cell.
                    csv.WriteObjects(new object[]
                    {
                        entry.GetName2(),
                        entry.GetVersion(),
                        entry.GetConfiguration(),
                        entry.GetCulture(),
                        entry.GetAssemblyName() != null ? entry.GetAssemblyName().ProcessorArchitecture.ToString() : string.Empty,
                        entry.IsGlobalAssemblyCache(),
                        entry.GetFullName(),
                        entry.GetFullPath()
                    });
                }
            }
            finally
            {
                ((IDisposable)csv).Dispose();
            }
        }
    }
}
