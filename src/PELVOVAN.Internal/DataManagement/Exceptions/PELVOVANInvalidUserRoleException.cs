/*
 * Reports that a user's roles did not match the roles a check expected, and carries the user, the
 * user's roles and the expected roles. The public constructor takes the roles from user.Roles. Its
 * boolean flag goes to the base exception's third argument, which every other constructor here
 * fixes at true. All three values are serialized under their property names.
 */
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANInvalidUserRoleException : PELVOVANExceptionBase
    {
        private UserRoles expectedRoles;

        private UserRoles userRoles;

        private SharedClasses.User user;

        /// <summary>
        /// user.Roles is read in the body, so a null user gets past the base constructor and then
        /// throws NullReferenceException here.
        /// </summary>
        public PELVOVANInvalidUserRoleException(string message, SharedClasses.User user, UserRoles expectedRoles, bool isUserRolesSubsetOfExpectedRoles)
            : base(message, null, isUserRolesSubsetOfExpectedRoles)
        {
            User = user;
            // UserRoles is stored apart from User and serialized under its own key, so it can be
            // read after deserialization without going through User.
            UserRoles = user.Roles;
            ExpectedRoles = expectedRoles;
        }

        internal PELVOVANInvalidUserRoleException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANInvalidUserRoleException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            ExpectedRoles = (UserRoles)info.GetValue("ExpectedRoles", typeof(UserRoles));
            UserRoles = (UserRoles)info.GetValue("UserRoles", typeof(UserRoles));
            User = (SharedClasses.User)info.GetValue("User", typeof(SharedClasses.User));

        }

        public UserRoles ExpectedRoles
        {
            get { return expectedRoles; }
            private set { expectedRoles = value; }

        }

        public UserRoles UserRoles
        {
            get { return userRoles; }
            private set { userRoles = value; }
        }

        public SharedClasses.User User
        {
            get { return user; }
            private set { user = value; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ExpectedRoles", ExpectedRoles);
            info.AddValue("UserRoles", UserRoles);
            info.AddValue("User", User);
        }
    }
}
