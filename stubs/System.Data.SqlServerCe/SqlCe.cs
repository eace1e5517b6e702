// Stand-in for System.Data.SqlServerCe (SQL Server Compact 4.0, an embedded database engine that is
// not served here): SqlCeConnection, SqlCeCommand, SqlCeTransaction, SqlCeException, SqlCeError,
// SqlCeErrorCollection, SqlCeConnectionStringBuilder, SqlCeEngine and CommitMode, with the members
// the code calls. The database file is an SQLite file, reached through Mono.Data.Sqlite; where the
// SQL CE dialect differs from SQLite's, the SQL CE meaning is carried across (SqlCeDialect).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>When a committed transaction reaches the file.</summary>
    public enum CommitMode
    {
        Deferred = 0,
        Immediate = 1
    }

    /// <summary>Connection string of an SQL CE database: "Data Source=file.sdf; Password=…; …".</summary>
    public sealed class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder()
        {
        }

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string Password
        {
            get { return Get("Password"); }
            set { this["Password"] = value; }
        }

        internal string Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>The SQLite connection string for the same file (SQL CE only options are dropped).</summary>
        internal string ToSqliteConnectionString()
        {
            var lockTimeout = Get("Default Lock Timeout");
            return string.Format(CultureInfo.InvariantCulture, "Data Source={0};Version=3;Default Timeout={1}",
                DataSource, string.IsNullOrEmpty(lockTimeout) ? 30 : Math.Max(1, int.Parse(lockTimeout, CultureInfo.InvariantCulture) / 1000));
        }
    }

    /// <summary>One error reported by the engine.</summary>
    [Serializable]
    public sealed class SqlCeError
    {
        internal SqlCeError(string message, int nativeError)
        {
            Message = message;
            NativeError = nativeError;
        }

        public string Message { get; private set; }

        public int NativeError { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "SqlCeError {0}: {1}", NativeError, Message);
        }
    }

    [Serializable]
    public sealed class SqlCeErrorCollection : IEnumerable
    {
        private readonly List<SqlCeError> errors = new List<SqlCeError>();

        internal SqlCeErrorCollection(SqlCeError error)
        {
            errors.Add(error);
        }

        public int Count
        {
            get { return errors.Count; }
        }

        public SqlCeError this[int index]
        {
            get { return errors[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return errors.GetEnumerator();
        }
    }

    /// <summary>An engine error; NativeError carries SQL CE's number (for example 25016 for a duplicate key).</summary>
    [Serializable]
    public class SqlCeException : DbException
    {
        private readonly SqlCeErrorCollection errors;

        public SqlCeException(string message, int nativeError, Exception innerException = null)
            : base(message, innerException)
        {
            NativeError = nativeError;
            errors = new SqlCeErrorCollection(new SqlCeError(message, nativeError));
            HResult = unchecked((int)0x80004005);
        }

        protected SqlCeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public int NativeError { get; private set; }

        public SqlCeErrorCollection Errors
        {
            get { return errors; }
        }

        // SQL CE native error numbers for the SQLite result codes that have one.
        internal const int KeyDuplicate = 25016;
        internal const int DatabaseCorrupted = 25017;
        internal const int FileNotFound = 25046;
        internal const int FileAlreadyExists = 25114;
        internal const int LockTimeout = 25090;
        internal const int SqlParseError = 25501;

        internal static SqlCeException From(SqliteException e)
        {
            int nativeError;
            switch (e.ErrorCode)
            {
                case SQLiteErrorCode.Constraint:
                    nativeError = KeyDuplicate;
                    break;
                case SQLiteErrorCode.Corrupt:
                case SQLiteErrorCode.NotADatabase:
                    nativeError = DatabaseCorrupted;
                    break;
                case SQLiteErrorCode.CantOpen:
                    nativeError = FileNotFound;
                    break;
                case SQLiteErrorCode.Busy:
                case SQLiteErrorCode.Locked:
                    nativeError = LockTimeout;
                    break;
                default:
                    nativeError = SqlParseError;
                    break;
            }

            return new SqlCeException(e.Message, nativeError, e);
        }
    }

    /// <summary>Creates database files.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        /// <summary>Creates the empty database file; an existing file gives native error 25114.</summary>
        public void CreateDatabase()
        {
            var builder = new SqlCeConnectionStringBuilder(LocalConnectionString);
            if (File.Exists(builder.DataSource))
            {
                throw new SqlCeException("The database file already exists.", SqlCeException.FileAlreadyExists);
            }

            try
            {
                SqliteConnection.CreateFile(builder.DataSource);
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A connection to an SQL CE database file.</summary>
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString = string.Empty;
        private SqliteConnection inner;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner
        {
            get { return inner; }
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (State != ConnectionState.Closed)
                {
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                }

                connectionString = value ?? string.Empty;
            }
        }

        public override int ConnectionTimeout
        {
            get { return 0; }
        }

        public override string Database
        {
            get { return DataSource; }
        }

        public override string DataSource
        {
            get { return string.IsNullOrEmpty(connectionString) ? string.Empty : new SqlCeConnectionStringBuilder(connectionString).DataSource; }
        }

        public override string ServerVersion
        {
            get { return "4.0.8876.1"; }
        }

        public override ConnectionState State
        {
            get { return inner == null ? ConnectionState.Closed : inner.State; }
        }

        public override void Open()
        {
            if (State == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }

            var builder = new SqlCeConnectionStringBuilder(connectionString);
            if (!File.Exists(builder.DataSource))
            {
                // SQL CE does not create a file on open (SqlCeEngine.CreateDatabase does).
                throw new SqlCeException("The database file cannot be found. [ Data Source = " + builder.DataSource + " ]", SqlCeException.FileNotFound);
            }

            inner = new SqliteConnection(builder.ToSqliteConnectionString());
            try
            {
                inner.Open();
            }
            catch (SqliteException e)
            {
                inner.Dispose();
                inner = null;
                throw SqlCeException.From(e);
            }

            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (inner == null)
            {
                return;
            }

            inner.Dispose();
            inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new InvalidOperationException("SQL CE has one database per file.");
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return (SqlCeTransaction)BeginDbTransaction(isolationLevel);
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (inner == null)
            {
                throw new InvalidOperationException("The connection is not open.");
            }

            try
            {
                // SQLite knows deferred (ReadCommitted) and immediate (Serializable) transactions.
                return new SqlCeTransaction(this, inner.BeginTransaction(isolationLevel == IsolationLevel.ReadCommitted || isolationLevel == IsolationLevel.ReadUncommitted ? IsolationLevel.ReadCommitted : IsolationLevel.Serializable), isolationLevel);
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>A transaction on an SQL CE connection.</summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        private readonly IsolationLevel isolationLevel;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            Inner = inner;
            this.isolationLevel = isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel;
        }

        internal SqliteTransaction Inner { get; private set; }

        public override IsolationLevel IsolationLevel
        {
            get { return isolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        public override void Commit()
        {
            Commit(CommitMode.Deferred);
        }

        /// <summary>SQLite writes every commit through to the file, so both modes are immediate.</summary>
        public void Commit(CommitMode mode)
        {
            try
            {
                Inner.Commit();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        public override void Rollback()
        {
            try
            {
                Inner.Rollback();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>An SQL statement on an SQL CE connection; the text is SQL CE's dialect.</summary>
    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;
        private string commandText = string.Empty;

        public SqlCeCommand()
        {
        }

        public SqlCeCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value ?? string.Empty; }
        }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType
        {
            get { return CommandType.Text; }
            set
            {
                if (value != CommandType.Text)
                {
                    throw new ArgumentException("SQL CE runs text commands only.");
                }
            }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return inner.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            return Run(() => inner.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            var kind = SqlCeDialect.ScalarKindOf(commandText);
            var value = Run(() => inner.ExecuteScalar());
            // SQL CE gives COUNT(*) as int and @@IDENTITY as numeric (decimal); SQLite gives both as long.
            if (value is long && kind == SqlCeDialect.ScalarKind.Count)
            {
                return (int)(long)value;
            }

            if (value is long && kind == SqlCeDialect.ScalarKind.Identity)
            {
                return (decimal)(long)value;
            }

            return value;
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(() => inner.ExecuteReader(behavior));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }

            base.Dispose(disposing);
        }

        private T Run<T>(Func<T> call)
        {
            if (connection == null || connection.Inner == null)
            {
                throw new InvalidOperationException("The command needs an open connection.");
            }

            inner.Connection = connection.Inner;
            inner.Transaction = transaction == null ? null : transaction.Inner;
            inner.CommandText = SqlCeDialect.ToSqlite(commandText);
            if (CommandTimeout > 0)
            {
                inner.CommandTimeout = CommandTimeout;
            }

            try
            {
                return call();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }
    }
}
