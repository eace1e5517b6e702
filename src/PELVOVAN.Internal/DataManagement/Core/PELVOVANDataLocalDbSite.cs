/*
 * Prepares a SQL Server LocalDB database before the site uses it, and gives LocalDB commands their
 * own configured timeout. After the SQL Server site constructor runs, SetupLocalDb takes a mutex
 * and opens a separate connection to master. It checks whether the target database exists and runs
 * a resource script statement by statement if the database is missing or an earlier setup left its
 * registry marker. The marker is set to 1 before the script runs and removed after it, so a run
 * that stops part way is treated as a rerun next time.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Properties;
using Resources = PELVOVAN.Internal.Properties.Resources;

namespace PELVOVAN.Internal.DataManagement.Core
{
    internal sealed class PELVOVANDataLocalDbSite : PELVOVANDataServerSite
    {
        /// <summary>
        /// Read once when the type is first used and shared by all instances. CommandTimeout
        /// returns it, so LocalDB commands and the isolation-level command on open both use this
        /// value.
        /// </summary>
        private static int commandTimeout = PELVOVAN.Internal.Common.Configuration.DataManagement.SqlLocalDBCommandTimeoutSec;

        public PELVOVANDataLocalDbSite(SqlLocalDbConnectionInfo connectionInfo, string filesSource = null)
            : base(connectionInfo, filesSource)
        {
            SetupLocalDb(connectionInfo);
        }

        protected override bool UseConnectionTable
        {
            get { return true; }
        }

        protected override int CommandTimeout
        {
            get
            {
                return commandTimeout;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The SQL string doesn't contain user input.")]
        internal override IDbCommand CreateCommand(string sqlStatement)
        {
            var cmd = DataBaseConnection.CreateCommand();

            cmd.CommandText = sqlStatement;
            cmd.CommandType = CommandType.Text;
            cmd.Transaction = Transaction;
            // Uses the overridden CommandTimeout, so unlike the SQL Server site's CreateCommand
            // this takes the LocalDB timeout setting. The command joins the site's current
            // transaction, which may be null.
            cmd.CommandTimeout = CommandTimeout;

            return cmd;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "However the strings which are used in query substitution comes from the config.ini file, they are used also for connection buildup. If they contain SQL snippets the connection cannot open.")]
        private static void SetupLocalDb(SqlLocalDbConnectionInfo connectionInfo)
        {
            //mutex is explicitly disposed
            CustomMutex mutex = null;
            try
            {
                // The mutex is taken before the registry marker is read, so the existence check
                // and the script both run under the same lock.
                mutex = new CustomMutex(Resources.PELVOVAN4Copyright, Resources.MutexGlobalLocalDbSetup, 5000);
                mutex.OpenAndLock();

                // A nonzero value means an earlier setup set the marker to 1 and never reached the
                // line that removes it. Only a value of 0 lets an existing database skip setup.
                int state = RegistryHelper.GetPelvovanRegistryKeyValue(Resources.MutexGlobalLocalDbSetup);

                // this has to goto the master database
                var masterCsb = new SqlConnectionStringBuilder(connectionInfo.ConnectionString);
                // The original catalog and file are kept for the script placeholders, while the
                // connection itself goes to master without attaching a file.
                string database = masterCsb.InitialCatalog;
                masterCsb.InitialCatalog = Resources.DefaultMasterDbName;
                string dbFile = masterCsb.AttachDBFilename;
                masterCsb.AttachDBFilename = string.Empty;

                masterCsb.ApplicationName = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
                masterCsb.ConnectTimeout = 60;

                var connToMaster = new SqlConnection(masterCsb.ConnectionString);
                try
                {
                    connToMaster.Open();

                    using (var cmdCheckDb = connToMaster.CreateCommand())
                    {
                        cmdCheckDb.CommandText = Resources.SelectDbExistenceQuery;
                        cmdCheckDb.Parameters.AddWithValue(PELVOVANDataSite.StringParameterName, database);
                        using (var reader = cmdCheckDb.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // A count of 1 with marker 0 returns here and leaves the database
                                // untouched. A count of 0, or any count with marker 1, falls
                                // through to the script.
                                if ((reader.GetInt32(0) > 0) && (state == 0))
                                {
                                    // db already exists
                                    return;
                                }
                            }
                            else
                            {
                                throw new PELVOVANInternalErrorException(Resources.ErrorNoResultFromDbExistenceQuery);
                            }
                        }
                    }

                    // db doesn't exist
                    PELVOVANContainer.CurrentLog.Info(Resources.InfoSettingUpLocalSqlServerInstanceMessage);

                    // Set before any statement runs, so if the script throws, the marker stays at
                    // 1 and the next setup reruns the script with failures only logged.
                    RegistryHelper.SetPelvovanRegistryKeyValue(Resources.MutexGlobalLocalDbSetup, 1);

                    // Splits at every occurrence of the case-sensitive text GO. For example, "A GO
                    // B" gives "A " and " B", which are trimmed below.
                    var statements = Resources.SqlLocalDbSetupScript.Split(new[] { "GO" }, StringSplitOptions.RemoveEmptyEntries);

                    //Be careful by changing this string. It must contain {DATABASE}, {USERID} and {DBFILENAME} placeholders.
                    foreach (var sql in statements)
                    {
                        var statement = sql.Trim();
                        if (statement.Length == 0)
                        {
                            continue;
                        }

                        //do NOT use string interpolation!
                        statement = statement.Replace(Resources.DatabasePlaceholder, database);
                        statement = statement.Replace(Resources.UseridPlaceholder, masterCsb.UserID);
                        statement = statement.Replace(Resources.DbFilenamePlaceholder, dbFile);

                        using (var cmdCreateDb = connToMaster.CreateCommand())
                        {
                            try
                            {
                                cmdCreateDb.CommandText = statement;
                                cmdCreateDb.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                string message =
                                    string.Format(Resources.FailedtoExecuteLocalDBSetupStatement, cmdCreateDb.CommandText);
                                // With marker 1, a failing statement is logged and the loop moves
                                // on. With marker 0, the first failure stops setup and leaves the
                                // marker at 1.
                                if (state == 1)
                                {
                                    // the second run is allowed to fail
                                    PELVOVANContainer.CurrentLog.Warn(message, e);
                                }
                                else
                                {
                                    throw new PELVOVANInternalErrorException(message, e, true);
                                }
                            }
                        }
                    }

                    // Reached only when every statement ran or was logged as a warning. Removing
                    // the marker lets later runs return early once the database exists.
                    RegistryHelper.RemovePelvovanRegistryKeyValue(Resources.MutexGlobalLocalDbSetup);
                }
                finally
                {
                    connToMaster.Dispose();
                }
            }
            finally
            {
                if (mutex != null)
                {
                    mutex.Dispose();
                    mutex = null;
                }
            }
        }

        private static string AlterConnectionStringUsername(string connStr)
        {
            SqlConnectionStringBuilder sqlConnStrBuilder = new SqlConnectionStringBuilder(connStr);
            sqlConnStrBuilder.Password = "XXXXXXXX";
            return sqlConnStrBuilder.ConnectionString;
        }
    }
}
