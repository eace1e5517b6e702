using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Core.Exceptions
{
    /// <summary>
    /// Raised when audio is not in a format the product supports (PCM 16 bit mono at a known
    /// sample rate, or Speex at 16000 Hz).
    /// </summary>
    [Serializable]
    internal class PELVOVANAudioFormatException : PELVOVANExceptionBase
    {
        public PELVOVANAudioFormatException(string message) : base(message) { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANAudioFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
