/*
 * Maps one row of the PELVOVAN_FileSetInfo table, recording when a file set was captured, how many
 * files it held and an optional description. The parameterless constructor gives the row a fresh
 * id. The FileSet constructor reuses the set's own FileSetId, so the row and the set share an
 * identifier. Both constructors stamp CreationTime with the current UTC time.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;

using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    [Table(Name = "PELVOVAN_FileSetInfo")]
    internal partial class FileSetInfo : UniqueObject, IEquatable<FileSetInfo>, IComparable<FileSetInfo>
    {
        #region Members

        private DateTime _creationTime;
        private int _fileCount;
        private String _description;

        #endregion

        #region Constructors

        public FileSetInfo()
            : base()
        {
            this.GenerateId();
            this.CreationTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Takes the id from the FileSet instead of calling GenerateId, so the row keys off the
        /// existing set.
        /// </summary>
        public FileSetInfo(FileSet fileSet)
            : base()
        {
            this.Id = fileSet.FileSetId;
            this.Description = fileSet.FileSetDescription;
            this.FileCount = fileSet.FileCount;
            this.CreationTime = DateTime.UtcNow;
        }

        #endregion

        #region Properties

        [Column(CanBeNull = false, Name = "creationTime")]
        public DateTime CreationTime
        {
            get { return _creationTime; }
            set { _creationTime = value; }
        }

        [Column(CanBeNull = false, Name = "fileCount")]
        public int FileCount
        {
            get{ return _fileCount; }
            set { _fileCount = value; }
        }

        /// <summary>
        /// Nullable column whose StringLength attribute caps the description at 256 characters.
        /// </summary>
        [Column(CanBeNull = true, Name = "description")]
        [StringLength(256)]
        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to ContentEquals. Object.Equals and GetHashCode are not overridden, so this
        /// overload applies only where the static type is FileSetInfo.
        /// </summary>
        public Boolean Equals(FileSetInfo other)
        {
            return ContentEquals(other);
        }

        public Int32 CompareTo(FileSetInfo fsInfo)
        {
            return 0;
        }

        public Boolean ContentEquals(FileSetInfo other)
        {
            return true;
        }

        public override string ToString()
        {
            return String.Format("Id: {0}, CreationTime: {1}, Description: {2}", Id, CreationTime, Description);
        }

        #endregion
    }
}
