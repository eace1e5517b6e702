/*
 * Reports that a user already exists and carries that User object. The public constructor names
 * the user by logon name in the message; the internal one takes a ready message and leaves User
 * null. GetObjectData writes the user under "User", and the protected constructor restores it
 * through the private setter.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANUserAlreadyInstalledException : PELVOVANExceptionBase
    {
        private User _User;
        public User User
        {
            get { return _User; }
        }
        private void SetUser(User User) { _User = User; }

        /// <summary>
        /// A null user throws NullReferenceException while the message is formatted.
        /// </summary>
        public PELVOVANUserAlreadyInstalledException(User User)
            : base(String.Format("User '{0}' already exists.", User.LogonName))
        {
            SetUser(User);
        }

        internal PELVOVANUserAlreadyInstalledException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANUserAlreadyInstalledException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            SetUser((User)info.GetValue("User", typeof(User)));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("User", User);
        }
    }
}
