// Stand-in for the program that ran the data provisioning server (not in the tree): it hosts
// SyncRemotingScheduler with .NET remoting at the address the clients' SyncFactory reaches it by
// (Configuration.DataManagement.DataProvisioningUrl) until Enter is pressed.
using System;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.DataProvisioningServer
{
    internal static class Program
    {
        private static int Main()
        {
            var scheduler = SyncRemotingScheduler.Host();
            Console.WriteLine(DataManagement.DataProvisioningUrl);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            scheduler.Stop();
            return 0;
        }
    }
}
