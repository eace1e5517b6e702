namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Fixed names shared by the product's parts.
    /// </summary>
    class PELVOVANConstants
    {
        /// <summary>
        /// The descriptor file at the root of a speech recognition package (as TopicPackage.xml for topic packages).
        /// </summary>
        public const string SRDescriptorFileName = "SRPackage.xml";

        public PELVOVANConstants()
        {
        }
    }
}
