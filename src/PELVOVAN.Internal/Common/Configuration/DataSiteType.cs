namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// The kind of DBMS behind a data site (RSDKCENTRALDBTYPE, RSDKLOCALCACHEDBTYPE).
    /// </summary>
    internal enum DataSiteType
    {
        SqlServer,
        SqlCompact,
        LocalDb
    }
}
