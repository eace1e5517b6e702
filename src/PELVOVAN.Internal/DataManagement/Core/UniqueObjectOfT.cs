using System;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Base class of every object stored in one row of a datasite table, identified by the
    /// column "id" of type IdType.
    /// </summary>
    [Serializable]
    public abstract class UniqueObject<IdType>
    {
        /// <summary>
        /// The id of an object that has not been stored yet. Ids at or below it stand for "none".
        /// </summary>
        public const long NotInitializedId = 0;

        private IdType _id;

        [DataMember(IsRequired = true, Name = "_id")]
        [Column(CanBeNull = false, Name = "id", IsPrimaryKey = true, IsDbGenerated = true)]
        [DbIgnore(Tables.DatabaseOperations.Update)]
        public IdType Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string UniqueName
        {
            get { return String.Format("{0}:{1}", GetType().Name, Id); }
        }

        /// <summary>
        /// True once the object has its id: it was read from the datasite, or PrepareForInsert
        /// gave it one. Only such objects can be removed.
        /// </summary>
        internal bool PreparedForInsert
        {
            get { return !System.Collections.Generic.EqualityComparer<IdType>.Default.Equals(Id, default(IdType)); }
        }

        public override string ToString()
        {
            return String.Format("Id: {0}", Id);
        }

        /// <summary>
        /// Sets the values an object gets when it is stored (ids, dates).
        /// </summary>
        internal virtual void PrepareForInsert()
        {
        }

        /// <summary>
        /// Undoes PrepareForInsert after a failed insert.
        /// </summary>
        internal virtual void Reset()
        {
        }

        /// <summary>
        /// Checks the data annotations (Required, StringLength …) of the object's properties;
        /// throws ValidationException on the first broken rule.
        /// </summary>
        internal void Validate()
        {
            System.ComponentModel.DataAnnotations.Validator.ValidateObject(this, new System.ComponentModel.DataAnnotations.ValidationContext(this, null, null), true);
        }

        internal virtual bool CompareByValue(UniqueObject<IdType> other)
        {
            return other != null && Equals(Id, other.Id);
        }
    }
}
