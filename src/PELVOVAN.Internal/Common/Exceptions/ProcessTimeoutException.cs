using System;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a monitored process did not finish in time.
    /// </summary>
    /// 
    [Serializable]
    internal class ProcessTimeoutException : TimeoutException
    {
        #region Fields

        /// <summary>
        /// The identifier number of the monitored process.
        /// </summary>
        /// 
        private readonly int _processId;

        /// <summary>
        /// These fields are set only by the full constructor; the message-only constructor leaves
        /// them at 0, false and null.
        /// </summary>
        private readonly bool _tryToTerminateUponTimeout;
        private readonly int _waitForFinishTimeout;

        /// <summary>
        /// Meaningful only when termination was attempted; otherwise false does not mean
        /// termination failed.
        /// </summary>
        private readonly bool _terminateProcessSuccessfully;
        private readonly string _terminateProcessOperationStatusInfo;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessTimeoutException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="processId">
        /// The identifier number of the monitored process.
        /// </param>
        /// 
        /// <param name="waitForFinishTimeout">
        /// The timeout, in milliseconds.
        /// </param>
        /// 
        /// <param name="tryToTerminateUponTimeout">
        /// Attempt to terminate process when exception thrown.
        /// </param>
        /// 
        /// <param name="terminateProcessSuccessfully">
        /// <see langword="true" /> when terminating process successfully.
        /// </param>
        /// 
        /// <param name="terminateProcessOperationStatusInfo">
        /// The detailed message that describes the result of terminating process operation.
        /// </param>
        /// 
        public ProcessTimeoutException(
            string message,
            int processId,
            int waitForFinishTimeout,
            bool tryToTerminateUponTimeout,
            bool terminateProcessSuccessfully,
            string terminateProcessOperationStatusInfo)
            : base(message)
        {
            // The values are only recorded; this exception neither terminates nor waits on the
            // process itself.
            _processId = processId;
            _waitForFinishTimeout = waitForFinishTimeout;
            _tryToTerminateUponTimeout = tryToTerminateUponTimeout;
            _terminateProcessSuccessfully = terminateProcessSuccessfully;
            _terminateProcessOperationStatusInfo = terminateProcessOperationStatusInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessTimeoutException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        public ProcessTimeoutException(string message)
            : base(message)
        {
        }

        #endregion Constructors

        #region Public Props

        /// <summary>
        /// The identifier number of the monitored process.
        /// </summary>
        /// 
        public int ProcessId
        {
            get
            {
                return this._processId;
            }
        }

        /// <summary>
        /// <see langword="true" /> will attempt to terminate process when exception thrown.
        /// </summary>
        /// 
        public bool TryToTerminateUponTimeout
        {
            get
            {
                return this._tryToTerminateUponTimeout;
            }
        }

        /// <summary>
        /// Indicates the timeout, in milliseconds.
        /// </summary>
        /// 
        public int WaitForFinishTimeout
        {
            get
            {
                return this._waitForFinishTimeout;
            }
        }

        /// <summary>
        /// The detailed message that describes the result of terminating process operation.
        /// </summary>
        /// 
        public string TerminateProcessOperationStatusInfo
        {
            get
            {
                return this._terminateProcessOperationStatusInfo;
            }
        }

        /// <summary>
        /// <see langword="true" /> when terminating process successfully.
        /// </summary>
        /// 
        public bool TerminateProcessSuccessfully
        {
            get
            {
                return this._terminateProcessSuccessfully;
            }
        }

        #endregion Public Props
    }
}
