/*
 * An abstract UniqueObject that also records a UTC installation timestamp. The timestamp is set
 * whenever an id is generated, cleared to DateTime.MinValue when the id is reset, and included in
 * value comparison.
 */
using System;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
    [Serializable]
    public abstract class InstalledObject : UniqueObject
    {
        private DateTime _installationDate;

        internal InstalledObject()
            : base()
        {
        }

        /// <summary>
        /// Mapped to the non-nullable "installDate" column and carries the same DbIgnore(Update)
        /// marking as Id.
        /// </summary>
        [DbIgnore(DatabaseOperations.Update)]
        [DataMember(Name = "_installationDate")]
        [Column(CanBeNull = false, Name = "installDate")]
        public DateTime InstallationDate
        {
            get { return _installationDate; }
            set { _installationDate = value; }
        }

        internal override void GenerateId()
        {
            base.GenerateId();
            InstallationDate = DateTime.UtcNow;
        }

        internal override void ResetId()
        {
            base.ResetId();
            InstallationDate = DateTime.MinValue;
        }

        /// <summary>
        /// A null obj casts to null, the base check returns false and short-circuits, so other is
        /// never dereferenced; a UniqueObject that is not an InstalledObject makes the cast throw.
        /// </summary>
        internal override bool CompareByValue(UniqueObject obj)
        {
            InstalledObject other = (InstalledObject)obj;
            return base.CompareByValue(obj) && (this.InstallationDate == other.InstallationDate);
        }
    }
}
