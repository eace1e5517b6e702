/*
 * An abstract base for mapped entities that identifies each object by a Guid. GenerateId and
 * ResetId are virtual so subclasses can extend them, calling base first. CompareByValue compares
 * only the ids here.
 */
using System;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;

using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
    [Serializable]
    public abstract class UniqueObject
    {
        /// <summary>
        /// Guid.Empty means "no identifier yet"; HasIdentifier and ResetId both depend on this
        /// convention.
        /// </summary>
        /// <summary>
        /// Name of the id column.
        /// </summary>
        internal const string IdentifierPropertyName = "id";

        private Guid _id = Guid.Empty;

        internal UniqueObject()
        {
            this.Id = Guid.Empty;
        }

        [DataMember(IsRequired = true, Name = "_id")]
        [Column(CanBeNull = false,
            Name = "id", IsPrimaryKey = true)]
        [DbIgnore(Tables.DatabaseOperations.Update)]
        public Guid Id
        {
            get{return _id;}
            set{_id=value;}
        }

        /// <summary>
        /// Uses the runtime type name, so a FileSetInfo gives "FileSetInfo:" followed by its Guid;
        /// two types sharing one Guid still produce different names.
        /// </summary>
        public string UniqueName
        {
            get
            {
                return String.Format("{0}:{1}", GetType().Name, Id);
            }
        }

        internal bool HasIdentifier
        {
            get
            {
                return Id != Guid.Empty;
            }
        }

        public override string ToString()
        {
            return String.Format("Id: {0}", this.Id);
        }

        /// <summary>
        /// Always assigns a fresh random Guid, overwriting any existing identifier.
        /// </summary>
        internal virtual void GenerateId()
        {
            this.Id = Guid.NewGuid();
        }

        internal virtual void ResetId()
        {
            this.Id = Guid.Empty;
        }

        /// <summary>
        /// Returns false for null. Two objects that both still hold Guid.Empty compare as equal.
        /// </summary>
        internal virtual bool CompareByValue(UniqueObject obj)
        {
            return obj != null && this.Id == obj.Id;
        }
    }
}
