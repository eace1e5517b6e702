using System.Collections.Generic;
using System.Data;
using System.Text;

/// <summary>
/// The tables of a database with the column count of each, written as a CSV file.
/// </summary>
internal sealed class DatabaseSummary : ObservableSource
{
    private string database;
    private Dictionary<string, int> tableAndColumnCount;

    public DatabaseSummary(IDbConnection connection, Dictionary<string, int> tableAndColumnCount)
    {
        this.database = connection.Database;
        this.tableAndColumnCount = tableAndColumnCount;
    }

    public override string GetName()
    {
        return Getter.MessageWorkingDir + this.database;
    }

    public override string GetTitle()
    {
        return Getter.MessageWorkingDir + this.database;
    }

    public override string GetPath()
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, int> table in this.tableAndColumnCount)
            sb.AppendFormat("{0}: {1} columns.\r\n", table.Key, table.Value);
        return sb.ToString();
    }

    public override void SetPath(string fileName)
    {
        using (CsvWriter writer = new CsvWriter(fileName))
        {
            writer.WriteStrings(new string[] { "Table", "Columns" });
            int step = 1;
            foreach (KeyValuePair<string, int> table in this.tableAndColumnCount)
            {
                Report(string.Format(LocalizedStrings.LocalizedMessage20(), table.Key), step++, this.tableAndColumnCount.Count);
                writer.WriteObjects(new object[] { table.Key, table.Value });
            }
        }
    }
}
