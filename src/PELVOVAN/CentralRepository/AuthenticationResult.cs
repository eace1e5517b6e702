namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Describes the result of an user authentication during RemoteLogon.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://pelvovan.example/AuthenticationResult", ElementName = "EnvironmentConfig")]
    [System.Serializable()]
    public enum AuthenticationResult
    {
        /// <summary>
        /// The authentication has success and the user is allowed to remote logon.
        /// </summary>
        Authenticated,

        /// <summary>
        /// The authentication had success, but the user is not allowed perform the remote logon.
        /// </summary>
        InsufficientRights,
        
        /// <summary>
        /// The authentication has failed because the user password is wrong.
        /// </summary>
        InvalidPassword,
        
        /// <summary>
        /// The authentication has failed because no matching user account was found. 
        /// </summary>
        UserNotFound,
    }
}
