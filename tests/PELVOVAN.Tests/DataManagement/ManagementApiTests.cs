using System;
using System.IO;
using System.Linq;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;
using ReportingGroup = PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup;
using TextBlock = PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock;
using TopicPackage = PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage;
using SpeechRecognitionPackage = PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage;
using Xunit;

namespace PELVOVAN.Tests.DataManagement
{
    /// <summary>
    /// The management API on a fresh central database, chosen by the configuration (SQL CE site).
    /// </summary>
    public sealed class ManagementApiFixture : IDisposable
    {
        public ManagementApiFixture()
        {
            CeDataSiteFixture.WriteConfiguration();
            ManagementDataAccess.Close();
            File.Delete(CeDataSiteFixture.DatabasePath);
        }

        public void Dispose()
        {
            ManagementDataAccess.Close();
            // The class may have left the process-wide local cache open on the file (the workflow
            // factory's deferred recognition opens it for the life of the process).
            AppDataAccess.CheckAndFixReferenceCounter();
            File.Delete(CeDataSiteFixture.DatabasePath);
        }
    }

    public class ManagementApiTests : IClassFixture<ManagementApiFixture>
    {
        public ManagementApiTests(ManagementApiFixture fixture)
        {
            ManagementDataAccess.Close();
            Assert.Equal(AuthenticationResult.Authenticated, ManagementDataAccess.Initialize("ADMINISTRATOR", "ADMINISTRATOR", out User administrator));
        }

        private static PELVOVANDataSite Site => ManagementDataAccess.ServerSite;

        [Fact]
        public void InitializeLogsOnTheAdministratorAndRefusesAWrongPassword()
        {
            ManagementDataAccess.Close();

            Assert.Equal(AuthenticationResult.InvalidPassword, ManagementDataAccess.Initialize("ADMINISTRATOR", "wrong", out User user));
            Assert.False(ManagementDataAccess.IsInitialized);

            // Logon names compare without case, as in SQL CE.
            Assert.Equal(AuthenticationResult.Authenticated, ManagementDataAccess.Initialize("administrator", "ADMINISTRATOR", out user));
            Assert.True(user.IsSystemAdministrator);
            Assert.True(ManagementDataAccess.IsInitialized);
        }

        [Fact]
        public void UserCreationIsRefusedWithoutActivation()
        {
            Assert.ThrowsAny<Exception>(() => ManagementDataAccess.UserAdministration.CreateUser(new User("unlicensed"), "secret"));
            Assert.False(ManagementDataAccess.UserAdministration.UserExists("unlicensed"));
        }

        [Fact]
        public void UsersAreReadAndAuthenticatedAndTheirPasswordChanged()
        {
            var user = new User("doctor") { FullName = "Ann" };
            InsertUser(user, "secret");

            IUserAdministration users = ManagementDataAccess.UserAdministration;
            Assert.Contains(users.GetUsers(), (User u) => u.LogonName == "doctor");
            Assert.Equal("Ann", users.GetUser("doctor").FullName);

            users.ChangePassword("doctor", "other");
            Assert.Equal(AuthenticationResult.InvalidPassword, users.AuthenticateUser("doctor", "secret", out User found));
            Assert.Equal(AuthenticationResult.Authenticated, users.AuthenticateUser("doctor", "other", out found));

            // UpdateUser is refused by the activation check; what it does once the check has passed.
            user = users.GetUser("doctor");
            user.FullName = "Ann Lee";
            Assert.ThrowsAny<Exception>(() => users.UpdateUser(user));
            user.IncrementVersion();
            using (Site.CreateConnection("test"))
            {
                Site.UserAdapter.UpdateObject(user);
            }
            Assert.Equal("Ann Lee", users.GetUser("doctor").FullName);

            users.RemoveUser("doctor");
            Assert.False(users.UserExists("doctor"));
            Assert.Equal("doctor", Assert.Throws<PELVOVANUserNotFoundException>(() => users.RemoveUser("doctor")).LogonName);
        }

        [Fact]
        public void SpeechRecognitionAndTopicPackagesAreQueriedInstalledAndUninstalled()
        {
            // A speech recognition package folder: its descriptor, the engine configuration and the file it names.
            string srFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var srInfo = new SpeechRecognitionPackageInfo { ProductId = Guid.NewGuid(), Name = "English", Language = SRLanguage.ENU, Version = "1" };
            Serialize(srInfo, Path.Combine(srFolder, "SRPackage.xml"));
            File.WriteAllLines(Path.Combine(srFolder, "SapiConfiguration.ini"), new[] { "[lm.bin]", "Flags=PelvovanSrPackageFile", "[topic.bin]", "Flags=PelvovanTopicFile" });
            File.WriteAllBytes(Path.Combine(srFolder, "lm.bin"), new byte[] { 1 });
            // A topic package folder for it, compatible with this version.
            string topicFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var topicInfo = new TopicPackageInfo { ProductId = Guid.NewGuid(), Name = "Cardiology", Language = SRLanguage.ENU, Version = "999.0.0.0", SpeechRecognitionPackageId = srInfo.ProductId };
            Serialize(topicInfo, Path.Combine(topicFolder, "TopicPackage.xml"));
            File.WriteAllBytes(Path.Combine(topicFolder, "topic.bin"), new byte[] { 2 });

            ISpeechRecognitionPackageAdministration srPackages = ManagementDataAccess.SpeechRecognitionPackageAdministration;
            ITopicPackageAdministration topics = ManagementDataAccess.TopicPackageAdministration;
            Assert.Equal(srInfo, srPackages.QuerySpeechRecognitionPackage(srFolder).PackageInfo);
            // The topic needs its speech recognition package installed.
            Assert.Throws<PELVOVANSpeechRecognitionPackageNotFoundException>(() => topics.InstallTopicPackage(topicFolder));

            Assert.Equal(srInfo.ProductId, srPackages.InstallSpeechRecognitionPackage(srFolder));
            Assert.True(Site.FileExists("SRPackages\\ENU\\lm.bin"));
            Assert.Throws<PELVOVANSpeechRecognitionPackageAlreadyInstalledException>(() => srPackages.InstallSpeechRecognitionPackage(srFolder));
            Assert.Equal(topicInfo, topics.QueryTopicPackage(topicFolder).PackageInfo);
            Assert.Equal(topicInfo.ProductId, topics.InstallTopicPackage(topicFolder));
            Assert.True(Site.FileExists("Topics\\" + topicInfo.ProductId + "\\topic.bin"));
            Assert.Contains(topics.GetTopicPackages(), (TopicPackage t) => t.ProductId == topicInfo.ProductId);
            Assert.Contains(srPackages.GetSpeechRecognitionPackages(), (SpeechRecognitionPackage p) => p.ProductId == srInfo.ProductId);

            // A speech recognition package goes only after its topics.
            Assert.Throws<PELVOVANReferringTopicPackageExistsExceptions>(() => srPackages.UninstallSpeechRecognitionPackage(srInfo.ProductId));
            topics.UninstallTopicPackage(topicInfo.ProductId);
            srPackages.UninstallSpeechRecognitionPackage(srInfo.ProductId);
            Assert.DoesNotContain(topics.GetTopicPackages(), (TopicPackage t) => t.ProductId == topicInfo.ProductId);
            Assert.DoesNotContain(srPackages.GetSpeechRecognitionPackages(), (SpeechRecognitionPackage p) => p.ProductId == srInfo.ProductId);
            Assert.False(Site.FileExists("Topics\\" + topicInfo.ProductId + "\\topic.bin"));
            Assert.False(Site.FileExists("SRPackages\\ENU\\lm.bin"));
            Directory.Delete(srFolder, true);
            Directory.Delete(topicFolder, true);
        }

        [Fact]
        public void RemovingAReportingGroupAndAUserKeepsTheManagementSession()
        {
            ManagementDataAccess.Close();
            CeDataSiteFixture.CreateRadiologyGroupForTheAdministrator(InputDeviceType.Microphone);
            Assert.Equal(AuthenticationResult.Authenticated, ManagementDataAccess.Initialize("ADMINISTRATOR", "ADMINISTRATOR", out User administrator));
            InsertUser(new User("typist"), "secret");

            // Both abort their jobs through the local cache, which nothing but the session holds.
            Assert.False(AppDataAccess.IsInitialized);
            ManagementDataAccess.ReportingGroupAdministration.RemoveReportingGroup("Radiology");
            ManagementDataAccess.UserAdministration.RemoveUser("typist");
            Assert.Null(ManagementDataAccess.ReportingGroupAdministration.GetReportingGroup("Radiology"));
            Assert.False(ManagementDataAccess.UserAdministration.UserExists("typist"));
        }

        /// <summary>
        /// What CreateUser does once the activation check has passed.
        /// </summary>
        private static void InsertUser(User user, string password)
        {
            user.PrepareForInsert();
            user.Guid = Guid.NewGuid();
            user.SetPassword(password);
            using (Site.CreateConnection("test"))
            {
                Site.UserAdapter.InsertObject(user);
                Site.UserAdapter.ValidateObject(user);
            }
        }

        private static void Serialize<T>(T packageInfo, string path)
        {
            using (var stream = File.Create(path))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(stream, packageInfo);
            }
        }

        [Fact]
        public void AnExportedAcousticModelsBinaryEntriesBindTheUserButNoOtherType()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SerializationTypeConverter() };
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, new User("doctor") { Gender = UserGender.Female, IntegrationGuid = Guid.NewGuid() });
                formatter.Serialize(stream, new Version(1, 2));
                stream.Position = 0;
                Assert.Equal("doctor", ((User)formatter.Deserialize(stream)).LogonName);
                Assert.Throws<System.Runtime.Serialization.SerializationException>(() => formatter.Deserialize(stream));
            }
        }

        [Fact]
        public void ReportingGroupsTextBlocksUnknownWordsAndNodes()
        {
            var topic = new TopicPackage { ProductId = Guid.NewGuid(), Name = "Radiology topic", Language = SRLanguage.DE_DE, Version = "1" };
            using (Site.CreateConnection("test"))
            {
                Site.TopicPackageAdapter.InsertObject(topic, false);
            }
            CeDataSiteFixture.PushGermanConfiguration(Site);

            // Reporting groups and assignments
            IReportingGroupAdministration groups = ManagementDataAccess.ReportingGroupAdministration;
            groups.CreateReportingGroup(new ReportingGroup("Radiology", "x-ray", topic));
            ReportingGroup group = groups.GetReportingGroup("Radiology");
            Assert.True(Site.FileExists("ReportingGroups\\" + group.Id + "\\rg.bin"));
            Assert.Throws<PELVOVANAlreadyExistsException>(() => groups.CreateReportingGroup(new ReportingGroup("Radiology", null, topic)));
            groups.AssignReportingGroup("ADMINISTRATOR", "Radiology");
            Assert.True(groups.IsUserAssignedToReportingGroup("ADMINISTRATOR", "Radiology"));
            // A user that carries only the logon name meets the stored assignment.
            Assert.Throws<InvalidOperationException>(() => groups.AssignReportingGroup(new User("ADMINISTRATOR"), group));
            Assert.Contains(groups.GetAssignedUsers("Radiology"), (User u) => u.LogonName == "ADMINISTRATOR");

            // Text blocks; their names compare without case, as in SQL CE.
            ITextBlockAdministration textBlocks = ManagementDataAccess.TextBlockAdministration;
            textBlocks.CreateTextBlock(new TextBlock { Name = "normal", Description = "normal finding", SpokenAs = "normal", Language = SRLanguage.DE_DE }, new byte[] { 7 });
            Assert.Throws<PELVOVANTextBlockAlreadyExistsException>(() => textBlocks.CreateTextBlock(new TextBlock { Name = "Normal", Description = "", SpokenAs = "normal", Language = SRLanguage.DE_DE }, new byte[] { 7 }));
            TextBlock textBlock = textBlocks.GetTextBlock(SRLanguage.DE_DE, "NORMAL");
            textBlocks.UpdateTextBlock(textBlock, new byte[] { 8, 9 });
            Assert.Equal(new byte[] { 8, 9 }, textBlocks.GetTextBlockContent(textBlock));
            textBlocks.RemoveTextBlock(textBlock);
            Assert.Null(textBlocks.GetTextBlock(SRLanguage.DE_DE, "normal"));

            // Unknown words
            IUnknownWordAdministration words = ManagementDataAccess.UnknownWordAdministration;
            User administrator = ManagementDataAccess.UserAdministration.GetUser("ADMINISTRATOR");
            words.AddUnknownWords(administrator.Id, group.Id, Guid.NewGuid(), new[]
            {
                new PELVOVAN.Internal.Core.DataTransferObjects.UnknownWordOccurrence("Pneumothorax", "a Pneumothorax here", 2, PELVOVAN.Internal.Core.UWEligibility.Eligible),
                new PELVOVAN.Internal.Core.DataTransferObjects.UnknownWordOccurrence("x", "an x", 3, PELVOVAN.Internal.Core.UWEligibility.NotEligibleTooShort),
            });
            // Only eligible words are kept.
            UnknownWord word = Assert.Single((System.Collections.Generic.List<UnknownWord>)words.GetUnknownWords(group, true));
            Assert.Equal("Pneumothorax", word.Grapheme);
            groups.UpdateUnhandledUnknownWordCount(group.Id);
            Assert.Equal(1, groups.GetReportingGroup(group.Id).UnhandledUnknownWordCount);
            words.MarkToAdd(word);
            Assert.Single((System.Collections.Generic.List<UnknownWord>)words.GetUnknownWords(group, UnknownWordStatus.ToBeAdded, false));
            words.DeleteUnknownWordFromDB(word);
            Assert.Empty((System.Collections.Generic.List<UnknownWord>)words.GetUnknownWords(group, false));

            // Backend nodes and data collection
            IBackendNodeAdministration nodes = ManagementDataAccess.NodeAdministration;
            BackendNode node = nodes.AddNodeToPELVOVANSystem(BackendActivity.None);
            Assert.Equal(node.Id, nodes.GetNode(Environment.MachineName).Id);
            node.AssignedActivities = BackendActivity.ReportingGroupAdaptation | BackendActivity.DeferredRecognition;
            nodes.UpdateNode(node);
            Assert.Equal(node.AssignedActivities, nodes.GetNode(node.Id).AssignedActivities);
            // The installation's update (given SQL) runs against the created schema.
            nodes.UpdateNodeAssignmentsUnTouched(node);
            // Only one node may adapt reporting groups.
            BackendNode other = nodes.GetNode(node.Id);
            other.ComputerName = "OTHER";
            Assert.Throws<ArgumentException>(() => nodes.UpdateNode(other));
            nodes.RemoveNode(node);
            Assert.Null(nodes.GetNode(Environment.MachineName));

            // A collected document (as the adaptation managers store it) is listed and removed with its file.
            var collected = new CollectedData { UserId = administrator.Id, ReportingGroupId = group.Id, SpeechDocumentId = Guid.NewGuid(), Language = SRLanguage.DE_DE, Status = JobStatus.Finished, SubmitDate = DateTime.UtcNow, LastStatusChange = DateTime.UtcNow, IsValid = true };
            using (Site.CreateConnection("test"))
            {
                Site.DataCollectionAdapter.InsertObject(collected, false);
            }
            var fileSet = new FileSet("collected", true);
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileContent = new byte[] { 4 }, DestinationServerPath = collected.DocumentPath, FileDescription = "collected" });
            Site.PushFileSet(ref fileSet, true);
            IDataCollection dataCollection = ManagementDataAccess.DataCollection;
            CollectedData record = Assert.Single(dataCollection.GetRecords());
            dataCollection.Remove(record);
            Assert.Empty(dataCollection.GetRecords());
            Assert.False(Site.FileExists(collected.DocumentPath));

            // Unassigning and removing abort the jobs of the group through the local cache first.
            groups.UnassignReportingGroup("ADMINISTRATOR", "Radiology");
            Assert.False(groups.IsUserAssignedToReportingGroup("ADMINISTRATOR", "Radiology"));
            groups.RemoveReportingGroup("Radiology");
            Assert.Null(groups.GetReportingGroup("Radiology"));
            Assert.False(Site.FileExists("ReportingGroups\\" + group.Id + "\\rg.bin"));
        }
    }
}
