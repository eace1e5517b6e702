using System;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// What PELVOVAN exceptions are compared by.
    /// </summary>
    public interface IRSDKExceptionBase
    {
        PELVOVANErrorID ErrorId { get; }

        Guid Guid { get; }

        DateTime CreationTime { get; }
    }
}
