using System;
using System.Runtime.Serialization;
using PELVOVAN.CentralRepository;

namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// The user does not have the role the action needs.
    /// </summary>
    [Serializable]
    public class PELVOVANInvalidUserRoleException : PELVOVANException
    {
        public PELVOVANInvalidUserRoleException(string message, User user, UserRoles expectedRoles)
            : base(message)
        {
            User = user;
            ExpectedRoles = expectedRoles;
        }

        protected PELVOVANInvalidUserRoleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public User User { get; private set; }

        public UserRoles ExpectedRoles { get; private set; }
    }
}
