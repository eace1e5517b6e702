extern alias SupportTool;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ionic.Zip;
using Xunit;

namespace PELVOVAN.Tests.SupportTool
{
    using CsvWriter = SupportTool::CsvWriter;
    using ExitStatus = SupportTool::ExitStatus;
    using Settings = SupportTool::PELVOVANSupportTool.Properties.Settings;

    /// <summary>
    /// The support tool's command line (Program.Main), run in this process.
    /// </summary>
    public class AutoCollectTests
    {
        private static int RunMain(params string[] args)
        {
            MethodInfo main = typeof(CsvWriter).Assembly.GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void AutoCollectWritesEachSourceIntoTheEncryptedPackage()
        {
            string root = Path.Combine(Path.GetTempPath(), "supporttool-" + Guid.NewGuid().ToString("N"));
            string cache = Path.Combine(root, "cache");
            string folder = Path.Combine(root, "data");
            Directory.CreateDirectory(cache);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "sub", "b.log"), "beta");
            // The local database the tool reads from the cache folder.
            string database = Path.Combine(cache, "Cache.sdf");
            using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + database))
                engine.CreateDatabase();
            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + database))
            {
                connection.Open();
                using (SqlCeCommand command = new SqlCeCommand("CREATE TABLE Users (Id int NOT NULL, Name nvarchar(50))", connection))
                    command.ExecuteNonQuery();
            }
            Settings.Default.LocalCacheFolder = cache;
            ExitStatus.Reset();
            string package = Path.Combine(root, "package.zip");

            try
            {
                Assert.Equal(0, RunMain(package, "Secret-1", folder));

                using (ZipFile zip = ZipFile.Read(package))
                {
                    List<string> names = zip.Entries.Select(e => e.FileName).ToList();
                    foreach (string expected in new[] { "metadata.report.xml", "system.txt", "cache.files.csv", "folder1.files.csv", "folder1.zip", "summary.txt", "log.txt" })
                        Assert.Contains(names, n => n.EndsWith(expected));
                    // The cache's tables and columns, from the database's catalogue.
                    Assert.Contains("Users", Extract(zip, "db.Cache/Tables.csv"));
                    Assert.Contains("Name", Extract(zip, "db.Cache/Columns.csv"));
                    Assert.Contains("Users", Extract(zip, "db.Cache.tables.csv"));
                    Assert.All(zip.Entries.Where(e => e.UncompressedSize > 0), e => Assert.Equal(EncryptionAlgorithm.WinZipAes256, e.Encryption));

                    Assert.Throws<BadPasswordException>(() => zip["folder1.files.csv"].ExtractWithPassword(new MemoryStream(), "wrong"));
                    string csv = Extract(zip, "folder1.files.csv");
                    Assert.Contains(Path.Combine(folder, "a.txt"), csv);
                    Assert.Contains(Path.Combine(folder, "sub", "b.log"), csv);

                    // The report's XML declaration names the encoding its bytes are in.
                    MemoryStream metadata = new MemoryStream();
                    zip["metadata.report.xml"].ExtractWithPassword(metadata, "Secret-1");
                    metadata.Position = 0;
                    Assert.Equal("report", XDocument.Load(metadata).Root.Name.LocalName);
                }
            }
            finally
            {
                Settings.Default.LocalCacheFolder = string.Empty;
                Directory.Delete(root, true);
            }
        }

        private static string Extract(ZipFile zip, string name)
        {
            MemoryStream text = new MemoryStream();
            zip[name].ExtractWithPassword(text, "Secret-1");
            return System.Text.Encoding.UTF8.GetString(text.ToArray());
        }

        [Theory]
        [InlineData("-1755042661", 0)]   // the help switch (its text is hidden: the stand-in gives the key)
        [InlineData("-x", -1)]           // an unknown argument
        public void HelpSwitchAndBadArgumentGiveTheirExitCodes(string argument, int exitCode)
        {
            Assert.Equal(exitCode, RunMain(argument));
        }
    }
}
