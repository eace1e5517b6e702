using System;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// An object with an identity key that records when it was installed (stored).
    /// </summary>
    [Serializable]
    public abstract class InstalledObjectWithInt : UniqueObjectWithInt
    {
        private DateTime _installationDate;

        [DbIgnore(DatabaseOperations.Update)]
        [DataMember(Name = "_installationDate")]
        [Column(CanBeNull = false, Name = "installDate")]
        public DateTime InstallationDate
        {
            get { return _installationDate; }
            set { _installationDate = value; }
        }

        internal override void PrepareForInsert()
        {
            base.PrepareForInsert();
            InstallationDate = DateTime.UtcNow;
        }

        internal override void Reset()
        {
            base.Reset();
            InstallationDate = DateTime.MinValue;
        }

        internal override bool CompareByValue(UniqueObject<long> other)
        {
            var installed = other as InstalledObjectWithInt;
            return base.CompareByValue(other) && installed != null && InstallationDate == installed.InstallationDate;
        }
    }
}
