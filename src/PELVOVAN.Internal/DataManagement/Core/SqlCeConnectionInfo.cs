using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// A datasite in an embedded database file (SQL CE, .sdf).
    /// </summary>
    internal sealed class SqlCeConnectionInfo : DbConnectionInfo
    {
        /// <param name="path">Full path of the database file; it is created with the schema when it is missing.</param>
        /// <param name="lockTimeoutMs">How long a statement waits for a lock held by another connection.</param>
        public SqlCeConnectionInfo(string path, int lockTimeoutMs)
        {
            Path = path;
            ConnectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0};Default Lock Timeout={1};Max Database Size=4091", path, lockTimeoutMs);
        }

        public string Path { get; private set; }

        internal override PELVOVANDataSite CreateSite()
        {
            return new PELVOVANDataCeSite(this);
        }
    }
}
