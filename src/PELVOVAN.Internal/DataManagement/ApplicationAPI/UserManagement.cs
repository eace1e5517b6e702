/*
 * Finds users through the client site's user adapter and checks logon credentials. Both GetUser
 * overloads, one taking a numeric object id and one taking a logon name, throw a not-found
 * exception instead of returning null. AuthenticateUser does its own name lookup and reports
 * failure through its result code rather than by throwing.
 */
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    internal class UserManagement : AppDataProvider, IUserManagement
    {
        public UserManagement(PELVOVANDataSite dataSite) : base(dataSite) { }

        #region get users

        public User GetUser(long oid)
        {
            User user = ClientSite.UserAdapter.GetObject(oid);
            if (user == null)
                throw new PELVOVANUserNotFoundException(oid, true);
            return user;
        }

        public User GetUser(string logonName)
        {
            User user = ClientSite.UserAdapter.GetUser(logonName);
            if (user == null)
                throw new PELVOVANUserNotFoundException(logonName, true);
            return user;
        }

        #endregion get users

        #region authentication

        /// <summary>
        /// user is set only on Success. It is null when the logon name is unknown or when password
        /// verification returns any other result.
        /// </summary>
        public AuthenticationResult AuthenticateUser(string logonName, string password, out User user)
        {
            user = ClientSite.UserAdapter.GetUser(logonName);
            // An unknown logon name returns UserNotFound before any password is checked.
            if (user == null)
                return AuthenticationResult.UserNotFound;
            AuthenticationResult authenticationResult = user.VerifyPassword(password);
            // Any result other than Authenticated clears user, so callers get a user object back
            // only together with Authenticated.
            if (authenticationResult != AuthenticationResult.Authenticated)
                user = null;
            return authenticationResult;
        }

        #endregion authentication
    }
}
