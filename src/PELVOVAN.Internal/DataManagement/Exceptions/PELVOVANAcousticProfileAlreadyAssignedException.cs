using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    /// <summary>
    /// Raised when an acoustic model of the same language and input device is already assigned to
    /// the user (see PELVOVANAcousticProfileNotAssignedException).
    /// </summary>
    [Serializable]
    internal class PELVOVANAcousticProfileAlreadyAssignedException : PELVOVANExceptionBase
    {
        public PELVOVANAcousticProfileAlreadyAssignedException(string logonName, AcousticProfile assignedProfile)
            : base(String.Format("A {1} acoustic profile for {2} devices is already assigned to log {0}", logonName, assignedProfile.Language, assignedProfile.DeviceType), null, true)
        {
        }

        protected PELVOVANAcousticProfileAlreadyAssignedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
