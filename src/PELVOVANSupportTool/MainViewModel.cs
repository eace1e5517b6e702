using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;

/// <summary>
/// What the window and the auto-collect share: the data sources there are to collect, and the
/// writing of their results into one encrypted package (a zip file whose entries are AES-256
/// encrypted with the package password).
/// </summary>
internal sealed class MainViewModel : ComponentBase, IDisposable
{
    /// <summary>
    /// The queries run against each local database: its tables and their columns.
    /// </summary>
    private static readonly string[] databaseQueries = new string[]
    {
        "Tables:SELECT TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES",
        "Columns:SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS"
    };

    private ProgressHandler progressHandler;
    private TraceRecord report;
    private List<string> folders = new List<string>();

    public MainViewModel()
    {
        this.report = new TraceRecord();
        this.report.Identifier = Guid.NewGuid().ToString();
        this.report.Reference = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }

    /// <summary>
    /// The details of the report; the window fills in the description and the e-mail address.
    /// </summary>
    public TraceRecord GetReport()
    {
        return this.report;
    }

    /// <summary>
    /// Adds a folder to collect besides the product's own folders.
    /// </summary>
    public void AddFolder(string folder)
    {
        this.folders.Add(folder);
    }

    public void AddProgressHandler(ProgressHandler handler)
    {
        this.progressHandler += handler;
    }

    public void RemoveProgressHandler(ProgressHandler handler)
    {
        this.progressHandler -= handler;
    }

    /// <summary>
    /// Creates the sources there are to collect, under the names their results get in the package.
    /// A product folder that cannot be found is left out with a warning.
    /// </summary>
    public Dictionary<string, DataSourceBase> CreateSources()
    {
        Dictionary<string, DataSourceBase> sources = new Dictionary<string, DataSourceBase>();
        sources.Add("metadata", new MetadataXmlSource(this.report));
        sources.Add("system", new TextFile(GetSystemText(), ".txt", "System"));
        sources.Add("devices.csv", new DeviceInfoReport());
        sources.Add("msinfo.nfo", new ProcessCheck());

        string cacheFolder = GetFolder(Program.GetCacheFolder);
        if (cacheFolder != null)
        {
            sources.Add("cache.files.csv", new DirectorySource(cacheFolder, true));
            if (Directory.Exists(cacheFolder))
            {
                foreach (string database in Directory.GetFiles(cacheFolder, "*.sdf"))
                {
                    string name = "db." + Path.GetFileNameWithoutExtension(database);
                    string connectionString = "Data Source=" + database;
                    sources.Add(name, new DatabaseSource(new SqlCeConnection(connectionString), true, databaseQueries));
                    sources.Add(name + ".tables.csv", new TableRowCountLoader(new SqlCeConnection(connectionString)));
                }
            }
        }

        string logFolder = GetFolder(Program.GetLogFolder);
        if (logFolder != null)
            sources.Add("logs", new ZipDirectorySource(logFolder, ".zip", "Log files"));

        string binariesFolder = GetFolder(Program.GetBinariesFolder);
        if (binariesFolder != null)
            sources.Add("binaries.csv", new DirectoryScanner(binariesFolder));

        int number = 1;
        foreach (string folder in this.folders)
        {
            sources.Add("folder" + number + ".files.csv", new DirectorySource(folder, true));
            sources.Add("folder" + number, new ZipDirectorySource(folder, ".zip", folder));
            number++;
        }
        return sources;
    }

    /// <summary>
    /// Runs the sources and writes their results into the package: each result under its name, a
    /// summary of all results and the log of the run.
    /// </summary>
    public void WritePackage(SourceGroup sources, string packagePath, string password)
    {
        string staging = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        ProgressHandler handler = new ProgressHandler(OnProgress);
        sources.AddProgressHandler(handler);
        ObservableSource result = sources.Load();
        try
        {
            result.AddChangedHandler(handler);
            result.SetPath(staging);
            result.RemoveChangedHandler(handler);

            OnProgress(this, new ProgressEventArgs(string.Format(LocalizedStrings.LocalizedMessage29(), packagePath)));
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = password;
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                zip.ParallelDeflateThreshold = -1;
                zip.AddDirectory(staging);
                zip.AddEntry("summary.txt", result.GetPath(), Encoding.UTF8);
                zip.AddEntry("log.txt", Program.GetSettingsFilePath(), Encoding.UTF8);
                zip.Save(packagePath);
            }
        }
        finally
        {
            sources.RemoveProgressHandler(handler);
            result.Dispose();
            if (Directory.Exists(staging))
                Directory.Delete(staging, true);
        }
    }

    /// <summary>
    /// A new random password for a package: 16 letters and digits.
    /// </summary>
    public static string CreatePassword()
    {
        const string characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
        byte[] random = new byte[16];
        using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            generator.GetBytes(random);
        StringBuilder sb = new StringBuilder();
        foreach (byte b in random)
            sb.Append(characters[b % characters.Length]);
        return sb.ToString();
    }

    public void Dispose()
    {
        this.progressHandler = null;
    }

    private void OnProgress(object sender, ProgressEventArgs e)
    {
        ProgressHandler handler = this.progressHandler;
        if (handler != null)
            handler(sender, e);
    }

    private static string GetFolder(Func<string> getter)
    {
        try
        {
            string folder = getter();
            return string.IsNullOrEmpty(folder) ? null : folder;
        }
        catch (Exception ex)
        {
            Program.GetLogger().ReportWarning(ex.Message, null);
            return null;
        }
    }

    private static string GetSystemText()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Machine: " + Environment.MachineName);
        sb.AppendLine("User: " + Environment.UserDomainName + "\\" + Environment.UserName);
        sb.AppendLine("OS: " + Environment.OSVersion);
        sb.AppendLine("64-bit OS: " + Environment.Is64BitOperatingSystem);
        sb.AppendLine("64-bit process: " + Environment.Is64BitProcess);
        sb.AppendLine("CLR: " + Environment.Version);
        sb.AppendLine("Processors: " + Environment.ProcessorCount);
        sb.AppendLine("Time: " + DateTime.Now.ToString("O"));
        return sb.ToString();
    }
}
