using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Class encapsulating object which contain synchronization APIs
    /// </summary>
    static class SyncFactory
    {
        /// <summary>
        /// Method creating "handle" to sync object which represents remoting over different AppDomains or processes.
        /// </summary>
        /// <returns>"handle" or proxy to sync object</returns>
        public static ISyncRemotingScheduler GetRemoteScheduler()
        {
            // This returns a remoting proxy without connecting; a wrong URL or a server that is
            // not running shows up only on the first call through the proxy.
            return (ISyncRemotingScheduler)Activator.GetObject(typeof(ISyncRemotingScheduler), Configuration.DataManagement.DataProvisioningUrl);
        }

        /// <summary>
        /// Method creating object with synchronization APIs
        /// It's ise by Data Provisioning Server
        /// </summary>
        /// <returns>actual object with synchronization API</returns>
        public static ISyncManager CreateSyncImplementation()
        {
            // A new local instance is returned on every call, so callers that need shared state
            // must keep the one they got.
            return new SyncManagerImplementation();
        }
    }
}
