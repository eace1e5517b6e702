namespace PELVOVAN.Internal.Core
{
    using PELVOVAN.CentralRepository;
    using PELVOVAN.Internal.DataManagement.ApplicationAPI;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    /// <summary>
    /// The logon of the sessions without a recognizer (digital dictation, correction): against
    /// the local data cache. A recognizer session's logon goes through its recognizer instead.
    /// </summary>
    internal abstract partial class Session
    {
        public AuthenticationResult AuthenticateUser(string logonName, string password, out User user)
        {
            return AppDataAccess.LocalDataCache.AuthenticateUser(logonName, password, out user);
        }
    }
}
