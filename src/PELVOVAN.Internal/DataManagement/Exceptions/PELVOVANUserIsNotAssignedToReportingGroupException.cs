/*
 * Reports that a user is not a member of a reporting group, keeping the user name and group name
 * as read-only strings. All three constructors are internal. The two-name constructor formats the
 * message and stores both names; the message-only one leaves both null. GetObjectData writes both
 * names and the deserializing constructor reads them back under the same keys.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANUserIsNotAssignedToReportingGroupException : PELVOVANExceptionBase
    {
        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
        }
        private void SetUserName(string UserName) { _UserName = UserName; }

        private string _ReportingGroupName;
        public string ReportingGroupName
        {
            get { return _ReportingGroupName; }
        }
        private void SetReportingGroupName(string ReportingGroupName) { _ReportingGroupName = ReportingGroupName; }

        /// <summary>
        /// Example: "u1" and "g1" give "User 'u1' is not assigned to reporting group 'g1'."
        /// </summary>
        internal PELVOVANUserIsNotAssignedToReportingGroupException(string userName, string reportingGroupName)
            : base(String.Format("User '{0}' is not assigned to reporting group '{1}'.", userName, reportingGroupName))
        {
            SetUserName(userName);
            SetReportingGroupName(reportingGroupName);
        }

        internal PELVOVANUserIsNotAssignedToReportingGroupException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Reads back the two names written by GetObjectData.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        internal PELVOVANUserIsNotAssignedToReportingGroupException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            SetUserName((string)info.GetValue("UserName", typeof(string)));
            SetReportingGroupName((string)info.GetValue("ReportingGroupName", typeof(string)));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("UserName", UserName);
            info.AddValue("ReportingGroupName", ReportingGroupName);
        }
    }
}
