/*
 * Gives the data site an ODBC connection built from the connection info, keeps file content in the
 * database, and opens each connection it hands out.
 */
using System;
using System.Data.Odbc;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.DataManagement.Core
{
    internal sealed class PELVOVANDataOdbcSite : PELVOVANDataSite<OdbcConnection>
    {
        private readonly OdbcConnection odbcConnection;

        public PELVOVANDataOdbcSite(OdbcConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
            try
            {
                this.odbcConnection = new OdbcConnection(ConnectionInfo.ConnectionString);
                CustomDataBaseConnection = odbcConnection;
                this.FileManager = new FileManagerForDatabase(this);
            }
            catch (Exception)
            {
                // Releases whatever the base and the partly built site hold before the error goes
                // on to the caller.
                Dispose();
                throw;
            }
        }

        public override IDatabaseConnection CreateConnection(string id, bool? autoOpen)
        {
            DatabaseConnection<PELVOVANDataOdbcSite> conn = new DatabaseConnection<PELVOVANDataOdbcSite>(this, id, autoOpen);
            try
            {
                conn.Open();
                return conn;
            }
            catch (Exception)
            {
                conn.Dispose();
                conn = null;
                throw;
            }
        }

        protected override void GetParameterNames(string name, out string varName, out string pName)
        {
            // ODBC parameters are positional, so the marker is always ?, while the variable name
            // keeps the @ prefix. For example, id gives @id and ?.
            varName = "@" + name;
            pName = "?";
        }
    }
}
