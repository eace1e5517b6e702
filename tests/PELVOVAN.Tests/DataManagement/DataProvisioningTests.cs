using System;
using System.Threading.Tasks;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Activation;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Synchronization;
using PELVOVAN.Reporting;
using Xunit;
using Configuration = PELVOVAN.Internal.Common.Configuration;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;

namespace PELVOVAN.Tests.DataManagement
{
    /// <summary>
    /// The data provisioning server stand-in in its own process, as the README starts it, on the test
    /// settings beside it (in this process it would share AppDataAccess, whose data sites connect on the
    /// thread that opened them): it listens at the address the clients' code names (DataProvisioningUrl,
    /// on loopback) and is stopped with the class.
    /// </summary>
    public sealed class DataProvisioningFixture : IDisposable
    {
        private readonly ManagementApiFixture database = new ManagementApiFixture();
        private readonly StandInHost host;

        public DataProvisioningFixture()
        {
            try
            {
                host = new StandInHost("PELVOVAN.DataProvisioningServer.exe");
            }
            catch
            {
                database.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            host.Dispose();
            database.Dispose();
        }
    }

    public class DataProvisioningTests : IClassFixture<DataProvisioningFixture>
    {
        /// <summary>
        /// Runs the calls within a minute: a server that does not answer fails the test.
        /// </summary>
        private static void Bounded(Action calls)
        {
            Assert.True(Task.Run(calls).Wait(TimeSpan.FromSeconds(60)), "the calls end in time");
        }

        [Fact]
        public void SynchronizationJobRunsThroughARemotingProxyOfTheHostedScheduler()
        {
            Bounded(() =>
            {
                var proxy = (ISyncRemotingScheduler)Activator.GetObject(typeof(ISyncRemotingScheduler), Configuration.DataManagement.DataProvisioningUrl);

                // The scheduler keeps the flag: the implementation's DisableTimeout would throw.
                proxy.DisableTimeout(true);

                uint synchronization = proxy.Synchronize();
                Assert.Equal(SyncRequestStatus.Finished, proxy.WaitJob(synchronization));

                // The one implementation counts the jobs and holds their results.
                uint upload = proxy.UploadSubmittedRecognitionJobs(10);
                Assert.Equal(synchronization + 1, upload);
                Assert.Equal(SyncRequestStatus.Finished, proxy.WaitJob(upload));
                Assert.Equal(false, proxy.GetResult(upload));
            });
        }

        [Fact]
        public void WrongPasswordIsRefusedAfterTheLocalCacheIsSynchronized()
        {
            Bounded(() =>
            {
                User user;
                AppDataAccess.Initialize();
                try
                {
                    Assert.Equal(AuthenticationResult.InvalidPassword, AppDataAccess.LocalDataCache.AuthenticateUser("ADMINISTRATOR", "wrong", out user));
                    Assert.Null(user);
                }
                finally
                {
                    AppDataAccess.Close();
                }

                // The frontend logon: the activation check refuses, whatever the password.
                using (var recognizer = new LocalRecognizer())
                {
                    Assert.Throws<PELVOVANActivationInternalGenericException>(() => recognizer.AuthenticateUser("ADMINISTRATOR", "wrong", out user));
                }
            });
        }
    }
}
