using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The exception that is thrown when fail happen while working with remote sapi virtual memory.
    /// </summary>
    /// 
    [Serializable]
    internal class PELVOVANVirtualChannelException : PELVOVANExceptionBase
    {
        #region Fields

        /// <summary>
        /// The cause of the failure.
        /// </summary>
        /// 
        private Causes _cause;

        /// <summary>
        /// The identifier code for the system error that caused the failure.
        /// </summary>
        /// 
        private int _errorCode;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANVirtualChannelException"/> class.
        /// </summary>
        /// 
        /// <param name="cause">
        /// Represents where failure occurred
        /// </param>
        /// 
        /// <param name="errorCode">
        /// The identifier
        /// </param>
        /// 
        /// <param name="channelName">
        /// The name
        /// </param>
        /// 
        public PELVOVANVirtualChannelException(Causes cause, int errorCode, string channelName = null)
            : base(string.Format(@"Virtual channel {0} failed with {1}. Error #{2}", channelName, cause, errorCode), null, true)
        {
            // The message is built from channelName, so a null name leaves an empty gap in it.
            this.SetCause(cause);
            this.SetErrorCode(errorCode);
        }

        /// <summary>
        /// This constructor leaves Cause at Opening, the first enum value, and ErrorCode at zero.
        /// </summary>
        internal PELVOVANVirtualChannelException(string message)
            : base(message, null, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANVirtualChannelException"/> class.
        /// </summary>
        /// 
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// 
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        /// 
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANVirtualChannelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the keys written by GetObjectData below; both key names must stay in step.
            this.SetCause((Causes)info.GetValue("Cause", typeof(Causes)));
            this.SetErrorCode((int)info.GetValue("ErrorCode", typeof(int)));
        }

        #endregion Construction

        #region Props

        /// <summary>
        /// Gets nature of exception.
        /// </summary>
        /// 
        public Causes Cause
        {
            get
            {
                return this._cause;
            }
        }

        private void SetCause(Causes value)
        {
            this._cause = value;
        }

        /// <summary>
        /// Gets operation error code
        /// </summary>
        /// 
        public int ErrorCode
        {
            get
            {
                return this._errorCode;
            }
        }

        private void SetErrorCode(int value)
        {
            this._errorCode = value;
        }

        #endregion Props

        #region Methods

        /// <summary>
        /// Serializes info
        /// </summary>
        /// 
        /// <param name="info">
        /// Information
        /// </param>
        /// 
        /// <param name="context">
        /// Serialization context
        /// </param>
        /// 
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Serializing
            base.GetObjectData(info, context);
            // Calling the base first keeps the ErrorId, Id and CreationTime keys that the base
            // deserializing constructor requires.
            info.AddValue("Cause", this.Cause);
            info.AddValue("ErrorCode", this.ErrorCode);
        }

        #endregion Methods

        #region Nested type: Causes

        /// <summary>
        /// Discriminator of failure cause.
        /// </summary>
        /// 
        public enum Causes
        {
            /// <summary>
            /// Cause set to opening.
            /// </summary>
            /// 
            Opening,

            /// <summary>
            /// Cause set to sending.
            /// </summary>
            /// 
            Sending,

            /// <summary>
            /// Cause set to receive timeout.
            /// </summary>
            /// 
            ReceiveTimeout,

            /// <summary>
            /// Cause set to not open.
            /// </summary>
            /// 
            NotOpen,

            /// <summary>
            /// Cause set to wrong state.
            /// </summary>
            /// 
            WrongState
        }

        #endregion Nested type: Causes
    }
}
