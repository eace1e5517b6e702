/// <summary>
/// Error texts of the sources.
/// </summary>
internal static class Resources
{
    public static readonly string ResourceGetFailMsg = "The data of a source could not be written.";

    /// <summary>{0} is the database name.</summary>
    public static readonly string DBConnectFail = "Cannot connect to the database {0}.";
}
