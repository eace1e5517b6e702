using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Speech engine failure that carries the COM error code alongside the message.
    /// </summary>
    [Serializable]
    class SAPIException : PELVOVANExceptionBase
    {
	    private int m_ComErrorCode;

        public SAPIException(string message) : base(message, null, true) { }

        public SAPIException(string message, Exception ex) : base(message, ex, true) { }

        /// <summary>
        /// Required for serialization
        /// </summary>
        /// <param name="info">The serialization information</param>
        /// <param name="context">The serialization context</param>
        protected SAPIException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData, or deserialization throws.
            this.ComErrorCode = (int)info.GetValue("m_ComErrorCode", typeof(int));
        }

        /// <summary>
        /// Sets SerializationInfo with information about the exception. 
        /// </summary>
        /// <param name="info">The serialization information</param>
        /// <param name="context">The serialization context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first so the message and inner exception survive a round trip.
            base.GetObjectData(info, context);
            info.AddValue("m_ComErrorCode", this.ComErrorCode);
        }

        /// <summary>
        /// Gets the com error code.
        /// </summary>
        /// <value>The com error code.</value>
        public int ComErrorCode
        {
	        // Zero unless set; neither constructor that takes a message assigns it.
	        get
	        {
		        return m_ComErrorCode;
	        }
	        set
	        {
		        m_ComErrorCode = value;
	        }
        }
    }
}
