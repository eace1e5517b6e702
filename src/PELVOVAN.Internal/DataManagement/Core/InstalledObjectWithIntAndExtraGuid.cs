using System;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// An installed object that also carries a Guid, which stays the same across datasites
    /// (the identity key does not).
    /// </summary>
    [Serializable]
    public abstract class InstalledObjectWithIntAndExtraGuid : InstalledObjectWithInt
    {
        /// <summary>
        /// The Guid of an object that has none yet.
        /// </summary>
        public static readonly Guid NotInitializedGuidValue = Guid.Empty;

        private Guid _guid = NotInitializedGuidValue;

        [DbIgnore(DatabaseOperations.Update)]
        [DataMember(Name = "_guid")]
        [Column(CanBeNull = false, Name = "guid")]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        internal override void PrepareForInsert()
        {
            base.PrepareForInsert();
            if (Guid == NotInitializedGuidValue)
            {
                Guid = Guid.NewGuid();
            }
        }

        internal override bool CompareByValue(UniqueObject<long> other)
        {
            var withGuid = other as InstalledObjectWithIntAndExtraGuid;
            return base.CompareByValue(other) && withGuid != null && Guid == withGuid.Guid;
        }
    }
}
