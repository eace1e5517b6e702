using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANAudioSourceException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Tells callers why an audio source operation failed, so they can react without parsing
        /// the message.
        /// </summary>
        public enum AudioSourceExceptionReasons
        {
            /// <summary>
            /// A generic error occured
            /// </summary>
            Error,
            /// <summary>
            /// Method failed, because the audio source is not set (yet)
            /// </summary>
            NotSet,
            /// <summary>
            /// The audio source is adjusted at this moment. Method can not continue.
            /// </summary>
            NotAvailable,
            /// <summary>
            /// The audio source is not suitable. Method can not continue.
            /// </summary>
            NotSuitable,
            /// <summary>
            /// The calibration data is from an incompatible audio source and can not be applied.
            /// </summary>
            CalibrationDataSetOnAnotherMachine,
            /// <summary>
            /// The audio source is muted so audio operations can not succeed
            /// </summary>
            IsMuted
        }

        /// <summary>
        /// Set only through the public constructor; the internal overloads leave it at Error, the
        /// first member.
        /// </summary>
        private AudioSourceExceptionReasons reason;

        public PELVOVANAudioSourceException(string message, AudioSourceExceptionReasons reason)
            : base(message)
        {
            this.SetReason(reason);
        }

        /// <summary>
        /// The parameterless form reports an unsuitable capture device, but its Reason stays Error,
        /// not NotSuitable.
        /// </summary>
        internal PELVOVANAudioSourceException()
            : base("Not suitable capture device.")
        {
        }

        internal PELVOVANAudioSourceException(string message)
            : base(message)
        { }

        /// <summary>
        /// Reason has no setter and is not written in GetObjectData, so it does not survive
        /// serialization.
        /// </summary>
        public AudioSourceExceptionReasons Reason
        {
            get { return this.reason; }
        } private void SetReason(AudioSourceExceptionReasons value) { this.reason = value; }
    }
}
