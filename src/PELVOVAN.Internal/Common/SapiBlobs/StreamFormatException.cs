/*
 * Exception whose message reports the stream's position when it was created, such as "Data format
 * error at stream position 16".
 */
using System;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    [Serializable]
    public class StreamFormatException : Exception
    {
        public StreamFormatException(System.IO.Stream stream) : base(String.Format("Data format error at stream position {0}", stream.Position)) {}
    }
}
