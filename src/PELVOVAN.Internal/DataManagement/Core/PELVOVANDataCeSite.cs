using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Properties;
using Resources = PELVOVAN.Internal.Properties.Resources;
using FileInfo = System.IO.FileInfo;

namespace PELVOVAN.Internal.DataManagement.Core
{
    [CLSCompliant(false)]
    internal sealed class PELVOVANDataCeSite : PELVOVANDataSite<PELVOVANDataCeSite.SqlCeGlobalConnection>
    {
        #region Private fields

        private readonly string _fileDirectory;

        /// <summary>
        /// The connection object to the SdfCe datasite
        /// </summary>
        /// <remarks>Valid only for datasites of 'SqlCe' type</remarks>
        private readonly SqlCeConnectionInfo _sqlCeConnectionInfo;

        private SqlCeGlobalConnection _globalConnection;

        /// <summary>
        /// Set while a corrupt database is being recovered: a corruption failure inside the
        /// recovery (its Init opens connections again) is rethrown instead of recovered again.
        /// </summary>
        private bool _recoveringFromCorruption;

        #endregion Private fields

        #region Public Constructors

        /// <summary>
        /// Used internally to create an <code>PELVOVANDataSite</code> object of type CE on the given URI
        /// </summary>
        /// <param name="connectionInfo"></param>
        public PELVOVANDataCeSite(SqlCeConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
            // On any failure the site is disposed before the exception is rethrown. This releases
            // the shared SqlCe connection, so a half-built site never holds the file open.
            try
            {
                _sqlCeConnectionInfo = connectionInfo;
                string dir = Path.GetDirectoryName(_sqlCeConnectionInfo.Path);
                if (dir != null)
                {
                    // If the database path has no directory part, the files directory stays null
                    // and FileManager is created with null.
                    _fileDirectory = Path.Combine(dir, Resources.PelvovanDatasiteFilesDirectoryName);
                }

                FileManager = new FileManagerForFileSystem(_fileDirectory, this);

                // Every site in the process shares one SqlCe connection. A site pointing at a
                // different connection string than the one already in use is therefore refused.
                if (DataBaseConnection != null && !string.IsNullOrEmpty(DataBaseConnection.ConnectionString) &&
                    !DataBaseConnection.ConnectionString.Equals(_sqlCeConnectionInfo.ConnectionString))
                {
                    throw new InvalidOperationException(Resources.DifferentDataSourcesNotAllowed);
                }

                _globalConnection = new SqlCeGlobalConnection(this, _sqlCeConnectionInfo);
                CustomDataBaseConnection = _globalConnection;
                // Init may create and seed the database file, or clean stale connection rows when
                // the file already exists.
                CustomDataBaseConnection.Init();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        #endregion

        #region Public Properties

        public SqlCeGlobalConnection SqlCeConnection => _globalConnection;

        #endregion

        #region Overriden Properties

        internal override bool SqlKeywordOutputCanBeUsed => false;

        /// <summary>
        /// A boolean value indicating if the <code>PELVOVANDataSite</code> uses the
        /// <code>PELVOVAN_CONNECTIONS</code> table to keep track of 
        /// information related to opening and closing database connections
        /// </summary>
        protected override bool UseConnectionTable => true;

        #endregion

        #region Overriden Methods

        /// <summary>
        ///     Creates an <c>IDbCommand</c> object that when executed will insert
        ///     the specified table parameters by creating an SQL INSERT SQL statement that
        ///     also returns the <c>ROWGUIDCOL</c> of the inserted table row
        /// </summary>
        /// <param name="table">
        ///     The name of the table to insert to
        /// </param>
        /// <param name="parameters">
        ///     The set of parameters specifying the table fields to be inserted
        /// </param>
        /// <param name="returnRowguid">
        ///     A boolean value specifying if the ROWGUIDCOL of the inserted
        ///     table row should be returned
        /// </param>
        public override IDbCommand CreateInsertCommand(string table, CommandParameter[] parameters, bool returnRowguid)
        {
            // SqlCe uses the same output clause in both positions.
            return CreateInsertCommandPrivate(table, parameters, returnRowguid,
                Resources.OutputInserted, Resources.OutputInserted);
        }

        #endregion

        #region Public Methods

        public override IDatabaseTransaction CreateTransaction(string name, bool forWrite)
        {
            // False forces a new transaction rather than joining one that is already open.
            return CreateTransaction(name, forWrite, new Nullable<bool>(false));
        }

        public override IDatabaseConnection CreateConnection(string name)
        {
            // False forces a fresh connection rather than reusing an open transaction.
            return CreateConnection(name, new Nullable<bool>(false));
        }

        public override IDatabaseConnection CreateConnection(string name, Nullable<bool> useTransactionIfAvailable)
        {
            DatabaseConnection conn = CreateDatabaseConnection(name, useTransactionIfAvailable);
            try
            {
                conn.Open();
                return conn;
            }
            catch (SqlCeException oException)
            {
                // NOTE: useful list of NativeError codes http://msdn.microsoft.com/en-us/library/ee382776
                PELVOVANContainer.CurrentLog.Error(
                    string.Format(Resources.ConnectionToSqlServerCeDatabaseFailedWithNativeError,
                        oException.NativeError), oException);
                // Native error 25155 is a corrupt file header. The global connection is rebuilt
                // and the call is repeated once through recursion.
                if (oException.NativeError == 25155 && !_recoveringFromCorruption)
                {
                    // The site is disposed before it is rebuilt, so the shared connection is
                    // already closed when recovery begins; any other error leaves the site as it is.
                    Dispose();

                    // "Corrupt header", the db file headers is likely to be corrupted since last close did not release
                    // resources, that is possible after a power loss or a connection closed without being closed properly
                    PELVOVANContainer.CurrentLog.Info(Resources.HandlingDbFileCorruption);

                    // Getting rid of old objects as seems to be unhealthy to attempt connecting with them
                    try
                    {
                        _recoveringFromCorruption = true;
                        conn.Dispose();
                        conn = null;
                        _globalConnection = new SqlCeGlobalConnection(this, _sqlCeConnectionInfo);
                        CustomDataBaseConnection = _globalConnection;
                        CustomDataBaseConnection.Init();
                        // If this retry hits 25155 again, that nested call rethrows it.
                        return CreateConnection(name, useTransactionIfAvailable);
                    }
                    catch (Exception oException2)
                    {
                        try
                        {
                            PELVOVANContainer.CurrentLog.Error(
                                Resources.ErrorRestoringConnectionToCorruptedSqlServerCeDatabase, oException2);
                        }
                        finally
                        {
                            if (conn != null)
                            {
                                conn.Dispose();
                                conn = null;
                            }
                        }

                        // The failure from the recovery attempt is what propagates, not the
                        // original 25155 error.
                        throw;
                    }
                    finally
                    {
                        _recoveringFromCorruption = false;
                    }
                }

                throw;
            }
            catch (Exception oException)
            {
                try
                {
                    PELVOVANContainer.CurrentLog.Error(Resources.ErrorCreatingConnection, oException);
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Dispose();
                        conn = null;
                    }
                }

                // The connection was never handed out, so it is disposed here before rethrowing.
                throw;
            }
        }


        ///<summary>
        /// Disposes the PELVOVANDataSite
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_globalConnection != null)
                {
                    _globalConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error(Resources.ErrorWhileReleasingTheSqlCeManager, e);
                // The exception is rethrown after logging, but the finally block still runs the
                // base disposal.
                throw;
            }
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Creates a database transaction with the given name and the access
        /// mode specified
        /// </summary>
        /// <param name="name">
        /// The name of the database transaction
        /// </param>
        /// <param name="forWrite">
        /// A boolean specifying if this transaction is used for writing
        /// access of data to the database
        /// </param>
        /// <param name="useTransactionIfAvailable">
        /// Specifies whether to connect within an existing transaction. A false value forces using a new transaction.
        /// A null value keeps backward-compatible behavior and should only be used carefully, usually satisfying
        /// the forWrite condition will force using a new transaction to keep consistency under PELVOVANDataSite* Lock* methods calls
        /// Note: passing true does not guarantee that a transaction will be used since the "new" caller may still get a transaction
        /// </param>
        /// <remarks>Compare useTransactionConnectionIfAvailable here against in <code>CreateConnection</code></remarks>
        public IDatabaseTransaction CreateTransaction(string name, bool forWrite,
            Nullable<bool> useTransactionIfAvailable)
        {
            // Opening the transaction is inside the retried call, so a corruption failure while
            // opening rebuilds the connection and creates a new transaction.
            return DoConnected(() =>
            {
                IDatabaseTransaction transaction = CreateDatabaseTransaction(name, forWrite,
                    useTransactionIfAvailable);
                transaction.Open();
                return transaction;
            });
        }

        /// <summary>
        /// Creates an <code>IDbCommand</code> object with the given command text for this particular
        /// type of database
        /// </summary>
        /// <param name="strCommand">
        /// The command text of the <code>IDbCommand</code> object
        /// </param>
        /// <param name="parameters">
        /// The list of command parameters for this command object
        /// </param>
        /// <param name="outputColumns">
        /// List of database server supported output column expressions
        /// </param>
        /// <param name="fromTables">
        /// List of database server supported "from" table specifiers
        /// </param>
        /// <param name="maxRows">
        /// Ignored; no row limit is applied
        /// </param>
        public override IDbCommand CreateSelectCommand(string strCommand, string[] outputColumns,
            CommandParameter[] parameters, string[] fromTables, int maxRows)
        {
            // maxRows is replaced with -1, so callers can never limit the number of rows returned.
            return base.CreateSelectCommand(strCommand, outputColumns, parameters, fromTables, -1);
        }

        public DatasiteHeader GetHeader()
        {
            return DoConnected(GetHeaderInheretedCall);
        }

        /// <summary>
        ///  Gets the File Info list in the __RSDKDS_FILES_LIST__ table
        /// </summary>
        /// <returns></returns>
        public List<FileMetaInfo> GetFileMetaInfo()
        {
            return DoConnected(GetFileMetaInfoInheretedCall);
        }

        /// <summary>
        /// Gets the File Info list in the __RSDKDS_FILES_LIST__ table.
        /// </summary>
        /// <returns>A list of fileinfoData objects that are in the datasite.</returns>
        public List<FileInfoData> GetFileInfoData()
        {
            return DoConnected(GetFileInfoDataInheretedCall);
        }

        /// <summary>
        /// out and ref parameters cannot be captured by a lambda. Locals carry the values into
        /// DoConnected and back out, and this pattern repeats in the wrappers below.
        /// </summary>
        public new bool GetFileInfo(string fileName, out FileMetaInfo fileInfo, out FileInfoBase fileSpecificInfo)
        {
            string localFileName = fileName;
            FileMetaInfo localFileInfo = null;
            FileInfoBase localFileSpecificInfo = null;

            bool result = DoConnected(() => base.GetFileInfo(localFileName, out localFileInfo, out localFileSpecificInfo));

            fileInfo = localFileInfo;
            fileSpecificInfo = localFileSpecificInfo;
            return result;
        }

        /// <summary>
        /// Returns if the given file is on the set
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool FileExists(string fileName)
        {
            return DoConnected(() => FileExistsInheretedCall(fileName));
        }

        /// <summary>
        /// Returns the content of the given file stored in the datasite
        /// </summary>
        /// <param name="fileName"></param>
        public byte[] PullFile(string fileName)
        {
            return DoConnected(() => PullFileInheretedCall(fileName));
        }

        /// <summary>
        /// Pulls a file from the datasite and writes it to the calling machine
        /// </summary>
        /// <param name="remoteFileName"></param>
        /// <param name="localFileName"></param>
        public PullFileResult PullFile(string remoteFileName, string localFileName, FileInfoBase fileInfo = null)
        {
            string localRemoteFileName = remoteFileName;
            string localLocalFileName = localFileName;
            FileInfoBase localFileInfo = fileInfo;

            PullFileResult result = DoConnected(() => base.PullFile(localRemoteFileName, localLocalFileName, localFileInfo));
            // Any result other than Success becomes an exception. A normal return therefore always
            // carries Success.
            if (result != PullFileResult.Success)
            {
                throw new PELVOVANInternalErrorException(string.Format(Resources.CouldNotTransferBinaryFile, localLocalFileName));
            }
            return result;
        }

        /// <summary>
        /// Removes the given collection of files from the datasite
        /// </summary>        
        public void RemoveFileCollection(List<string> fileCollection)
        {
            DoConnected<object>(() =>
            {
                RemoveFileCollectionInheretedCall(fileCollection);
                return null;
            });
        }

        /// <summary>
        /// Copies the given file set within the datasite
        /// </summary>
        /// <param name="filesToBeRemoved"></param>
        public void CopyFileSet(FileSet filesToBeRemoved)
        {
            DoConnected<object>(() =>
            {
                CopyFileSetInheretedCall(filesToBeRemoved);
                return null;
            });
        }

        /// <summary>
        /// Synchronizes the file set stored in the locationURI folder with 
        /// the file set stored in the datasite located at sourceURI.  
        /// The final result is that the locationURI has a copy of all the
        /// files in the remote datasite and that no other file is present
        /// in the locationURI
        /// </summary>
        /// <param name="remoteDS">
        /// The remote datasite to be synchronized
        /// </param>
        /// <param name="fileSet">
        /// The set of files that should be synchronized
        /// </param>
        public void SynchronizeFileSet(ref FileSet fileSet, IRSDKDataSite remoteDS)
        {
            // The base call starts from the caller's set. The caller's reference is replaced with
            // the result afterwards.
            FileSet resultSet = fileSet;
            DoConnected<object>(() =>
            {
                base.SynchronizeFileSet(ref resultSet, remoteDS);
                return null;
            });
            fileSet = resultSet;
        }

        /// <summary>
        /// Pulls a FileSet to the calling client
        /// </summary>
        /// <param name="fileSet"></param>
        /// <param name="incrementalTransfer"></param>
        /// <param name="skipRemovedFiles"></param>
        /// <param name="tmpDstDir"></param>
        public PullFileResult PullFileSet(ref FileSet fileSet, bool incrementalTransfer, bool skipRemovedFiles,
            string tmpDstDir = "")
        {
            PullFileResult result;
            // The result set starts as the caller's set, which is replaced with what the base call
            // produces.
            FileSet resultSet = fileSet;
            result = DoConnected(() => base.PullFileSet(ref resultSet, incrementalTransfer, skipRemovedFiles, tmpDstDir));
            fileSet = resultSet;
            return result;
        }

        /// <summary>
        /// Pushes a FileSet to the datasite
        /// </summary>
        /// <param name="fileSet"></param>
        /// <param name="deleteRedundantFile"></param>
        public void PushFileSet(ref FileSet fileSet, bool deleteRedundantFile = true)
        {
            bool localdeleteRedundantFile = deleteRedundantFile;
            FileSet resultSet = fileSet;
            DoConnected<object>(() =>
            {
                base.PushFileSet(ref resultSet, localdeleteRedundantFile);
                return null;
            });
            fileSet = resultSet;
        }

        /// <summary>
        /// Renames a file from the datasite.
        /// </summary>
        /// <param name="oldFileName"></param>
        /// <param name="newFileName"></param>
        public bool RenameFile(string oldFileName, string newFileName)
        {
            string localoldFileName = oldFileName;
            string localnewFileName = newFileName;
            return DoConnected(() => base.RenameFile(localoldFileName, localnewFileName));
        }

        /// <summary>
        /// Cleans up the files of the datasite
        /// </summary>
        public bool CleanupFiles()
        {
            bool result = false;
            DoConnected<object>(() =>
            {
                result = base.CleanupFiles();
                return null;
            });
            return result;
        }

        /// <summary>
        /// Removes information from the Pelvovan_Connections table when it relates
        /// to a process that is no longer running
        /// </summary>
        public void HandleOutdatedConnectionTableEntries()
        {
            DoConnected<object>(() =>
            {
                base.HandleOutdatedConnectionTableEntries();
                return null;
            });
        }

        /// <summary>
        /// Acquired a new owning connection over the datasite, this is useful for testing
        /// situations where multipled owning connections are needed
        /// </summary>
        /// <returns></returns>
        public OpenConnectionInfo AcquireConnection(string identifier, bool persistConnection)
        {
            string localIdentifier = identifier;
            bool localPersistConnection = persistConnection;
            return DoConnected(() => base.AcquireConnection(localIdentifier, localPersistConnection));
        }

        /// <summary>
        /// Disposes of an owning connection, do not mix this call with the regular use of this
        /// datasite (it is used via AcquireConnection)
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool DisposeConnection(OpenConnectionInfo conn, string identifier)
        {
            return DoConnected(() => DisposeConnectionInheretedCall(conn, identifier));
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// SqlCe and server names are the same here. Both are the tag followed by the given name.
        /// </summary>
        protected override void GetParameterNames(string name, out string sqlCeName, out string sqlServerName)
        {
            sqlCeName = Resources.SqlCeParameterNameTag + name;
            sqlServerName = Resources.SqlCeParameterNameTag + name;
        }

        DatabaseConnection CreateDatabaseConnection(string name, Nullable<bool> useTransactionIfAvailable)
        {
            DatabaseConnection oRetVal = null;
            try
            {
                oRetVal = new DatabaseConnection(this, name, useTransactionIfAvailable);
            }
            catch
            {
                // The constructor either returns an instance or throws, so oRetVal is still null
                // here.
                if (oRetVal != null)
                {
                    oRetVal.Dispose();
                    oRetVal = null;
                }

                throw;
            }

            return oRetVal;
        }

        DatabaseTransaction CreateDatabaseTransaction(string name, bool forWrite,
            Nullable<bool> useTransactionIfAvailable)
        {
            DatabaseTransaction oRetVal = null;
            try
            {
                oRetVal = new DatabaseTransaction(this, name, forWrite, useTransactionIfAvailable);
            }
            catch
            {
                if (oRetVal != null)
                {
                    oRetVal.Dispose();
                    oRetVal = null;
                }

                throw;
            }

            return oRetVal;
        }

        SqlCeGlobalConnection CreateGlobalConnection(SqlCeConnectionInfo sqlCeConnectionInfo)
        {
            SqlCeGlobalConnection oRetVal = null;
            try
            {
                oRetVal = new SqlCeGlobalConnection(this, sqlCeConnectionInfo);
            }
            catch
            {
                if (oRetVal != null)
                {
                    oRetVal.Dispose();
                    oRetVal = null;
                }

                throw;
            }

            return oRetVal;
        }

        /// <summary>
        /// Runs the call and retries it at most once. A retry happens only when the failure is
        /// recognised as SqlCe corruption: native error 25155, or known corruption text in the
        /// message, found either on a bare SqlCeException or on one wrapped inside a
        /// PELVOVANInternalErrorException. Before the retry the shared connection is torn down and
        /// rebuilt. Any other exception is rethrown on the first attempt without retrying.
        /// </summary>
        private T DoConnected<T>(Func<T> callAction)
        {
            // Two attempts in total. If both fail with corruption, the loop runs out and the
            // internal error below is thrown.
            for (int oAttempts = 0; oAttempts < 2; oAttempts++)
            {
                try
                {
                    return callAction();
                }
                catch (Exception oException)
                {
                    // This exception is understood as a indication of a possible serious failure in the SqlCe connection,
                    // the end result is the SqlCe connection object must be recreated from scratch,
                    // after that the call is attempted again
                    SqlCeException sqlCeException = null;
                    if (oException is SqlCeException)
                    {
                        sqlCeException = (SqlCeException)oException;
                    }

                    if (oException is PELVOVANInternalErrorException && oException.InnerException is SqlCeException)
                    {
                        sqlCeException = (SqlCeException)oException.InnerException;
                    }

                    // The message checks cover corruption reports that arrive without native error
                    // 25155. The exception is inspected through both ToString and Message, because
                    // the text may appear in either one.
                    bool hasSqlCeCorruptionInfoInMessage = sqlCeException != null && (sqlCeException.NativeError == 25155 ||
                                                                                      sqlCeException.ToString()
                                                                                          .Contains(Resources
                                                                                              .SqlCeHasCorruptedBytesInHeader) ||
                                                                                      sqlCeException.Message.Contains(Resources.Ssce_E_Corrupted));
                    if (hasSqlCeCorruptionInfoInMessage && !_recoveringFromCorruption)
                    {
                        PELVOVANContainer.CurrentLog.Warn(Resources.DbConnectionFailedDisposingAllResourcesMarkedWithSqlCe,
                            oException);

                        // lock on the connection stack so concurrent callers do not clear it at the same time
                        ConcurrentStack<IDatabaseConnection> lockObject = ConnectionStack;
                        // ConnectionStack is a ConcurrentStack, so Clear would be thread-safe on
                        // its own. The lock is there so that other code locking the same stack
                        // sees the clear as one step.
                        lock (lockObject)
                        {
                            // Every tracked connection refers to the connection being discarded,
                            // so none of them may survive the rebuild.
                            ConnectionStack.Clear();
                        }

                        // Dispose comes before the null assignment so that the old SqlCe handle is
                        // closed before a new global connection opens the same file.
                        CustomDataBaseConnection.Dispose();
                        CustomDataBaseConnection = null;

                        // setting CustomDataBaseConnection to null forces it to be re-created and all open connection
                        // to SqlCe to be dropped
                        if (DataBaseConnection != null && !string.IsNullOrEmpty(DataBaseConnection.ConnectionString) &&
                            !DataBaseConnection.ConnectionString.Equals(_sqlCeConnectionInfo.ConnectionString))
                        {
                            throw new InvalidOperationException(Resources
                                .ExecutionContextMustHaveTheSameConnectionStringsForThePelvovanAndJtaServices);
                        }

                        // Init runs again, so a database whose creation was interrupted is deleted
                        // and created afresh before the retry.
                        _recoveringFromCorruption = true;
                        try
                        {
                            CustomDataBaseConnection = CreateGlobalConnection(_sqlCeConnectionInfo);
                            CustomDataBaseConnection.Init();
                        }
                        finally
                        {
                            _recoveringFromCorruption = false;
                        }

                        // Doing it again after re-creating the connection 
                        continue;
                    }

                    throw;
                }
            }

            // not supposed to happen, all flows end with normal return statement or exception throwing
            throw new PELVOVANInternalErrorException(string.Format(Resources
                .UnexpectedPelvovanWithCallAttempsCountcodeLogicError, 2));
        }

        private DatasiteHeader GetHeaderInheretedCall()
        {
            return base.GetHeader();
        }

        private List<FileMetaInfo> GetFileMetaInfoInheretedCall()
        {
            return base.GetFileMetaInfo();
        }

        private List<FileInfoData> GetFileInfoDataInheretedCall()
        {
            return base.GetFileInfoData();
        }

        private bool FileExistsInheretedCall(string fileName)
        {
            return base.FileExists(fileName);
        }

        private byte[] PullFileInheretedCall(string fileName)
        {
            return base.PullFile(fileName);
        }

        private void CopyFileSetInheretedCall(FileSet filesToBeRemoved)
        {
            base.CopyFileSet(filesToBeRemoved);
        }

        private void RemoveFileCollectionInheretedCall(List<string> fileCollection)
        {
            base.RemoveFileCollection(fileCollection);
        }

        private bool DisposeConnectionInheretedCall(OpenConnectionInfo conn, string identifier)
        {
            return base.DisposeConnection(conn, identifier);
        }

        #endregion

        #region Nested type: DatabaseConnection

        /// <summary>
        /// Local database connection object of the enclosing datasite
        /// </summary>
        private sealed class DatabaseConnection : DatabaseConnection<PELVOVANDataCeSite>
        {
            public DatabaseConnection(PELVOVANDataCeSite parent, string name, Nullable<bool> useTransactionIfAvailable)
                : base(parent, name, useTransactionIfAvailable)
            {
            }
        }

        private sealed class DatabaseTransaction : DatabaseTransaction<PELVOVANDataCeSite>
        {
            public DatabaseTransaction(PELVOVANDataCeSite site, string name, bool forWrite,
                Nullable<bool> useTransactionIfAvailable)
                : base(site, name, forWrite, useTransactionIfAvailable)
            {
            }

            protected override IDbTransaction BeginTransaction()
            {
                // A transaction with no parent connection starts directly on the site's shared
                // connection.
                if (ParentConnection == null)
                {
                    return Site.DataBaseConnection.BeginTransaction();
                }
                return base.BeginTransaction();
            }

            protected override void CommitTransaction()
            {
                SqlCeTransaction sqlCeTransaction = DbTransaction as SqlCeTransaction;
                if (sqlCeTransaction != null)
                {
                    // Immediate commit mode flushes the change to the file when Commit returns,
                    // instead of leaving it to SqlCe's deferred flush.
                    sqlCeTransaction.Commit(CommitMode.Immediate);
                    return;
                }

                base.CommitTransaction();
            }
        }

        #endregion

        #region Private types: SqlCeGlobalConnection

        /// <summary>
        /// Responsible for holding the CE database connection
        /// </summary>
        internal class SqlCeGlobalConnection : IDbConnection, IDisposable
        {
            #region Static fields

            /// <summary>
            /// The SqlCeConnection is static, so all SqlCeGlobalConnection instances in the process
            /// share it. Every access goes through toLock. Closing it through one instance closes
            /// it for all of them.
            /// </summary>
            static readonly object toLock = new object();
            static SqlCeConnection _sqlCeConnection = new SqlCeConnection();

            #endregion

            #region Private fields

            private readonly SqlCeConnectionInfo _sqlConnectionInfo;

            private readonly PELVOVANDataCeSite _parent;

            /// <summary>
            /// This flag tracks the real open state of the shared connection. TryToOpenConnection
            /// and the StateChange handler update it. While it is true, changes to the connection
            /// string are ignored.
            /// </summary>
            private bool _isConnectionOpen = false;

            #endregion

            #region Constructors

            public SqlCeGlobalConnection(PELVOVANDataSite parent, SqlCeConnectionInfo sqlCeConnectionInfo)
            {
                if (parent == null)
                {
                    throw new ArgumentNullException(Resources.ParameterParent, Resources.ValueCannotBeNull);
                }

                if (!(parent is PELVOVANDataCeSite))
                {
                    throw new ArgumentNullException(Resources.ParameterParent, Resources.DatabaseConnectionOnlyAllowedFromPELVOVANDataCeSite);
                }

                if (sqlCeConnectionInfo == null)
                {
                    throw new ArgumentNullException(Resources.ParameterSqlCeConnectionInfo,
                        Resources.ValueCannotBeNull);
                }

                try
                {
                    SqlCeConnectionStringBuilder builder =
                        new SqlCeConnectionStringBuilder(sqlCeConnectionInfo.ConnectionString);
                    // The constructor never returns null, so only the parse exceptions caught
                    // below can actually reject the string.
                    if (builder == null)
                    {
                        string er = string.Format(Resources.ObjectCreationFailedWithoutException,
                            typeof(SqlCeConnectionStringBuilder).FullName, sqlCeConnectionInfo.ConnectionString);
                        PELVOVANContainer.CurrentLog.Error(er);
                        throw new ArgumentException(er, Resources.ParameterSqlCeConnectionInfo);
                    }
                }
                catch (KeyNotFoundException knfe)
                {
                    throw new ArgumentException(Resources.InvalidConnectionStringInSqlCeConnectionInfo + knfe.Message,
                        Resources.ParameterSqlCeConnectionInfo);
                }
                catch (FormatException fe)
                {
                    throw new ArgumentException(
                        Resources.InvalidConnectionStringInSqlCeConnectionInfo + fe.Message);
                }

                // the connection object is shared by all instances, so it is guarded by a static lock object
                lock (toLock)
                {
                    _parent = parent as PELVOVANDataCeSite;
                    _sqlConnectionInfo = sqlCeConnectionInfo;

                    // Only the first instance sets the connection string. Later instances keep
                    // whatever string the shared connection already has, even if their own info
                    // differs.
                    if (!_isConnectionOpen && string.IsNullOrEmpty(_sqlCeConnection.ConnectionString))
                    {
                        _sqlCeConnection.ConnectionString = _sqlConnectionInfo.ConnectionString;
                    }

                    // Each instance adds its own handler to the shared connection. Dispose removes
                    // it, so every constructed instance must be disposed or its handler keeps
                    // firing.
                    _sqlCeConnection.StateChange += TheSqlCeConnection_StateChange;
                }
            }

            #endregion

            #region Public Properties

            public string ConnectionString
            {
                get
                {
                    lock (toLock)
                    {
                        return _sqlCeConnection.ConnectionString;
                    }
                }

                set
                {
                    SqlCeConnectionStringBuilder builder;
                    try
                    {
                        // This validates the current ConnectionString, not the incoming value, so
                        // a malformed value is not rejected at this point.
                        builder = new SqlCeConnectionStringBuilder(ConnectionString);
                        if (builder == null)
                        {
                            string er = string.Format(Resources.ObjectCreationFailedWithoutException,
                                typeof(SqlCeConnectionStringBuilder).FullName, ConnectionString);
                            PELVOVANContainer.CurrentLog.Error(er);
                            throw new ArgumentException(er, Resources.ParameterSqlCeConnectionInfo);
                        }
                    }
                    catch (KeyNotFoundException knfe)
                    {
                        throw new ArgumentException(Resources.InvalidConnectionStringInSqlCeConnectionInfo + knfe.Message, Resources.ParameterSqlCeConnectionInfo);
                    }
                    catch (FormatException fe)
                    {
                        throw new ArgumentException(Resources.InvalidConnectionStringInSqlCeConnectionInfo + fe.Message);
                    }

                    lock (toLock)
                    {
                        // Assigning a connection string to an open SqlCeConnection is not allowed,
                        // so the new value is silently dropped while the connection is open.
                        if (!_isConnectionOpen)
                        {
                            _sqlCeConnection.ConnectionString = value;
                        }
                    }
                }
            }

            public int ConnectionTimeout
            {
                get
                {
                    lock (toLock)
                    {
                        return _sqlCeConnection.ConnectionTimeout;
                    }
                }
            }

            public string Database
            {
                get
                {
                    lock (toLock)
                    {
                        return _sqlCeConnection.Database;
                    }
                }
            }

            /// <summary>
            /// This always reports Open after trying to open the connection. A failed open is only
            /// logged, so callers cannot detect it through this property.
            /// </summary>
            public ConnectionState State
            {
                get
                {
                    // sanity check
                    lock (toLock)
                    {
                        TryToOpenConnection();
                        return ConnectionState.Open;
                    }
                }
            }

            public SqlCeConnection RealConnection => _sqlCeConnection;

            #endregion

            #region Public Methods

            /// <summary>
            /// Startup runs under a cross-process mutex with a 5000 ms timeout, so only one process
            /// at a time creates or checks the database file. A registry value records whether
            /// creation is under way.
            /// </summary>
            public void Init()
            {
                lock (toLock)
                {
                    CustomMutex newOwnMutex = null;
                    try
                    {
                        newOwnMutex = new CustomMutex(Resources.PelvovanConnectionMutexName,
                            Resources.PelvovanConnectionMutexNameDescription, 5000);

                        newOwnMutex.OpenAndLock();

                        int isNewDb = RegistryHelper.GetPelvovanRegistryKeyValue(
                            Resources.PelvovanRegistryKeyForSqlCeNewDbInCreation);

                        // A value of 1 means an earlier run crashed or failed partway through
                        // creation. The incomplete file is deleted so that the creation below
                        // starts from nothing.
                        if (isNewDb == 1)
                        {
                            // This means that the DB was still in creation when the PELVOVANDataSite code was previously executed
                            // so we need to delete the previous half-ready db file and restart its creation
                            if (File.Exists(_sqlConnectionInfo.Path))
                            {
                                FileInfo theFile = new FileInfo(_sqlConnectionInfo.Path);
                                theFile.Delete();
                            }

                            isNewDb = 0;
                        }

                        // A missing file counts as a new database only when no creation is
                        // flagged. After the reset above, this covers both the first run and the
                        // recovery case.
                        if (isNewDb == 0 && !File.Exists(_sqlConnectionInfo.Path))
                        {
                            PELVOVANContainer.CurrentLog.Info(Resources.CeConnectionInitCreatingANewDb);

                            // The flag is set before CreateNewDb and cleared only after it
                            // succeeds. A crash anywhere in between leaves 1, which triggers
                            // cleanup on the next Init.
                            RegistryHelper.SetPelvovanRegistryKeyValue(
                                Resources.PelvovanRegistryKeyForSqlCeNewDbInCreation, 1);
                            try
                            {
                                CreateNewDb();
                                RegistryHelper.RemovePelvovanRegistryKeyValue(
                                    Resources.PelvovanRegistryKeyForSqlCeNewDbInCreation);
                            }
                            catch (Exception e)
                            {
                                PELVOVANContainer.CurrentLog.Error(string.Format(
                                    Resources.CeConnectionInitFailedToCreateDbForPath,
                                    _sqlConnectionInfo.Path), e);
                                // A partially created file is removed here. The registry value
                                // stays at 1, so the next Init starts creation again.
                                if (File.Exists(_sqlConnectionInfo.Path))
                                {
                                    // Something failed here, it is best not to leave the file there
                                    File.Delete(_sqlConnectionInfo.Path);
                                }

                                // The registry value is kept so that next time around CreateNewDb will be attempted again
                                throw;
                            }

                            // The mutex is released as soon as creation has finished. The
                            // connection is then opened outside the cross-process critical
                            // section, but still under toLock.
                            newOwnMutex.Dispose();
                            newOwnMutex = null;
                        }
                        else
                        {
                            // An existing database needs no exclusive creation step, so the mutex
                            // is released before the connection table is touched.
                            newOwnMutex.Dispose();
                            newOwnMutex = null;

                            // The DB may have been overwritten with a back-up while a datasite was open,
                            // so outdated connection entries are cleaned up here
                            try
                            {
                                // This clears connection-table rows left by processes that are no
                                // longer running. It matters because the file may have been
                                // replaced while those rows referred to it.
                                _parent.HandleOutdatedConnectionTableEntries();
                                _isConnectionOpen = true;
                            }
                            catch (SqlCeException sqlexc)
                            {
                                // a new db is being deployed
                                string strDetailedError = string.Format(Resources.ConveyorOverwritesDbWithoutStoppingIt, sqlexc.ErrorCode);
                                PELVOVANContainer.CurrentLog.Warn(strDetailedError, sqlexc);

                                // we back off a bit waiting for db to be overwritten
                                System.Threading.Thread.Sleep(1500);

                                // and now we try again
                                _parent.HandleOutdatedConnectionTableEntries();
                            }
                        }

                        // This runs on every path. For a newly created database it usually has no
                        // effect, because CreateNewDb already opened the connection.
                        TryToOpenConnection();
                    }
                    finally
                    {
                        if (newOwnMutex != null)
                        {
                            newOwnMutex.Dispose();
                            newOwnMutex = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Disposing closes the shared static connection, which affects every instance and site
            /// that uses it. It also clears the parent's CustomDataBaseConnection, so the parent
            /// must recreate it before further use.
            /// </summary>
            public void Dispose()
            {
                lock (toLock)
                {
                    if (_sqlCeConnection == null)
                    {
                        _isConnectionOpen = false;
                        return;
                    }

                    _sqlCeConnection.Close();
                    _sqlCeConnection.StateChange -= TheSqlCeConnection_StateChange;
                    _isConnectionOpen = false;

                    // clean up of parent is needed since a DB disk file cannot be deleted while we hold
                    // an open connection to it
                    _parent.CustomDataBaseConnection.Close();
                    _parent.CustomDataBaseConnection = null;
                }
            }

            public IDbTransaction BeginTransaction()
            {
                lock (toLock)
                {
                    return _sqlCeConnection.BeginTransaction();
                }
            }

            public IDbTransaction BeginTransaction(IsolationLevel il)
            {
                lock (toLock)
                {
                    return _sqlCeConnection.BeginTransaction(il);
                }
            }

            /// <summary>
            /// Closing is deliberately a no-op. The real connection is closed only by Dispose,
            /// because other users share it.
            /// </summary>
            public void Close()
            {
                // The shared connection is kept open over the lifetime of the datasite, so closing is a no-op
            }

            public void ChangeDatabase(string databaseName)
            {
                throw new InvalidOperationException(Resources.ChangeDatabaseNotThinkableWithSqlCeConnection);
            }

            public IDbCommand CreateCommand()
            {
                lock (toLock)
                {
                    return _sqlCeConnection.CreateCommand();
                }
            }

            /// <summary>
            /// Opening is a no-op as well. The real connection is opened lazily by
            /// TryToOpenConnection under toLock.
            /// </summary>
            public void Open()
            {
                // This is a no-op since Open / Close operations are unreliable in SQl CE driver...
            }

            #endregion
                        
            #region Private methods

            /// <summary>
            /// Callers must already hold toLock. Init and State do, and CreateNewDb is reached only
            /// from Init.
            /// </summary>
            void TryToOpenConnection()
            {
                if (!_isConnectionOpen)
                {
                    // Always OK to open; it wont close the previously open connection
                    try
                    {
                        _sqlCeConnection.Open();
                        _isConnectionOpen = true;
                    }
                    catch (InvalidOperationException)
                    {
                        _isConnectionOpen = true;
                    }
                    catch (SqlCeException se)
                    {
                        // A SqlCe failure is logged with every SqlCeError and then swallowed. The
                        // connection stays closed, and the next attempt happens on the next call.
                        _isConnectionOpen = false;
                        PELVOVANContainer.CurrentLog.Error(Resources.ConnectionFailedSqlCeConnectionTryToOpenConnection, se);
                        foreach (SqlCeError sqlCeError in se.Errors)
                        {
                            PELVOVANContainer.CurrentLog.Error(sqlCeError.ToString());
                        }
                    }
                }
            }

            private void TheSqlCeConnection_StateChange(object sender, StateChangeEventArgs e)
            {
                // Bookkeeping of "real" open / close
                lock (toLock)
                {
                    // Open and Closed are mirrored into the flag. Other states, such as
                    // Connecting, leave it unchanged.
                    if (e.CurrentState == ConnectionState.Open)
                    {
                        _isConnectionOpen = true;
                    }

                    if (e.CurrentState == ConnectionState.Closed)
                    {
                        _isConnectionOpen = false;
                    }
                }
            }

            private void CreateNewDb()
            {
                // Here the database engine is used while a connection to the same file is in use
                // elsewhere. A differing DataBaseConnection string is therefore rejected before
                // the engine touches the file.
                if (_parent.DataBaseConnection != null && !string.IsNullOrEmpty(_parent.DataBaseConnection.ConnectionString) &&
                    !_parent.DataBaseConnection.ConnectionString.Equals(_sqlConnectionInfo.ConnectionString))
                {
                    throw new InvalidOperationException(Resources.CertainDbEnginesDontLikeBeingAccessedInQuickSuccession);
                }

                SqlCeEngine engine = new SqlCeEngine(_sqlConnectionInfo.ConnectionString);
                try
                {
                    PELVOVANContainer.CurrentLog.Info(Resources.NoPelvovanConnectionFoundCreatingANewDatabase);

                    try
                    {
                        engine.CreateDatabase();
                    }
                    catch (SqlCeException sce)
                    {
                        SqlCeErrorCode error = (SqlCeErrorCode)sce.NativeError;
                        switch (error)
                        {
                            // If the file already exists, for example because an external
                            // deployment step created it, the method waits 3000 ms and returns
                            // without running the setup script. The code assumes that step also
                            // populated the schema.
                            case SqlCeErrorCode.SSCE_M_FILEALREADYEXISTS:
                                // It is okay that the deployment script has created the physical SqlCe DB already
                                // maybe the script failed after the creation point, so lets continue
                                System.Threading.Thread.Sleep(3000); // it is a kind of race condition from the moment file is created till the moment it gets deployed
                                return;
                            default:
                                {
                                    PELVOVANContainer.CurrentLog.Error(
                                        string.Format(Resources.ErrorOccurredWhenCreatingADatabaseWithErrorCode,
                                            error), sce);

                                    // File delete is handled in Init()
                                    throw;
                                }
                        }
                    }
                }
                finally
                {
                    // The engine is disposed whether or not creation succeeded. When creation
                    // fails, Init deletes the file.
                    engine.Dispose();
                }

                TryToOpenConnection();

                // The whole setup script runs in one transaction. If any statement throws, Succeed
                // is never reached and the using block disposes the transaction without marking it
                // successful.
                using (IDatabaseTransaction newTransaction = _parent.CreateTransaction(Resources.CeDsInit, false, null))
                {
                    // The script is split on its separator. Pieces that are empty or contain only
                    // whitespace are skipped, while other pieces are executed untrimmed.
                    string[] sqls = Resources.SqlCeSetupScript.Split(
                        new[] { Resources.InitialSetupScriptSeparator },
                        StringSplitOptions.RemoveEmptyEntries);

                    foreach (string sql in sqls)
                    {
                        string currentCommand = sql.Trim();
                        if (currentCommand.Length == 0)
                        {
                            continue;
                        }

                        // The untrimmed text is passed on. The trimmed copy is used only to detect
                        // blank pieces.
                        using (IDbCommand cmd = _parent.CreateCommand(sql))
                        {
                            DatabaseHelper.ExecuteNonQuery(cmd);
                        }
                    }

                    // This is reached only after every statement ran without error.
                    newTransaction.Succeed();
                }

                PELVOVANContainer.CurrentLog.Info(Resources.FinishBootstrappingANewCeDatabase);
            }
            #endregion
        }

        #endregion
    }
}
