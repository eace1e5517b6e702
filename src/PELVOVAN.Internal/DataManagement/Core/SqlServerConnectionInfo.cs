using System.Data.SqlClient;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// A datasite in a database of an SQL Server.
    /// </summary>
    internal class SqlServerConnectionInfo : DbConnectionInfo
    {
        /// <param name="server">The server (DBMS) name.</param>
        /// <param name="database">The database name.</param>
        /// <param name="user">The SQL logon; empty uses the Windows identity.</param>
        /// <param name="password">The password of the SQL logon.</param>
        /// <param name="connectTimeoutSec">The connection timeout.</param>
        public SqlServerConnectionInfo(string server, string database, string user, string password, int connectTimeoutSec)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                ConnectTimeout = connectTimeoutSec
            };
            if (string.IsNullOrEmpty(user))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password;
            }

            ConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Used by SqlLocalDbConnectionInfo, which builds its own connection string.
        /// </summary>
        protected SqlServerConnectionInfo()
        {
        }

        internal override PELVOVANDataSite CreateSite()
        {
            return new PELVOVANDataServerSite(this, null);
        }
    }
}
