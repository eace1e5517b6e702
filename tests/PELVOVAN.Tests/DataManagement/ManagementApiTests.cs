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
            // The class may have left the process-wide local cache open on the file (the workflow
            // factory's deferred recognition opens it for the life of the process).
            AppDataAccess.CheckAndFixReferenceCounter();
            ManagementDataAccess.Close();
            File.Delete(CeDataSiteFixture.DatabasePath);
        }
    }

    /// <remarks>
    /// RemoveUser, RemoveReportingGroup and UnassignReportingGroup are left out: they abort jobs through the local cache
    /// (AppDataAccess), which here is the same SQL CE file, and closing it closes the one SQL CE
    /// connection of the process under the management site too.
    /// </remarks>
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

            Assert.Equal(AuthenticationResult.Authenticated, ManagementDataAccess.Initialize("ADMINISTRATOR", "ADMINISTRATOR", out user));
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
            // What CreateUser does once the activation check has passed.
            var user = new User("doctor") { FullName = "Ann" };
            user.PrepareForInsert();
            user.Guid = Guid.NewGuid();
            user.SetPassword("secret");
            using (Site.CreateConnection("test"))
            {
                Site.UserAdapter.InsertObject(user);
                Site.UserAdapter.ValidateObject(user);
            }

            IUserAdministration users = ManagementDataAccess.UserAdministration;
            Assert.Contains(users.GetUsers(), (User u) => u.LogonName == "doctor");
            Assert.Equal("Ann", users.GetUser("doctor").FullName);

            users.ChangePassword("doctor", "other");
            Assert.Equal(AuthenticationResult.InvalidPassword, users.AuthenticateUser("doctor", "secret", out User found));
            Assert.Equal(AuthenticationResult.Authenticated, users.AuthenticateUser("doctor", "other", out found));

        }

        [Fact]
        public void ReportingGroupsTextBlocksUnknownWordsAndNodes()
        {
            var topic = new TopicPackage { ProductId = Guid.NewGuid(), Name = "Radiology topic", Language = SRLanguage.DE_DE, Version = "1" };
            using (Site.CreateConnection("test"))
            {
                Site.TopicPackageAdapter.InsertObject(topic, false);
            }
            string configuration = Path.GetTempFileName();
            File.WriteAllLines(configuration, new[] { "[lm.bin]", "Flags=PelvovanSrPackageFile", "[rg.bin]", "Flags=PelvovanReportingGroupFile", "CopyOf=lm.bin" });
            var fileSet = new FileSet("configuration", true);
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileSystemPath = configuration, DestinationServerPath = SapiConfiguration.GetConfigurationFileName(SRLanguage.DE_DE), FileDescription = "configuration" });
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileContent = new byte[] { 1, 2, 3 }, DestinationServerPath = "SRPackages\\DE_DE\\lm.bin", FileDescription = "lm" });
            Site.PushFileSet(ref fileSet, true);
            File.Delete(configuration);

            // Reporting groups and assignments
            IReportingGroupAdministration groups = ManagementDataAccess.ReportingGroupAdministration;
            groups.CreateReportingGroup(new ReportingGroup("Radiology", "x-ray", topic));
            ReportingGroup group = groups.GetReportingGroup("Radiology");
            Assert.True(Site.FileExists("ReportingGroups\\" + group.Id + "\\rg.bin"));
            Assert.Throws<PELVOVANAlreadyExistsException>(() => groups.CreateReportingGroup(new ReportingGroup("Radiology", null, topic)));
            groups.AssignReportingGroup("ADMINISTRATOR", "Radiology");
            Assert.True(groups.IsUserAssignedToReportingGroup("ADMINISTRATOR", "Radiology"));
            Assert.Contains(groups.GetAssignedUsers("Radiology"), (User u) => u.LogonName == "ADMINISTRATOR");

            // Text blocks
            ITextBlockAdministration textBlocks = ManagementDataAccess.TextBlockAdministration;
            textBlocks.CreateTextBlock(new TextBlock { Name = "normal", Description = "normal finding", SpokenAs = "normal", Language = SRLanguage.DE_DE }, new byte[] { 7 });
            TextBlock textBlock = textBlocks.GetTextBlock(SRLanguage.DE_DE, "normal");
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
            words.MarkToAdd(word);
            Assert.Single((System.Collections.Generic.List<UnknownWord>)words.GetUnknownWords(group, UnknownWordStatus.ToBeAdded, false));
            words.DeleteUnknownWordFromDB(word);
            Assert.Empty((System.Collections.Generic.List<UnknownWord>)words.GetUnknownWords(group, false));

            // Backend nodes and data collection
            IBackendNodeAdministration nodes = ManagementDataAccess.NodeAdministration;
            BackendNode node = nodes.AddNodeToPELVOVANSystem(BackendActivity.None);
            Assert.Equal(node.Id, nodes.GetNode(Environment.MachineName).Id);
            nodes.RemoveNode(node);
            Assert.Null(nodes.GetNode(Environment.MachineName));
            Assert.Empty(ManagementDataAccess.DataCollection.GetRecords());
        }
    }
}
