using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using PELVOVAN.Internal.Activation;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Remote;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.FrontendRemote;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Tests.DataManagement;
using Xunit;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;

namespace PELVOVAN.Tests.FrontendRemote
{
    /// <summary>
    /// The frontend-remote server stand-in on this machine, reached by the SDK's RemoteRecognizerClient
    /// over the duplex net.tcp binding on loopback; what a logged-on session runs is called in process.
    /// </summary>
    public class RemoteRecognitionTests : IClassFixture<ManagementApiFixture>
    {
        [Fact]
        public void RefusedLogonLeavesTheSessionRefusedAndBehindTheCheckEmulatedSpeechReachesTheClientCallback()
        {
            // The clients' setting names the server of this machine; the host takes its port from it.
            File.AppendAllText(Path.Combine(ConfigFramework.LocalFileRepository, "1367469298"),
                "[PELVOVAN.FrontendRemoteClient]\r\nFerServerUrl=net.tcp://localhost:18116/RemoteRecognizer/\r\n");
            ConfigFramework.Initialize();
            Assert.Equal("net.tcp://localhost:18116/RemoteRecognizer/", FrontendRemoteClient.FerServerUrl);
            CeDataSiteFixture.CreateRadiologyGroupForTheAdministrator(InputDeviceType.Microphone);

            // The host program runs in its own process. Bounded: a connection that hangs fails the test.
            using (new StandInHost("PELVOVAN.RemoteRecognizerServer.exe"))
            {
                var run = Task.Run(() =>
                {
                    using (var client = new RemoteRecognizerClient(FrontendRemoteClient.FerServerUrl))
                    {
                        client.Initialize();
                        Assert.Equal(RecognizerConnectionState.Connected, client.RecognizerConnectionState);

                        // Logon goes through the server's licence check, which refuses without an activation.
                        User user;
                        Assert.Throws<PELVOVANActivationInternalGenericException>(() => client.AuthenticateUser("ADMINISTRATOR", "ADMINISTRATOR", out user));

                        // The refused session is served nothing: no emulation, no recognizer.
                        Assert.Throws<UnauthorizedAccessException>(() => client.Emulate("no change in the findings"));
                        var refused = Assert.Throws<PELVOVANRemoteConnectionException>(() => client.OpenRecognizer(Guid.Empty, Guid.Empty, true));
                        Assert.Contains("has not logged on", refused.Message);
                    }

                    // Adaptation data, sent on a connection of its own as RemoteAdaptation does, meets
                    // the adaptation-submit licence check first.
                    using (var proxy = new FrontendRemoteClientProxy(new InstanceContext(new RemoteRecognizerEvents()), new EndpointAddress(FrontendRemoteClient.FerServerUrl)))
                    {
                        Assert.True(proxy.OpenConnection(false));
                        Assert.Throws<PELVOVANActivationInternalGenericException>(() => proxy.SubmitForAdaptation(new byte[16], 16, Guid.NewGuid(), 0, true));
                    }
                });
                Assert.True(run.Wait(TimeSpan.FromSeconds(90)), "the loopback run ends in time");
            }

            // Behind the check, in process: what the server runs for a session whose logon passed,
            // its recognizer's results going to the client's callback object one after another.
            using (var recognizer = new LocalRecognizer())
            using (var callbacks = new TaskBasedSerializedCallbackEventsProcessor())
            {
                var client = new RemoteRecognizerEvents();
                callbacks.Start(client);
                RecognitionEventArgs recognized = null;
                var arrived = new ManualResetEventSlim();
                client.Recognition += (s, e) => { recognized = e; arrived.Set(); };
                recognizer.Recognition += (s, e) => callbacks.Enqueue(new TaskWithParameter { TaskAction = a => client.RecognizedText((RecognitionEventArgs)a), TaskArgs = e });
                recognizer.Initialize();

                var session = recognizer.SetUpActiveSessionData("ADMINISTRATOR", InputDeviceType.Microphone, "Radiology", ProfileType.FrontendRemoteRecognition);
                Assert.Equal("Radiology topic", session.Topic.Name);
                recognizer.OpenRecognizer(session.EngineAndProfileId, Guid.Empty, true);
                recognizer.Emulate("no change in the findings");

                Assert.True(arrived.Wait(TimeSpan.FromSeconds(20)), "the recognition reaches the client's callback");
                Assert.Equal("no change in the findings", recognized.Result.RecognizedText);
            }
        }

        [Fact]
        public void AProxyWhoseConnectionFailsIsClosed()
        {
            // No server listens on this port.
            using (var proxy = new FrontendRemoteClientProxy(new InstanceContext(new RemoteRecognizerEvents()), new EndpointAddress("net.tcp://localhost:18117/RemoteRecognizer/")))
            {
                Assert.False(proxy.OpenConnection(false));
                Assert.True(proxy.IsFaulted);
                Assert.Equal(CommunicationState.Closed, proxy.State);
            }
        }

        [Fact]
        public void TheThreadBasedProcessorRunsEachQueuedCallbackUntilStopped()
        {
            var processor = new ThreadBasedSerializedCallbackEventsProcessor();
            var ran = new List<string>();
            var threeRan = new CountdownEvent(3);
            Action<EventArgs> hypothesis = a => { lock (ran) ran.Add("hypothesis"); threeRan.Signal(); };
            Action<EventArgs> recognition = a => { lock (ran) ran.Add("recognition"); threeRan.Signal(); };
            processor.Start(new RemoteRecognizerEvents());

            processor.Enqueue(new TaskWithParameter { TaskAction = hypothesis, TaskArgs = EventArgs.Empty });
            processor.Enqueue(new TaskWithParameter { TaskAction = recognition, TaskArgs = EventArgs.Empty });
            processor.Enqueue(new TaskWithParameter { TaskAction = hypothesis, TaskArgs = EventArgs.Empty });
            Assert.True(threeRan.Wait(TimeSpan.FromSeconds(5)), "every callback runs, the last one too");
            Assert.Equal(new[] { "hypothesis", "recognition", "hypothesis" }, ran);

            processor.Stop();
            processor.Enqueue(new TaskWithParameter { TaskAction = recognition, TaskArgs = EventArgs.Empty });
            Thread.Sleep(500);
            Assert.Equal(3, ran.Count);
        }
    }
}
