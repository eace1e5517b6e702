/*
 * Loads, through one database connection, an integer per table name. Load opens the connection,
 * reads every table name with the Getter.QueryGetTablesSql query, runs the
 * Getter.QueryGetColumnCountSql query once per table with the name both formatted into the text
 * and passed as @TableName, then closes the connection and wraps the results in a DatabaseSummary.
 * The loader owns the connection and disposes it.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

internal sealed class TableRowCountLoader : DataSourceBase
{
    #region -- Private Members --
    private IDbConnection con;
    #endregion

    #region -- Constructor --
    public TableRowCountLoader(IDbConnection dbCon)
    {
        this.con = dbCon;
    }
    #endregion

    #region -- Override Methods --
    public override string GetSourceName()
    {
        // Uses con, so it cannot be called after Dispose has set it to null.
        return Getter.MessageWorkingDir + this.con.Database;
    }
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Parts of CommandText are not coming from user input, no need to worry about it.")]
    public override ObservableSource Load()
    {
        Dictionary<string, int> tableAndColumnCount = new Dictionary<string, int>();
        // Open Connection
        try
        {
            this.con.Open();
        }
        catch (Exception exception)
        {
            // An open failure is logged and yields null instead of a summary; later failures
            // propagate to the caller.
            Program.GetLogger().Error(string.Format(Getter.ErrorCannotOpenConnection, this.con.Database), exception);
            return null;
        }
        // Get All Table Names
        try
        {
            using (IDbCommand sqlCommand_allTables = this.con.CreateCommand())
            {
                sqlCommand_allTables.CommandText = string.Format(Getter.QueryGetTablesSql, this.con.Database);
                sqlCommand_allTables.CommandType = CommandType.Text;
                using (IDataReader sqlReader = sqlCommand_allTables.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        // Add throws on a repeated name, which ends the load with that exception
                        // after the connection closes.
                        tableAndColumnCount.Add(sqlReader.GetString(0), 0);
                    }
                }
            }
            // Iterates a snapshot of the keys, since the loop assigns into the same dictionary.
            foreach (string tablename in tableAndColumnCount.Keys.ToList())
            {
                using (IDbCommand sqlCommand_cols = this.con.CreateCommand())
                {
                    sqlCommand_cols.CommandText = string.Format(Getter.QueryGetColumnCountSql, tablename);
                    sqlCommand_cols.CommandType = CommandType.Text;
                    IDbDataParameter tableNameParameter = sqlCommand_cols.CreateParameter();
                    tableNameParameter.ParameterName = "@TableName";
                    tableNameParameter.Value = tablename;
                    sqlCommand_cols.Parameters.Add(tableNameParameter);
                    // The unboxing cast needs the scalar to be a boxed int; a null, DBNull or
                    // other numeric type throws.
                    tableAndColumnCount[tablename] = (int)sqlCommand_cols.ExecuteScalar();
                }
            }
        }
        finally
        {
            // Close the connection in any case.
            this.con.Close();
        }
        return new DatabaseSummary(this.con, tableAndColumnCount);
    }
    #endregion

    #region -- IDisposable Pattern --
    protected override void Dispose(bool disposing)
    {
        if (this.con != null)
        {
            this.con.Dispose();
            this.con = null;
        }
        base.Dispose(disposing);
    }
    #endregion
}
