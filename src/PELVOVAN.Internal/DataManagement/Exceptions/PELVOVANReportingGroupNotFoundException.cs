/*
 * Reports a reporting group that could not be found, identified by a numeric ID, a GUID or a name.
 * Each constructor formats a message from the one identifier it gets and stores only that
 * identifier; the other two keep their field defaults (0, Guid.Empty, null). Some constructors
 * also pass the base a log4net level or a local-cache-outdated flag, with no inner exception.
 * GetObjectData writes all three identifiers and the protected constructor reads them back under
 * the same keys.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANReportingGroupNotFoundException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Set only by the long constructors; it stays 0 when the group was looked up by GUID or by
        /// name.
        /// </summary>
        private long _ReportingGroupID;
        public long ReportingGroupId { get { return _ReportingGroupID; } }
        private void SetReportingGroupID(long reportingGroupID) { _ReportingGroupID = reportingGroupID; }

        private Guid _ReportingGroupGuid;
        public Guid ReportingGroupGuid { get { return _ReportingGroupGuid; } }
        private void SetReportingGroupGuid(Guid reportingGroupGuid) { _ReportingGroupGuid = reportingGroupGuid; }

        private string _name;
        public string Name { get { return _name; } }
        private void SetName(string name) { _name = name; }

        /// <summary>
        /// Example: ID 42 gives the message "Reporting Group with ID '42' does not exist."
        /// </summary>
        public PELVOVANReportingGroupNotFoundException(long reportingGroupID)
            : base(String.Format("Reporting Group with ID '{0}' does not exist.", reportingGroupID))
        {
            SetReportingGroupID(reportingGroupID);
        }

        public PELVOVANReportingGroupNotFoundException(Guid reportingGroupGuid)
            : base(String.Format("Reporting Group with GUID '{0}' does not exist.", reportingGroupGuid))
        {
            SetReportingGroupGuid(reportingGroupGuid);
        }

        public PELVOVANReportingGroupNotFoundException(long reportingGroupID, log4net.Core.Level logging)
            : base(String.Format("Reporting Group with ID '{0}' does not exist.", reportingGroupID), null, logging)
        {
            SetReportingGroupID(reportingGroupID);
        }

        /// <summary>
        /// The bool goes to the base as its local-cache-outdated flag; no other constructor in this
        /// class takes that flag.
        /// </summary>
        public PELVOVANReportingGroupNotFoundException(string name, bool localCacheOutdated)
            : base(String.Format("Reporting Group '{0}' does not exist.", name), null, localCacheOutdated)
        {
            SetName(name);
        }

        public PELVOVANReportingGroupNotFoundException(string name, log4net.Core.Level logging)
            : base(String.Format("Reporting Group '{0}' does not exist.", name), null, logging)
        {
            SetName(name);
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANReportingGroupNotFoundException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            // ID, GUID and name written by GetObjectData are all read back.
            SetReportingGroupID((long)info.GetValue("ReportingGroupId", typeof(long)));
            SetReportingGroupGuid((Guid)info.GetValue("ReportingGroupGuid", typeof(Guid)));
            SetName((string)info.GetValue("Name", typeof(string)));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // All three values are written even when unset, so the deserializing constructor
            // always finds its keys.
            base.GetObjectData(info, context);
            info.AddValue("ReportingGroupId", ReportingGroupId);
            info.AddValue("ReportingGroupGuid", ReportingGroupGuid);
            info.AddValue("Name", Name);
        }
    }
}
