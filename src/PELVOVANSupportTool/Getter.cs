/// <summary>
/// The tool's fixed texts: log line formats and the queries of the table loader.
/// </summary>
internal static class Getter
{
    /// <summary>{0} is the database name.</summary>
    public static readonly string ErrorCannotOpenConnection = "Cannot open the connection to the database {0}.";

    /// <summary>{0} is the exception type, {1} its message.</summary>
    public static readonly string MessageException = " ({0}: {1})";

    /// <summary>{0} is the exception type, {1} its message, {2} its stack trace.</summary>
    public static readonly string MessageExceptionWithTrace = " ({0}: {1})\r\n{2}";

    /// <summary>{0} is the time, {1} the message.</summary>
    public static readonly string MessageLogFormat = "{0} {1}";

    /// <summary>{0} is the time, {1} the level, {2} the message.</summary>
    public static readonly string MessagePrintlnFormat = "{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}";

    /// <summary>{0} is the step, {1} the count, {2} the message.</summary>
    public static readonly string MessageProgressFormat = "[{0}/{1}] {2}";

    /// <summary>Followed by the database name.</summary>
    public static readonly string MessageWorkingDir = "Tables: ";

    /// <summary>The user tables of the database (SQL Server Compact).</summary>
    public static readonly string QueryGetTablesSql = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'TABLE'";

    /// <summary>The column count of the table given in the parameter @TableName.</summary>
    public static readonly string QueryGetColumnCountSql = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName";
}
