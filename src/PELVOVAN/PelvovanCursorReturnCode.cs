namespace PELVOVAN
{
    /// <summary>
    /// All documented PELVOVAN Cursor return codes.
    /// </summary>
    public enum PelvovanCursorReturnCode
    {
        /// <summary>
        /// Value indicating success.
        /// </summary>
        OK = 0,
        /// <summary>
        /// General PELVOVAN internal Error.
        /// </summary>
        PELVOVANInternalError = 1,
        /// <summary>
        /// A FrontendRemote is not available
        /// </summary>
        FrontendRemoteUnavailable = 2,
        /// <summary>
        /// An remote API is called with the wrong state.
        /// </summary>
        InvalidState = 5,
        /// <summary>
        ///  Wrong usage of PELVOVAN framework
        /// </summary>
        WrongUsage = 7,
        /// <summary>
        /// The specified user name and/or password is wrong.
        /// </summary>
        InvalidCredentials = 10,
        /// <summary>
        /// User reporting group is not assigned
        /// </summary>
        ReportingGroupNotAssigned = 11,
        /// <summary>
        /// User reporting group is not found
        /// </summary>
        ReportingGroupNotFound = 12,
        /// <summary>
        /// The user does not have the required author right.
        /// </summary>
        MissingAuthorRights = 13,
        /// <summary>
        /// No acoustic model assigned to user
        /// </summary>
        AcousticModelNotAssigned = 14,
        /// <summary>
        /// Invalid input device
        /// </summary>
        InvalidInputDevice = 15,
        /// <summary>
        /// Cursor was already running
        /// </summary>
        CursorAlreadyRunning = 16,
        /// <summary>
        /// Invalid command exit code
        /// </summary>
        InvalidCommandExitCode = 17,
        /// <summary>
        /// Text block configuration file was not found.
        /// </summary>
        TextBlockConfigFileNotFound = 21,
        /// <summary>
        /// The file is not well-formed or it violates the XML schema requirements.
        /// </summary>
        TextBlockConfigFileInvalidXml = 22,
        /// <summary>
        ///  A text block is referenced in the configuration file but the according content file is missing. 
        /// </summary>
        TextBlockContentFileMissing = 23,
        /// <summary>
        ///  A text block is referenced in the configuration file but model is already installed. 
        /// </summary>
        TextBlockAlreadyExists = 24,
        ///<summary>
        /// Cursor was not running
        ///</summary>
        CursorNotRunning = 25,
        /// <summary>
        /// Hotkey registration failed
        /// </summary>
        FailedToRegisterHotKey = 26
    }
}
