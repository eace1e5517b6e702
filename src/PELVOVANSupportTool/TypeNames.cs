namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Titles of the kinds of collected data.
    /// </summary>
    internal static class TypeNames
    {
        public const string DataPartial = "Database queries";
    }
}
