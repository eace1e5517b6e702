/*
 * Exception for audio compression failures. It can keep the NAudio MmResult taken from a failing
 * MmException. It writes that result under the key "multimediaResult" when serialized and reads it
 * back through the protected constructor, so the result survives a serialization round trip.
 */
using PELVOVAN.Internal.Common.Exceptions;
using NAudio;
using NAudio.Wave;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Core.Exceptions
{

    [Serializable]
    internal class AudioCompressionException : PELVOVANExceptionBase
    {
        private MmResult multimediaResult;
        /// <summary>
        /// Thrown when the encoder initialization fails
        /// </summary>
        public AudioCompressionException(string message, MmException multimediaException) : base(message, multimediaException)
        {
            // The multimedia exception is dereferenced here, so it must not be null.
            this.multimediaResult = multimediaException.Result;
        }

        /// <summary>
        /// This constructor leaves MultimediaResult at the default value of MmResult.
        /// </summary>
        internal AudioCompressionException(string message) : base(message) { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected AudioCompressionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            this.multimediaResult = (MmResult)info.GetValue("multimediaResult", typeof(MmResult));
        }

        public MmResult MultimediaResult
        {
            get { return this.multimediaResult; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stores the result after the base data so that the deserializing constructor can read
            // it back by the same key.
            info.AddValue("multimediaResult", this.multimediaResult);
        }
    }
}
