namespace PELVOVAN.Exceptions
{
    public partial class PELVOVANNotAllowedException
    {
        /// <summary>
        /// The public form of the not-allowed exception of the reporting internals; the reason is
        /// matched by name.
        /// </summary>
        internal PELVOVANNotAllowedException(PELVOVAN.ReportingInternal.Exceptions.PELVOVANNotAllowedException internalException)
            : base(internalException.Message, internalException)
        {
            Reason = ToPublic(internalException.Reason);
        }

        internal PELVOVANNotAllowedException(PELVOVAN.ReportingInternal.Exceptions.NotAllowedReasons reason)
            : this(ToPublic(reason))
        {
        }

        private static NotAllowedReasons ToPublic(PELVOVAN.ReportingInternal.Exceptions.NotAllowedReasons reason)
        {
            return (NotAllowedReasons)System.Enum.Parse(typeof(NotAllowedReasons), reason.ToString());
        }
    }
}
