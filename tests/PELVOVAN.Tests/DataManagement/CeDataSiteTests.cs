using System;
using System.Data;
using System.IO;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;
using ReportingGroup = PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup;
using TopicPackage = PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage;
using SpeechRecognitionPackage = PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage;
using Xunit;

namespace PELVOVAN.Tests.DataManagement
{
    /// <summary>
    /// A fresh database file for the class: the SQL CE site creates it with the schema on first use.
    /// All SQL CE sites of a process share one connection, so the file keeps one path, beside the
    /// assemblies (test runs from other output folders at the same time have their own).
    /// </summary>
    public sealed class CeDataSiteFixture : IDisposable
    {
        internal static readonly string DatabasePath = Path.Combine(Path.GetDirectoryName(typeof(CeDataSiteFixture).Assembly.Location), "Database", "Central.sdf");

        public CeDataSiteFixture()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            WriteConfiguration();
            File.Delete(DatabasePath);
            Site = (PELVOVANDataCeSite)DataManagementConfiguration.ServerConnection.CreateSite();
        }

        internal PELVOVANDataCeSite Site { get; private set; }

        /// <summary>
        /// The configuration file beside the assembly names the local file repository (its file,
        /// section and key names are hidden strings, which stand for their keys).
        /// </summary>
        internal static void WriteConfiguration()
        {
            string folder = Path.GetDirectoryName(typeof(PELVOVANDataSite).Assembly.Location);
            string repository = Path.Combine(folder, "ConfigRepository");
            Directory.CreateDirectory(repository);
            File.WriteAllText(Path.Combine(folder, "1367469402"), "[1367469379]\n1367469420=" + repository + "\n");
            // The settings files of the repository (the one read first in the process): the central
            // database and the local cache are this SQL CE file; audio is PCM (the Speex codec is a
            // Windows driver).
            repository = ConfigFramework.LocalFileRepository;
            File.WriteAllText(Path.Combine(repository, "PELVOVANNode.config.ini"), "[1367470034]\r\n1367470016=1367468713\r\n");
            File.WriteAllText(Path.Combine(repository, "1367469298"), "[1367470034]\r\n1367470016=1367468713\r\n[PELVOVAN.DataManagement]\r\n"
                + "RSDKCENTRALDBTYPE=SqlCompact\r\nRSDKCENTRALDBMS=" + Path.GetDirectoryName(DatabasePath) + "\r\nRSDKCENTRALDBNAME=" + Path.GetFileName(DatabasePath) + "\r\n"
                + "RSDKLOCALCACHEDBTYPE=SqlCompact\r\nRSDKLOCALCACHEDBPATH=" + DatabasePath + "\r\n[PELVOVAN.Core]\r\nUseSpeex=false\r\n");
            ConfigFramework.Initialize();
        }

        /// <summary>
        /// The German reporting group "Radiology" with its configuration and files, assigned to the
        /// administrator, who gets an acoustic profile for the device; the management session is
        /// closed again. Gives the group's topic (its SR package is SpeechRecognitionPackageProductionId).
        /// </summary>
        internal static TopicPackage CreateRadiologyGroupForTheAdministrator(InputDeviceType device)
        {
            ManagementDataAccess.Initialize("ADMINISTRATOR", "ADMINISTRATOR", out User administrator);
            PELVOVANDataSite site = ManagementDataAccess.ServerSite;
            var srPackage = new SpeechRecognitionPackage { ProductId = Guid.NewGuid(), Name = "German", Language = SRLanguage.DE_DE, Version = "1" };
            var topic = new TopicPackage { ProductId = Guid.NewGuid(), Name = "Radiology topic", Language = SRLanguage.DE_DE, Version = "1", SpeechRecognitionPackageProductionId = srPackage.ProductId };
            var profile = new AcousticProfile(administrator, SRLanguage.DE_DE, device, 0, 1);
            using (site.CreateConnection("test"))
            {
                site.SRPackageAdapter.InsertObject(srPackage, false);
                site.TopicPackageAdapter.InsertObject(topic, false);
                profile.PrepareForInsert();
                site.AcousticProfileAdapter.InsertObject(profile);
                site.AcousticProfileAdapter.ValidateObject(profile);
            }
            PushGermanConfiguration(site);
            ManagementDataAccess.ReportingGroupAdministration.CreateReportingGroup(new ReportingGroup("Radiology", "x-ray", topic));
            ManagementDataAccess.ReportingGroupAdministration.AssignReportingGroup("ADMINISTRATOR", "Radiology");
            ManagementDataAccess.Close();
            return topic;
        }

        /// <summary>
        /// The German engine configuration, whose reporting-group file is a copy of the SR package's
        /// lm.bin, and that lm.bin, pushed to the site.
        /// </summary>
        internal static void PushGermanConfiguration(PELVOVANDataSite site)
        {
            string configuration = Path.GetTempFileName();
            File.WriteAllLines(configuration, new[] { "[lm.bin]", "Flags=PelvovanSrPackageFile", "[rg.bin]", "Flags=PelvovanReportingGroupFile", "CopyOf=lm.bin" });
            var fileSet = new FileSet("configuration", true);
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileSystemPath = configuration, DestinationServerPath = SapiConfiguration.GetConfigurationFileName(SRLanguage.DE_DE), FileDescription = "configuration" });
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileContent = new byte[] { 1, 2, 3 }, DestinationServerPath = "SRPackages\\DE_DE\\lm.bin", FileDescription = "lm" });
            site.PushFileSet(ref fileSet, true);
            File.Delete(configuration);
        }

        public void Dispose()
        {
            Site.Dispose();
            File.Delete(DatabasePath);
        }
    }

    public class CeDataSiteTests : IClassFixture<CeDataSiteFixture>
    {
        private readonly PELVOVANDataCeSite site;

        public CeDataSiteTests(CeDataSiteFixture fixture)
        {
            site = fixture.Site;
        }

        [Fact]
        public void ConfigurationFileOfTheLanguageGivesTheFilesOfAReportingGroup()
        {
            string source = Path.GetTempFileName();
            File.WriteAllLines(source, new[]
            {
                "[lm.bin]", "Flags=PelvovanSrPackageFile",
                "[rg.bin]", "Flags=PelvovanReportingGroupFile", "CopyOf=lm.bin",
                "[user.bin]", "Flags=PelvovanUserFile", "Optional=true",
            });
            var fileSet = new FileSet("configuration", true);
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileSystemPath = source, DestinationServerPath = SapiConfiguration.GetConfigurationFileName(SRLanguage.DE_DE), FileDescription = "configuration" });
            site.PushFileSet(ref fileSet, true);
            File.Delete(source);

            var group = new ReportingGroup("Radiology", null, Guid.NewGuid(), SRLanguage.DE_DE) { Id = 7 };
            var configuration = new SapiConfiguration(site, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(null, group, null), null, SpeechEngineUsage.Recognition);

            SapiFile groupFile = configuration.InstallerDictionary["rg.bin"];
            Assert.Equal("ReportingGroups\\7\\rg.bin", groupFile.DatabasePath);
            Assert.True(groupFile.IsInstallable);
            Assert.Same(configuration.InstallerDictionary["lm.bin"], configuration.GetSourceFile(groupFile));
            Assert.Equal("SRPackages\\DE_DE\\lm.bin", configuration.InstallerDictionary["lm.bin"].DatabasePath);
            // Without a user, a user file has no place in the datasite.
            Assert.Null(configuration.InstallerDictionary["user.bin"].DatabasePath);
            Assert.True(configuration.InstallerDictionary["user.bin"].IsOptional);
        }

        [Fact]
        public void PullWithoutCopyingSkipsAMissingOptionalFile()
        {
            var fileSet = new FileSet("optional", true);
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceServerPath = "Users\\missing.bin", IsOptionalForPull = true, FileDescription = "optional" });

            Assert.Equal(PullFileResult.Success, site.PullFileSet(ref fileSet, false));
        }

        [Fact]
        public void NewDatabaseHasTheSchemaVersionAndTheAdministratorLogon()
        {
            Assert.Equal(56, site.GetHeader().Version);

            var administrator = site.UserAdapter.GetUser("ADMINISTRATOR");
            Assert.True(administrator.IsSystemAdministrator);
            Assert.Equal(AuthenticationResult.Authenticated, administrator.VerifyPassword("ADMINISTRATOR"));
            Assert.Equal(AuthenticationResult.InvalidPassword, administrator.VerifyPassword("wrong"));
        }

        [Fact]
        public void BuiltCommandsInsertSelectUpdateCountAndDelete()
        {
            const string Table = "PELVOVAN_SystemConfiguration";
            using (site.CreateConnection("builder test"))
            {
                Run(site.CreateInsertCommand(Table, new[] { P("valid", true), P("key", "a"), P("value", "1") }, false));
                Run(site.CreateInsertCommand(Table, new[] { P("valid", true), P("key", "b"), P("value", "2") }, false));
                Assert.Equal(1, Run(site.CreateUpdateCommand(Table, new[] { P("value", "3") }, new[] { P("key", "b"), P("valid", true) })));

                using (var select = site.CreateSelectCommand(Table, new[] { "key", "value" },
                    new[] { new PELVOVANDataSite.CommandParameter("value", "1", PELVOVANDataSite.CommandParameterCondition.Greater) }, new[] { "-key" }, 1))
                using (var reader = DatabaseHelper.ExecuteReader(select, CommandBehavior.Default))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("b", reader["key"]);
                    Assert.Equal("3", reader["value"]);
                    Assert.False(reader.Read());
                }

                Assert.Equal(1, Convert.ToInt32(DatabaseHelper.ExecuteScalar(site.CreateCountCommand(Table, "id", new[] { P("key", "a") }))));
                Assert.Equal(1, Run(site.CreateDeleteCommand(Table, P("key", "a"), P("valid", true))));
                Assert.Equal(1, Convert.ToInt32(DatabaseHelper.ExecuteScalar(site.CreateCountCommand(Table, "id", null))));
            }
        }

        private static PELVOVANDataSite.CommandParameter P(string name, object value)
        {
            return new PELVOVANDataSite.CommandParameter(name, value);
        }

        private static int Run(IDbCommand command)
        {
            using (command)
            {
                return DatabaseHelper.ExecuteNonQuery(command);
            }
        }
    }
}
