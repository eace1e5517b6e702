/*
 * Wraps an internal reporting group assignment so that equality, ordering and the Id are all read
 * from that internal object. Either constructor leaves a non-null internal instance: the public
 * one creates a fresh one, and the internal one rejects null.
 */
using System;
using PELVOVAN.Internal;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Defines the assignment of a user to a reporting group.
    /// </summary>
    internal sealed class ReportingGroupAssignment : IEquatable<ReportingGroupAssignment>, IComparable<ReportingGroupAssignment>
    {
        private PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroupAssignment m_assignment;

        /// <summary>
        /// Initializes a new instance of the ReportingGroupAssignment class.
        /// </summary>
        public ReportingGroupAssignment()
            : this(new PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroupAssignment())
        {
        }
        /// <summary>
        /// Initializes a new instance of the ReportingGroupAssignment class.
        /// </summary>
        internal ReportingGroupAssignment(PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroupAssignment internalReportingGroupAssignment)
        {
            if (null == internalReportingGroupAssignment)
            {
                throw new ArgumentNullException("internalReportingGroupAssignment", string.Format(Messages.ParameterShouldNotBeNull, "internalReportingGroupAssignment"));
            }
            this.InitializeFromReportingGroupAssignment(internalReportingGroupAssignment);
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroupAssignment InternalAssignment
        {
            get { return this.m_assignment; }
        }

        private void InitializeFromReportingGroupAssignment(PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroupAssignment rga)
        {
            this.m_assignment = rga;
        }

        public bool Equals(ReportingGroupAssignment other)
        {
            return InternalAssignment.Equals(other.InternalAssignment);
        }

        public override int GetHashCode()
        {
            // ToString is not overridden in this sealed class, so this hashes the type name and
            // every instance gets the same code; equal instances therefore always hash alike.
            return this.ToString().GetHashCode();
        }

        public override bool Equals(object other)
        {
            try
            {
                // A cast from another type throws InvalidCastException, and a null argument throws
                // NullReferenceException on InternalAssignment; both are caught and reported as
                // not equal.
                return InternalAssignment.Equals(((ReportingGroupAssignment)other).InternalAssignment);
            }
            catch
            {
                return false;
            }
        }

        public int CompareTo(ReportingGroupAssignment other)
        {
            // Ordering is the internal assignment's own CompareTo, so sorting these follows the
            // internal type's rule.
            return InternalAssignment.CompareTo(other.InternalAssignment);
        }

        internal long GetId()
        {
            return InternalAssignment.Id;
        }
    }
}
