using System;

namespace PELVOVAN.Internal.Activation {
    /// <summary>
    /// Thrown by ActivationInternal1911 for any failed activation check without a more specific reason.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalGenericException : Exception {
        public PELVOVANActivationInternalGenericException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// The database holds no activation yet.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalNotYetActivatedException : Exception {
        public PELVOVANActivationInternalNotYetActivatedException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// The activation has expired.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalExpiredException : Exception {
        public PELVOVANActivationInternalExpiredException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// More authors than the activation allows.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalAuthorCountExceededException : Exception {
        public PELVOVANActivationInternalAuthorCountExceededException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// More nodes than the activation allows.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalNodeCountExceededException : Exception {
        public PELVOVANActivationInternalNodeCountExceededException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// The activation was issued for another product, version or machine.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalMismatchException : Exception {
        public PELVOVANActivationInternalMismatchException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// The activation data cannot be read or its checksum does not match.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalMalformedException : Exception {
        public PELVOVANActivationInternalMalformedException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }

    /// <summary>
    /// The activation belongs to another system than the one it is found on.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationInternalSystemMovedException : Exception {
        public PELVOVANActivationInternalSystemMovedException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
