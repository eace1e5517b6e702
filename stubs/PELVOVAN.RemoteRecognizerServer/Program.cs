// Stand-in for the program that ran the frontend-remote recognition server (not in the tree): it hosts
// RemoteRecognizerServer in the SDK's PELVOVANFrontendRemoteServiceHost until Enter is pressed. The
// port is the one of the clients' setting (FerServerUrl), which names this machine's server; the
// machine is added to the system's backend nodes on the first start (the host reads its connection
// count there).
using System;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Reporting.FrontendRemote;

namespace PELVOVAN.RemoteRecognizerServer
{
    internal static class Program
    {
        private static int Main()
        {
            var host = StartHost();
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            RemoteRecognizerServer.Run(() =>
            {
                Console.WriteLine(host.Close(TimeSpan.FromSeconds(5)));
                host.Close();
            });
            return 0;
        }

        /// <summary>
        /// Opens the host on the port of the clients' setting; its data access is on the recognizer thread.
        /// </summary>
        private static PELVOVANFrontendRemoteServiceHost StartHost()
        {
            var clientAddress = new Uri(FrontendRemoteClient.FerServerUrl);
            ThreadPoolTimeoutWorkaround.DoWorkaround();
            return RemoteRecognizerServer.Run(() =>
            {
                ManagementDataAccess.InitializeNode(true, true);
                ManagementDataAccess.Close();

                var host = new PELVOVANFrontendRemoteServiceHost(typeof(RemoteRecognizerServer), clientAddress.Port);
                Console.WriteLine(host.Open(TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.CustomBindingOpenTimeout)));
                return host;
            });
        }
    }
}
