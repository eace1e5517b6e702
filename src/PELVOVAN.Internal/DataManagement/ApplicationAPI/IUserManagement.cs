using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// User logon for the applications (see UserManagement).
    /// </summary>
    internal interface IUserManagement
    {
        User GetUser(long oid);
        User GetUser(string logonName);
        AuthenticationResult AuthenticateUser(string logonName, string password, out User user);
    }
}
