namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// A datasite reached through an ODBC driver.
    /// </summary>
    internal sealed class OdbcConnectionInfo : DbConnectionInfo
    {
        /// <param name="connectionString">The ODBC connection string.</param>
        public OdbcConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal override PELVOVANDataSite CreateSite()
        {
            return new PELVOVANDataOdbcSite(this);
        }
    }
}
