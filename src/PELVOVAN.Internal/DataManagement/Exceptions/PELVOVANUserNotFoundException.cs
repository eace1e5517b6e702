/*
 * Reports a user that could not be found by logon name, numeric ID or GUID, as a specialization of
 * the general object-not-found exception. Each lookup constructor hands the base the message, the
 * User type, a key property name, the key value, no inner exception, and either a cache flag
 * (default true) or a log4net level. It then records here the identifiers it knows; those it does
 * not set keep their field defaults. GetObjectData writes all three identifiers, so the protected
 * constructor can always read them back.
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
    class PELVOVANUserNotFoundException : PELVOVANObjectNotFoundException
    {
        private string _LogonName;
        public string LogonName { get { return _LogonName; } }
        private void SetLogonName(string LogonName) { _LogonName = LogonName; }

        private long _UserId;
        public long UserId { get { return _UserId; } }
        private void SetUserId(long userId) { _UserId = userId; }

        private Guid _UserGuid;
        public Guid UserGuid { get { return _UserGuid; } }
        private void SetUserGuid(Guid userGuid) { _UserGuid = userGuid; }

        public PELVOVANUserNotFoundException(string logonName, bool localCacheOutdated = true)
            : base(String.Format("User '{0}' does not exist.", logonName), typeof(User), "LogonName", logonName, null, localCacheOutdated)
        {
            SetLogonName(logonName);
            // UniqueObject<long>.NotInitializedId marks that no numeric ID is known for a lookup
            // by logon name.
            SetUserId(UniqueObject<long>.NotInitializedId);
        }

        public PELVOVANUserNotFoundException(string logonName, log4net.Core.Level logging)
            : base(String.Format("User '{0}' does not exist.", logonName), typeof(User), "LogonName", logonName, null, logging)
        {
            SetLogonName(logonName);
            SetUserId(UniqueObject<long>.NotInitializedId);
            SetUserGuid(Guid.Empty);
        }

        /// <summary>
        /// The logon name is set to null explicitly; UserGuid is left at Guid.Empty.
        /// </summary>
        public PELVOVANUserNotFoundException(long userId, bool localCacheOutdated = true)
            : base(string.Format("User with ID '{0}' does not exist.", userId), typeof(User), "UserID", userId, null, localCacheOutdated)
        {
            SetLogonName(null);
            SetUserId(userId);
        }

        public PELVOVANUserNotFoundException(long userId, log4net.Core.Level logging)
            : base(string.Format("User with ID '{0}' does not exist.", userId), typeof(User), "UserID", userId, null, logging)
        {
            SetLogonName(null);
            SetUserId(userId);
        }

        /// <summary>
        /// Both identifiers are stored and named in the message; UserId is not set and keeps the
        /// field default of 0.
        /// </summary>
        public PELVOVANUserNotFoundException(Guid userGuid, string logonName, bool localCacheOutdated = true)
            : base(string.Format("User with GUID '{0}' or logon name '{1} does not exist.'", userGuid, logonName), typeof(User), "UserID", userGuid, null, localCacheOutdated)
        {
            SetLogonName(logonName);
            SetUserGuid(userGuid);
        }

        /// <summary>
        /// Unlike the overload above, it takes no logon name and sets it to null.
        /// </summary>
        public PELVOVANUserNotFoundException(Guid userGuid, log4net.Core.Level logging)
            : base(string.Format("User with GUID '{0}'.", userGuid), typeof(User), "UserID", userGuid, null, logging)
        {
            SetLogonName(null);
            SetUserGuid(userGuid);
        }

        internal PELVOVANUserNotFoundException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANUserNotFoundException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            SetLogonName((string)info.GetValue("LogonName", typeof(string)));
            SetUserId((long)info.GetValue("UserId", typeof(long)));
            SetUserGuid((Guid)info.GetValue("UserGuid", typeof(Guid)));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // All three values are written whichever constructor ran, so unset ones round-trip as
            // their defaults.
            base.GetObjectData(info, context);
            info.AddValue("LogonName", LogonName);
            info.AddValue("UserId", UserId);
            info.AddValue("UserGuid", UserGuid);
        }
    }
}
