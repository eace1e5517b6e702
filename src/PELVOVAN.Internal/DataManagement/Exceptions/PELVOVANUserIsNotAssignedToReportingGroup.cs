using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    /// <summary>
    /// Represents an exception that is thrown in the event that a given
    /// user is not assigned to a reporting group.
    /// </summary>
    [Serializable]
    internal class PELVOVANUserIsNotAssignedToReportingGroup : PELVOVANExceptionBase
    {
        #region Fields

        private string _userName;
        private string _reportingGroupName;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PELVOVANUserIsNotAssignedToReportingGroup class with
        /// the specified user name and reporting group name.
        /// </summary>
        /// <param name="userName">The name of the user that is not assigned to the reporting group.</param>
        /// <param name="reportingGroupName">The name of the reporting group that the user is not assigned to.</param>
        public PELVOVANUserIsNotAssignedToReportingGroup(String userName, String reportingGroupName)
            : 
            base(
                String.Format("The user {0} is not assigned to the reporting group {1}.", userName, reportingGroupName), 
                null, 
                true)
        {
            // The fields are set after the base constructor has formatted the message, so the
            // message text never reads these fields.
            this.Initialize__UserName(userName);
            this.Initialize__ReportingGroupName(reportingGroupName);
        }

        /// <summary>
        /// Initializes a new instance of the PELVOVANUserIsNotAssignedToReportingGroup class with
        /// the specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        internal PELVOVANUserIsNotAssignedToReportingGroup(String message)
            : base(message, null, true) 
        { 
        }

        /// <summary>
        /// Initializes a new instance of the PELVOVANUserIsNotAssignedToReportingGroup class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANUserIsNotAssignedToReportingGroup(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These keys must stay identical to the names written in GetObjectData, otherwise
            // deserialization fails with a missing-value error.
            this.Initialize__UserName((String)info.GetValue("_userName", typeof(String)));
            this.Initialize__ReportingGroupName((String)info.GetValue("_reportingGroupName", typeof(String)));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the user that is not assigned to the reporting group.
        /// </summary>
        public String UserName
        {
            get { return _userName; }
        }

        /// <summary>
        /// All assignments go through this helper so that the constructor and the deserialization
        /// path set the field the same way.
        /// </summary>
        private void Initialize__UserName(String val)
        {
            _userName = val;
        }

        /// <summary>
        /// Gets the name of the reporting group that the user is not assigned to.
        /// </summary>
        public String ReportingGroupName
        {
            get { return _reportingGroupName;}
        }

        private void Initialize__ReportingGroupName(String val)
        {
            _reportingGroupName = val;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the SerializationInfo object with information about the object.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // The base data is written first, then the two names are added under the keys the
            // serialization constructor reads back.
            info.AddValue("_userName", UserName);
            info.AddValue("_reportingGroupName", ReportingGroupName);
        }

        #endregion
    }
}
