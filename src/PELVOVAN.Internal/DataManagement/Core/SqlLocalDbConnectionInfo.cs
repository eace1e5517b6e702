using System.Data.SqlClient;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// A datasite in a database file attached to an SQL Server LocalDB instance; the database is
    /// created with the schema on first use (see PELVOVANDataLocalDbSite).
    /// </summary>
    internal sealed class SqlLocalDbConnectionInfo : SqlServerConnectionInfo
    {
        /// <param name="instanceName">The LocalDB instance, for example MSSQLLocalDB.</param>
        /// <param name="database">The database name.</param>
        /// <param name="path">Full path of the database file.</param>
        /// <param name="connectTimeoutSec">The connection timeout.</param>
        public SqlLocalDbConnectionInfo(string instanceName, string database, string path, int connectTimeoutSec)
        {
            InstanceName = instanceName;
            Path = path;
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = @"(localdb)\" + instanceName,
                InitialCatalog = database,
                AttachDBFilename = path,
                IntegratedSecurity = true,
                ConnectTimeout = connectTimeoutSec
            };
            ConnectionString = builder.ConnectionString;
        }

        public string InstanceName { get; private set; }

        public string Path { get; private set; }

        internal override PELVOVANDataSite CreateSite()
        {
            return new PELVOVANDataLocalDbSite(this);
        }
    }
}
