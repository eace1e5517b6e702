using PELVOVAN.Exceptions;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// The base of the administration objects CentralRepositoryFactory hands out: it holds the
    /// user who opened the data session and checks the user's role before an operation.
    /// </summary>
    internal abstract class AdministrationInternal
    {
        protected AdministrationInternal(User user)
        {
            this.User = user;
        }

        /// <summary>
        /// The user logged on to the central repository.
        /// </summary>
        protected User User { get; private set; }

        /// <summary>
        /// Throws <see cref="PELVOVANInvalidUserRoleException"/> unless the logged-on user is a
        /// system administrator.
        /// </summary>
        protected void SystemAdministratorSecurityCheck(string operation)
        {
            if (this.User == null || !this.User.IsSystemAdministrator)
            {
                throw new PELVOVANInvalidUserRoleException(
                    string.Format("{0} needs a system administrator.", operation), this.User, UserRoles.SystemAdministrator);
            }
        }

        /// <summary>
        /// Throws <see cref="PELVOVANInvalidUserRoleException"/> unless the logged-on user is a
        /// system administrator or a reporting group administrator.
        /// </summary>
        protected void SystemAdministratorReportingGroupAdministratorSecurityCheck(string operation)
        {
            if (this.User == null || (!this.User.IsSystemAdministrator && !this.User.IsReportingGroupAdministrator))
            {
                throw new PELVOVANInvalidUserRoleException(
                    string.Format("{0} needs a system administrator or a reporting group administrator.", operation), this.User, UserRoles.SystemAdministrator | UserRoles.ReportingGroupAdministrator);
            }
        }
    }
}
