using System;
using System.IO;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Utils;
using Settings = PELVOVAN.Internal.Common.Configuration.DataManagement;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Which datasites the process uses: the central repository (ServerConnection, from the
    /// RSDKCENTRALDB* settings) and the local cache (ClientConnection, from the RSDKLOCALCACHEDB*
    /// settings), and the backend node this machine is.
    /// </summary>
    internal static class DataManagementConfiguration
    {
        private const string CurrentNodeIdValueName = "CurrentNodeId";

        /// <summary>
        /// The central repository.
        /// </summary>
        public static DbConnectionInfo ServerConnection
        {
            get
            {
                return CreateConnectionInfo(Settings.RSDKCENTRALDBTYPE, Settings.RSDKCENTRALDBMS, Settings.RSDKCENTRALDBNAME,
                    null, Settings.RSDKCENTRALDBLOGONUSER, Settings.RSDKCENTRALDBLOGONPASSWORD);
            }
        }

        /// <summary>
        /// The local data cache.
        /// </summary>
        public static DbConnectionInfo ClientConnection
        {
            get
            {
                return CreateConnectionInfo(Settings.RSDKLOCALCACHEDBTYPE, Settings.RSDKLOCALCACHEDBMS, Settings.RSDKLOCALCACHEDBNAME,
                    Settings.RSDKLOCALCACHEDBPATH, Settings.RSDKLOCALCACHEDBLOGONUSER, Settings.RSDKLOCALCACHEDBLOGONPASSWORD);
            }
        }

        /// <summary>
        /// The id of this machine's row in the node table, 0 while it has none.
        /// </summary>
        public static long CurrentNodeId
        {
            get { return RegistryHelper.GetPelvovanRegistryKeyValue(CurrentNodeIdValueName); }
        }

        public static void SetCurrentNodeId(long nodeId)
        {
            RegistryHelper.SetPelvovanRegistryKeyValue(CurrentNodeIdValueName, (int)nodeId);
        }

        /// <summary>
        /// For an embedded database file, dbms is the folder of the file (or path its full path)
        /// and name the file name.
        /// </summary>
        private static DbConnectionInfo CreateConnectionInfo(DataSiteType type, string dbms, string name, string path, string user, string password)
        {
            switch (type)
            {
                case DataSiteType.SqlCompact:
                    return new SqlCeConnectionInfo(string.IsNullOrEmpty(path) ? Path.Combine(Environment.ExpandEnvironmentVariables(dbms ?? string.Empty), name) : Environment.ExpandEnvironmentVariables(path), Settings.SqlCeLockTimeoutMs);
                case DataSiteType.LocalDb:
                    return new SqlLocalDbConnectionInfo(dbms, name, Environment.ExpandEnvironmentVariables(path ?? string.Empty), Settings.SqlLocalDBConnectionTimeoutSec);
                default:
                    return new SqlServerConnectionInfo(dbms, name, user, password, Settings.SqlServerConnectionTimeoutSec);
            }
        }
    }
}
