/*
 * Connects the data site to SQL Server through SqlClient and hands out connections and
 * transactions that are opened as soon as they are created. If opening fails, they are disposed
 * again. After opening, each connection wrapper runs a resource command that sets the isolation
 * level on the site's current transaction. A transaction reuses one already active on the site, or
 * starts a local ReadCommitted transaction when there is no ambient System.Transactions
 * transaction; otherwise the base class handles it. File content goes to the database, or to a
 * file-system location when filesSource is given.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Properties;
using Resources = PELVOVAN.Internal.Properties.Resources;

namespace PELVOVAN.Internal.DataManagement.Core
{
    internal class PELVOVANDataServerSite : PELVOVANDataSite<SqlConnection>
    {
        private readonly SqlConnection sqlConnection;
        /// <summary>
        /// The default of 120 is returned by CommandTimeout. The isolation-level command uses that
        /// property, while CreateCommand takes its timeout from configuration instead.
        /// </summary>
        private int commandTimeout = 120;

        public PELVOVANDataServerSite(SqlServerConnectionInfo connectionInfo, string filesSource)
            : base(connectionInfo)
        {
            this.sqlConnection = new SqlConnection(ConnectionInfo.ConnectionString);
            CustomDataBaseConnection = sqlConnection;

            try
            {
                // Null or empty selects database storage for files. Any other text is passed on as
                // the file-system source.
                if (string.IsNullOrEmpty(filesSource))
                {
                    this.FileManager = new FileManagerForDatabase(this);
                }
                else
                {
                    this.FileManager = new FileManagerForFileSystem(filesSource, this);
                }
            }
            catch
            {
                // The connection is already assigned to the site, so it is released through
                // Dispose before the error is rethrown.
                Dispose();
                throw;
            }
        }

        protected virtual int CommandTimeout
        {
            get
            {
                return commandTimeout;
            }
        }

        public override IDatabaseConnection CreateConnection(string id)
        {
            // autoOpen is passed as false, yet the connection is still opened right below.
            DatabaseConnection<PELVOVANDataServerSite> conn = CreateDatabaseConnection(id, false);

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

        public override IDatabaseConnection CreateConnection(string id, bool? autoOpen)
        {
            DatabaseConnection<PELVOVANDataServerSite> conn = CreateDatabaseConnection(id, autoOpen);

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

        public override IDatabaseTransaction CreateTransaction(string id, bool autoOpen)
        {
            DatabaseTransaction<PELVOVANDataServerSite> conn = new PELVOVANDataServerSite.DatabaseTransaction(this, id, autoOpen);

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

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The SQL string doesn't contain user input.")]
        internal override IDbCommand CreateCommand(string sqlStatement)
        {
            var command = DataBaseConnection.CreateCommand();

            command.CommandText = sqlStatement;
            command.CommandType = CommandType.Text;
            command.Transaction = Transaction;
            // Unlike the isolation-level command, this ignores CommandTimeout and reads the SQL
            // Server timeout from configuration on each call.
            command.CommandTimeout = PELVOVAN.Internal.Common.Configuration.DataManagement.SqlServerCommandTimeoutSec;

            return command;
        }

        protected override void GetParameterNames(string name, out string varName, out string pName)
        {
            varName = "@" + name;
            // SqlClient matches parameters by name, so both names are @ plus the name. For
            // example, id gives @id and @id.
            pName = "@" + name;
        }

        private DatabaseConnection<PELVOVANDataServerSite> CreateDatabaseConnection(string id, bool? autoOpen)
        {
            DatabaseConnection<PELVOVANDataServerSite> conn = null;
            try
            {
                conn = new DatabaseConnection(this, id, autoOpen);
            }
            catch
            {
                if (conn != null)
                {
                    conn.Dispose();
                    conn = null;
                }
                throw;
            }

            return conn;
        }

        private sealed class DatabaseConnection : DatabaseConnection<PELVOVANDataServerSite>
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The RequiredIsolationLevelCommand is a string constant.")]
            public DatabaseConnection(PELVOVANDataServerSite site, string id, bool? autoOpen)
                : base(site, id, autoOpen)
            {
            }

            public override bool Open()
            {
                // The isolation command runs only when the base reports that it opened the
                // connection. A false result is passed straight back.
                if (base.Open())
                {
                    try
                    {
                        using (SqlCommand command = Site.CustomDataBaseConnection.CreateCommand())
                        {
                            command.CommandText = Resources.RequiredIsolationLevelCommand;
                            command.CommandType = CommandType.Text;
                            // Enlists in the site's current transaction, if any, because SqlClient
                            // rejects a command that lacks the connection's pending local
                            // transaction.
                            command.Transaction = Site.Transaction as SqlTransaction;
                            command.CommandTimeout = Site.CommandTimeout;

                            DatabaseHelper.ExecuteNonQuery(command);
                        }
                    }
                    catch (Exception e)
                    {
                        PELVOVANContainer.CurrentLog.Error(Resources.RequiredIsolationLevelFailMessage, e);
                        // A connection without the required isolation level is not handed out:
                        // this wrapper is disposed and the error is rethrown.
                        Dispose();
                        throw;
                    }

                    return true;
                }

                return false;
            }
        }

        private sealed class DatabaseTransaction : DatabaseTransaction<PELVOVANDataServerSite>
        {
            public DatabaseTransaction(PELVOVANDataServerSite site, string id, bool autoOpen)
                : base(site, id, autoOpen, null)
            {
            }

            protected override IDbTransaction BeginTransaction()
            {
                if (Site.Transaction != null)
                {
                    //we already have transaction active => no new transaction is created => dispose must not rollback;
                    return null;
                }

                // Chooses between a local transaction on the site's connection and the base
                // class's handling of an ambient System.Transactions transaction.
                System.Transactions.Transaction currentStm = System.Transactions.Transaction.Current;
                if (currentStm == null)
                {
                    try
                    {
                        return Site.DataBaseConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                    catch (Exception e)
                    {
                        // The message names the site and the ReadCommitted level, and the original
                        // exception is then rethrown unchanged.
                        string message = string.Format(Resources.ConnectionCannotBeginTransaction, Site.SiteName, IsolationLevel.ReadCommitted);
                        PELVOVANContainer.CurrentLog.Error(message, e);
                        throw;
                    }
                }
                else
                {
                    return base.BeginTransaction();
                }
            }
        }
    }
}
