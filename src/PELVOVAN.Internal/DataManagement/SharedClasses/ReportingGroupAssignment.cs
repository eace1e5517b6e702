/*
 * Links one user to one reporting group by their long ids, with a UTC assignment date, as one
 * table row. The two-argument constructor copies both ids and stamps the current time. Equals
 * requires all three values to match, CompareTo orders by user and then group only, and
 * CompareByValue adds the same three checks on top of the base comparison.
 */
using System;
using PELVOVAN.Internal.DataManagement.Core;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    [Table(Name = "PELVOVAN_ReportingGroupAssignment")]
    internal class ReportingGroupAssignment : UniqueObjectWithInt, IEquatable<ReportingGroupAssignment>
    {
        #region Constructor and fields
        /// <summary>
        /// Empty constructor - ready for PropertyGrid. Assignment active (set to false to remove from data base).
        /// </summary>
        public ReportingGroupAssignment()                                   { IsValid = true;}
        /// <summary>
        /// Constructor. Defers user and reporting group DB objects (and assignment date).
        /// </summary>
        public ReportingGroupAssignment (User user, ReportingGroup group) : this() {
            // UTC time of construction, so two assignments built at different moments differ for
            // Equals and CompareByValue.
            AssignmentDate              = DateTime.UtcNow;
            // Only the ids are kept, copied at this moment: an id assigned to the user or group
            // later is not seen here.
            UserId                      = user.Id;
            ReportingGroupId            = group.Id;
        }
        #endregion

        #region Properties
        [Column(Name = "assignmentDate")]
        [Category("ReportingGroupAssignment")]
        public DateTime       AssignmentDate           { get =>_assignmentDate;        set => _assignmentDate        = value;}
        [Column(Name = "reportingGroupId")]
        [Category("ReportingGroupAssignment")]
        public long                 ReportingGroupId         { get =>_reportingGroupId;      set => _reportingGroupId      = value; }
        [Category("ReportingGroupAssignment")]
        [Column(Name="userId")]
        public long                 UserId                   { get =>_userId;                set => _userId                = value;}
        #endregion

        #region Equality and comparison
        /// <summary>
        /// Exact DateTime match: the same user and group assigned at different times are not equal.
        /// </summary>
        public bool Equals(ReportingGroupAssignment other) => UserId.Equals(other.UserId) && ReportingGroupId.Equals(other.ReportingGroupId) && AssignmentDate.Equals(other.AssignmentDate);

        /// <summary>
        /// AssignmentDate is not compared, so two assignments of the same pair return 0 here even
        /// when Equals says they differ.
        /// </summary>
        public int CompareTo(ReportingGroupAssignment other)
        {
            int comp;
            // User 3 sorts before user 5 whatever their groups are.
            comp=UserId.CompareTo(other.UserId);                if (comp!=0) return comp;
            comp=ReportingGroupId.CompareTo(other.ReportingGroupId);    if (comp!=0) return comp;
            return 0;
        }
        #endregion
        
        #region Database property backup
        private DateTime   _assignmentDate;
        private long       _reportingGroupId;
        private long       _userId;
        #endregion
        /// <summary>
        /// The &amp;&amp; short-circuits, so the casts run only after the base check passes.
        /// </summary>
        internal override bool CompareByValue(UniqueObject<long> other) =>
            base.CompareByValue(other)          &&
            AssignmentDate            == ((ReportingGroupAssignment)other).AssignmentDate           &&
            ReportingGroupId          == ((ReportingGroupAssignment)other).ReportingGroupId         &&
            UserId                    == ((ReportingGroupAssignment)other).UserId;
    }
}
