/*
 * Runs a set of named SQL queries over one connection and saves each result as a CSV file. The
 * constructor splits each "key:query" string into a dictionary entry. Load opens the connection,
 * runs each query in turn while reporting progress, and reads every row into an in-memory
 * DataTable. It returns a DatabaseResult holding those tables, or null if the connection cannot
 * open. DatabaseResult.SetPath later writes one "<key>.csv" per table. Dispose releases the
 * connection only when this instance owns it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

sealed class DatabaseSource : DataSourceBase
{
    /// <summary>
    /// When true, Dispose disposes the connection; when false, the caller keeps ownership of it.
    /// </summary>
    private bool ownConnection;
    private IDbConnection Connection;
    /// <summary>
    /// Maps each query key, which becomes the table name and CSV file name, to its SQL text.
    /// </summary>
    private Dictionary<string, string> Queries;

    public DatabaseSource(IDbConnection connection, bool ownConnection, params string[] queries)
    {
        this.ownConnection = ownConnection;
        this.Connection = connection;
        Queries = new Dictionary<string, string>();

        foreach (var str in queries)
        {
            // Only the first colon splits, so "Users:SELECT 1" gives key "Users" and query "SELECT
            // 1", and a bare query that holds a colon is split at it too.
            int colonPos = str.IndexOf(':');
            string c = null;
            string q = null;
            if (colonPos < 0)
            {
                // The number comes from the entries added so far, so for the queries "A:x" and
                // "y", "y" is keyed "Query2".
                c = "Query" + (Queries.Count + 1);
                q = str;
            }
            else
            {
                c = str.Substring(0, colonPos);
                q = str.Substring(colonPos + 1);
            }
            // A query with no colon gets a numbered key; a repeated key throws, which means
            // keys must be unique across the queries.
            Queries.Add(c, q);
        }
    }

    public override string GetSourceName()
    {
        return "SQL: " + Connection.Database;
    }

    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The SQL strings are in constants. They cannot contain user input.")]
    public override ObservableSource Load()
    {
        List<DataTable> results = new List<DataTable>();

        try
        {
            // If Open throws, the failure is logged and Load returns null instead of a result, so
            // callers must handle null.
            Connection.Open();
        }
        catch (Exception ex)
        {
            Program.GetLogger().Log(string.Format(Resources.DBConnectFail, Connection.Database), ex);
            return null;
        }

        try
        {
            int step = 1;
            foreach (var query in Queries)
            {
                // The step runs from 1 to Queries.Count, giving the progress position of this
                // query.
                ReportProgress(string.Format(LocalizedStrings.LocalizedMessage03(), query.Key), step++, Queries.Count);
                // Any exception from one query is logged and swallowed, so the remaining queries
                // still run and the failed one simply has no table in the result.
                try
                {
                    using (IDbCommand cmd = Connection.CreateCommand())
                    {
                        cmd.CommandText = query.Value;
                        cmd.CommandType = CommandType.Text;

                        using (var dataReader = cmd.ExecuteReader())
                        {
                            // The DataTable constructor reads every row, so the reader is fully
                            // consumed before it is disposed.
                            var result = new DataTable(query.Key, dataReader);
                            results.Add(result);
                        }
                    }
                }
                catch
                {
                    Program.GetLogger().LogFormat("Failed to execute query: {0}", query.Value);
                }
            }
        }
        finally
        {
            // The connection is closed even if a query or a progress handler throws, but it is not
            // disposed here.
            Connection.Close();
        }

        // DatabaseResult reads Connection.Database now, so its name does not depend on the
        // connection surviving a later Dispose.
        return new DatabaseResult(Connection, results);    
    }

    #region IDisposable Members

    protected override void Dispose(bool disposing)
    {
        if (ownConnection && Connection != null)
        {
            // Nulling the field makes a second Dispose skip the already-disposed connection.
            Connection.Dispose();
            Connection = null;
        }

        base.Dispose(disposing);
    }

    #endregion

    private sealed class DatabaseResult : ObservableSource
    {
        private string identifier;
        private List<DataTable> results;

        public DatabaseResult(IDbConnection connection, IEnumerable<DataTable> results)
        {
            this.identifier = "SQL: " + connection.Database;
            this.results = new List<DataTable>(results);
        }

        public override string GetName()
        {
            return identifier;
        }

        public override string GetTitle()
        {
            return PELVOVAN.Internal.Common.TypeNames.DataPartial;
        }

        /// <summary>
        /// Returns a text summary: a count of the tables, then one line per table with its row
        /// count.
        /// </summary>
        public override string GetPath()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("This segment contains {0} queries to be saved in CSV format.", results.Count);
            foreach (var r in results)
            {
                sb.AppendFormat("{0}: {1} items.\r\n", r.GetTableName(), r.Count);
            }
            return sb.ToString();
        }

        public override void SetPath(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            int step = 1;
            foreach (var result in results)
            {
                Report(string.Format(LocalizedStrings.LocalizedMessage20(), result.GetTableName()), step++, results.Count);
                // CsvWriter creates the file before any row is read, so a table with no rows still
                // yields a file, and it is empty.
                using (CsvWriter writer = new CsvWriter(Path.Combine(directory, result.GetTableName() + ".csv")))
                {
                    bool isFirstWrite = true;
                    foreach (DataTable.DataRow row in result)
                    {
                        // The header is taken from the first row's property names only, which
                        // assumes every row of the table has the same columns. WriteRecord starts
                        // each record with a line break, so the header ends up on its own line.
                        if (isFirstWrite)
                        {
                            writer.WriteHeader(row);
                            isFirstWrite = false;
                        }
                        writer.WriteRecord(row);
                    }
                }
            }
        }
    }

    private sealed class DataTable : RecordList<DataTable.DataRow>
    {
        private string rawTableName;

        public DataTable(string key, IDataReader reader)
        {
            SetTableName(key);
            while (reader.Read())
            {
                this.Add(new DataRow(reader));
            }
        }

        public string GetTableName()
        {
            return rawTableName;
        }

        void SetTableName(string tableName)
        {
            rawTableName = tableName;
        }

        internal sealed class DataRow : DynamicRecord
        {
            public DataRow(IDataRecord record)
            {
                // The loop runs once per field of the current reader row.
                var props = new PropertyDescriptor[record.FieldCount];
                for (int i = 0; i < props.Length; i++)
                {
                    string name = record.GetName(i);
                    object value = record.GetValue(i);
                    // Field names become dictionary keys, so a query returning two columns with
                    // the same name makes AddProperty throw, and Load then logs and skips that
                    // query.
                    AddProperty(name, value);
                }
            }
        }
    }
}
