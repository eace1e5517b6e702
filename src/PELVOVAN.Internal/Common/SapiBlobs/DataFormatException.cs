/*
 * Exception for an invalid unsigned value; for example, 7 gives "Invalid value [7]."
 */
using System;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    [Serializable]
    public class DataFormatException : Exception
    {
        public DataFormatException(uint i) : base(string.Format("Invalid value [{0}].", i)) { }
    }
}
