using System;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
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
    /// The local data cache (here the same SQL CE file as the central database, see the configuration).
    /// </summary>
    public class LocalDataCacheTests : IClassFixture<ManagementApiFixture>
    {
        [Fact]
        public void ActiveSessionIsSetUpStoredAndReadBack()
        {
            // A reporting group with its files, assigned to the administrator with an acoustic profile.
            ManagementDataAccess.Initialize("ADMINISTRATOR", "ADMINISTRATOR", out User administrator);
            PELVOVANDataSite site = ManagementDataAccess.ServerSite;
            var srPackage = new SpeechRecognitionPackage { ProductId = Guid.NewGuid(), Name = "German", Language = SRLanguage.DE_DE, Version = "1" };
            var topic = new TopicPackage { ProductId = Guid.NewGuid(), Name = "Radiology topic", Language = SRLanguage.DE_DE, Version = "1", SpeechRecognitionPackageProductionId = srPackage.ProductId };
            var profile = new AcousticProfile(administrator, SRLanguage.DE_DE, InputDeviceType.Microphone, 0, 1);
            using (site.CreateConnection("test"))
            {
                site.SRPackageAdapter.InsertObject(srPackage, false);
                site.TopicPackageAdapter.InsertObject(topic, false);
                profile.PrepareForInsert();
                site.AcousticProfileAdapter.InsertObject(profile);
                site.AcousticProfileAdapter.ValidateObject(profile);
            }
            string configuration = Path.GetTempFileName();
            File.WriteAllLines(configuration, new[] { "[lm.bin]", "Flags=PelvovanSrPackageFile", "[rg.bin]", "Flags=PelvovanReportingGroupFile", "CopyOf=lm.bin" });
            var fileSet = new FileSet("configuration", true);
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileSystemPath = configuration, DestinationServerPath = SapiConfiguration.GetConfigurationFileName(SRLanguage.DE_DE), FileDescription = "configuration" });
            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo { SourceFileContent = new byte[] { 1, 2, 3 }, DestinationServerPath = "SRPackages\\DE_DE\\lm.bin", FileDescription = "lm" });
            site.PushFileSet(ref fileSet, true);
            File.Delete(configuration);
            ManagementDataAccess.ReportingGroupAdministration.CreateReportingGroup(new ReportingGroup("Radiology", "x-ray", topic));
            ManagementDataAccess.ReportingGroupAdministration.AssignReportingGroup("ADMINISTRATOR", "Radiology");
            ManagementDataAccess.Close();

            AppDataAccess.Initialize();
            try
            {
                ActiveSessionInfo session = AppDataAccess.LocalDataCache.SetUpActiveSessionData("ADMINISTRATOR", InputDeviceType.Microphone, null, ProfileType.FrontendRecognition);
                Assert.Equal("ADMINISTRATOR", session.UserName);
                Assert.Equal("Radiology", session.ReportingGroup.Name);
                Assert.Equal(topic.ProductId, session.Topic.ProductId);
                Assert.Equal(srPackage.ProductId, session.SRPackage.ProductId);

                // The session data stored for the engine is read back from the session folder.
                ActiveSessionData stored = Assert.Single(ActiveSessionData.GetActiveSessions(Guid.Empty, session.EngineAndProfileId, 0));
                Assert.Equal("ADMINISTRATOR", stored.LogonName);
                Assert.Equal("Radiology", stored.ReportingGroup);
                Assert.Equal(InputDeviceType.Microphone, stored.Device);
                Assert.Equal(ProfileType.FrontendRecognition, stored.ProfileType);
            }
            finally
            {
                AppDataAccess.Close();
            }
        }
    }
}
