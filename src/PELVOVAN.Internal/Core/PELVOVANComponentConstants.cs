namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Names of the product's components, as messages show them.
    /// </summary>
    internal static class PELVOVANComponentConstants
    {
        internal const string CoreComponentName = "PELVOVAN Core";
    }
}
