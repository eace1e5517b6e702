using System;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using ReportingGroup = PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup;
using TopicPackage = PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage;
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
            TopicPackage topic = CeDataSiteFixture.CreateRadiologyGroupForTheAdministrator(InputDeviceType.Microphone);

            AppDataAccess.Initialize();
            try
            {
                ActiveSessionInfo session = AppDataAccess.LocalDataCache.SetUpActiveSessionData("ADMINISTRATOR", InputDeviceType.Microphone, null, ProfileType.FrontendRecognition);
                Assert.Equal("ADMINISTRATOR", session.UserName);
                Assert.Equal("Radiology", session.ReportingGroup.Name);
                Assert.Equal(topic.ProductId, session.Topic.ProductId);
                Assert.Equal(topic.SpeechRecognitionPackageProductionId, session.SRPackage.ProductId);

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
