namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    class PELVOVANConstants
    {
        public PELVOVANConstants()
        {
        }
    }
}
