using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PELVOVAN.Internal.Activation;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Reporting;
using PELVOVAN.Tests.DataManagement;
using Xunit;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;

namespace PELVOVAN.Tests.FrontendRemote
{
    /// <summary>
    /// The frontend-remote server stand-in on this machine, reached by the SDK's RemoteRecognizerClient
    /// over the duplex net.tcp binding on loopback.
    /// </summary>
    public class RemoteRecognitionTests : IClassFixture<ManagementApiFixture>
    {
        [Fact]
        public void ClientReachesTheServerOfItsSettingLogonIsRefusedAndAnEmulatedRecognitionComesBack()
        {
            // The clients' setting names the server of this machine; the host takes its port from it.
            File.AppendAllText(Path.Combine(ConfigFramework.LocalFileRepository, "1367469298"),
                "[PELVOVAN.FrontendRemoteClient]\r\nFerServerUrl=net.tcp://localhost:18086/RemoteRecognizer/\r\n");
            ConfigFramework.Initialize();
            Assert.Equal("net.tcp://localhost:18086/RemoteRecognizer/", FrontendRemoteClient.FerServerUrl);
            CeDataSiteFixture.CreateRadiologyGroupForTheAdministrator(InputDeviceType.Microphone);

            // The host program runs in its own process, as the README starts it, on the test's
            // settings beside it. Bounded: a connection that hangs fails the test.
            string hostFolder = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ConfigFramework).Assembly.Location), "1367469402"), Path.Combine(hostFolder, "1367469402"), true);
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "PELVOVAN.RemoteRecognizerServer.exe")
            {
                WorkingDirectory = hostFolder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var host = Process.Start(start))
            {
                var run = Task.Run(() =>
                {
                    string line;
                    while ((line = host.StandardOutput.ReadLine()) != "Press Enter to stop.")
                    {
                        Assert.NotNull(line);
                    }

                    using (var client = new RemoteRecognizerClient(FrontendRemoteClient.FerServerUrl))
                    {
                        client.Initialize();
                        Assert.Equal(RecognizerConnectionState.Connected, client.RecognizerConnectionState);

                        // Logon goes through the server's licence check, which refuses without an activation.
                        User user;
                        Assert.Throws<PELVOVANActivationInternalGenericException>(() => client.AuthenticateUser("ADMINISTRATOR", "ADMINISTRATOR", out user));

                        // Behind the check: what the session runs after a passed logon.
                        var context = new RecognitionContextMetadata { AuthorName = "ADMINISTRATOR", AudioInputDeviceType = InputDeviceType.Microphone, ReportingGroupName = "Radiology" };
                        client.InitProfile(context, ProfileType.Remote);
                        Assert.Equal("Radiology topic", context.TopicName);

                        RecognitionEventArgs recognized = null;
                        var arrived = new ManualResetEventSlim();
                        client.Recognition += (s, e) => { recognized = e; arrived.Set(); };
                        client.Emulate("no change in the findings");
                        Assert.True(arrived.Wait(TimeSpan.FromSeconds(20)), "the recognition reaches the client");
                        Assert.Equal("no change in the findings", recognized.Result.RecognizedText);
                    }
                });
                try
                {
                    Assert.True(run.Wait(TimeSpan.FromSeconds(90)), "the loopback run ends in time");
                }
                finally
                {
                    host.StandardInput.WriteLine();
                    if (!host.WaitForExit(10000))
                    {
                        host.Kill();
                    }
                }
            }
        }
    }
}
