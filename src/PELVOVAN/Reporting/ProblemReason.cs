namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Describes the reasons for the occurrence of problems.
    /// </summary>
    public enum ProblemReason
    {
        /// <summary>
        /// The problem is caused by a lost connection.
        /// </summary>
        ConnectivityLostWithRemoteServer,
        /// <summary>
        /// The problem is caused by an error on the remote server.
        /// </summary>
        ErrorOnRemoteServer,
        /// <summary>
        /// The problem occurred due to an erroneous or unexpected dictation position.
        /// </summary>
        InvalidDictationPosition,
        /// <summary>
        /// The problem is caused by an error in the setup.
        /// </summary>
        Error,
        /// <summary>
        /// The problem is of a warning type
        /// </summary>
        Warning,
        /// <summary>
        /// The recognizer failed while recognizing.
        /// </summary>
        CriticalRecognitionError,
        /// <summary>
        /// The recognizer could not be initialized.
        /// </summary>
        FailureToInitializeRecognizer
    }
}
