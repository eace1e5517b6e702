/*
 * Exception for a failed message-sequence check. It carries the MessageCorrelator both in the
 * message and in a read-only property. The correlator is written under the key
 * "sequenceCorrelator" and read back by the protected constructor.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Extensions;
using PELVOVAN.Internal.Core.DataTransferObjects;
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANSequenceValidationException : PELVOVANExceptionBase
    {
        MessageCorrelator sequenceCorrelator;

        /// <summary>
        /// The message becomes "message (correlator text)". The correlator text comes from the
        /// ToStringExtension call on the correlator.
        /// </summary>
        public PELVOVANSequenceValidationException(string message, MessageCorrelator sequenceCorrelator)
            : base(string.Format("{0} ({1})", message, sequenceCorrelator.ToStringExtension()))
        {
            this.SetMessageCorrelator(sequenceCorrelator);
        }
        
        /// <summary>
        /// This constructor leaves MessageCorrelator null.
        /// </summary>
        public PELVOVANSequenceValidationException(string message) : base(message) { }

        protected PELVOVANSequenceValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            this.SetMessageCorrelator(((MessageCorrelator)info.GetValue("sequenceCorrelator", typeof(MessageCorrelator))));
        }
        
        public MessageCorrelator MessageCorrelator
        {
            get { return this.sequenceCorrelator; }
        } private void SetMessageCorrelator(MessageCorrelator value) { sequenceCorrelator = value; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("sequenceCorrelator", this.MessageCorrelator);
        }
    }
}
