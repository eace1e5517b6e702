using System;
using PELVOVAN.CentralRepository;
using PELVOVAN.Tests.DataManagement;
using PELVOVAN.Workflow;
using Xunit;

namespace PELVOVAN.Tests.Sdk
{
    /// <summary>
    /// The public factories on a fresh SQL CE central database (the configuration the data
    /// management tests write), which holds no activation record.
    /// </summary>
    public class CentralRepositoryFactoryTests : IClassFixture<ManagementApiFixture>
    {
        [Fact]
        public void AdministratorSessionSwitchesDataCollection()
        {
            User user;
            Assert.Equal(AuthenticationResult.Authenticated, CentralRepositoryFactory.OpenDataSession("ADMINISTRATOR", "ADMINISTRATOR", out user));
            try
            {
                Assert.Equal("ADMINISTRATOR", user.LogonName);
                var dataCollection = CentralRepositoryFactory.DataCollectionAdministration;
                Assert.False(dataCollection.IsDataCollectionEnabled);
                dataCollection.IsDataCollectionEnabled = true;
                Assert.True(dataCollection.IsDataCollectionEnabled);
                Assert.Empty(dataCollection.GetItems());
            }
            finally
            {
                CentralRepositoryFactory.CloseDataSession();
            }

            Assert.False(CentralRepositoryFactory.IsInitialized);
        }

        [Fact]
        public void ASessionScopeLogsOnWithTheGivenAccount()
        {
            using (CentralRepositoryFactoryDataSessionScope.Initialize("ADMINISTRATOR", "ADMINISTRATOR"))
            {
                Assert.True(CentralRepositoryFactory.IsInitialized);
            }

            Assert.False(CentralRepositoryFactory.IsInitialized);
        }

        [Fact]
        public void DeferredRecognitionSubmitIsRefusedWithoutActivation()
        {
            // The licence check comes before the document is read.
            var e = Assert.Throws<PELVOVAN.Exceptions.PELVOVANInternalErrorException>(
                () => WorkflowFactory.DeferredRecognition.Submit(null, DeferredRecognitionPriorities.Normal, null));
            Assert.IsType<PELVOVAN.Internal.Activation.PELVOVANActivationInternalGenericException>(e.InnerException);
        }
    }
}
