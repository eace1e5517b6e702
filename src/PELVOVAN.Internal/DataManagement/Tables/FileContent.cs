namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data.Linq.Mapping;
    using System.ComponentModel.DataAnnotations;

    using PELVOVAN.Internal.DataManagement.Core;

    /// <summary>
    /// Represents a record of the file content table.
    /// </summary>
    [Table(Name="PELVOVAN_FileContent")]
    sealed class FileContent : UniqueObjectWithGuid
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="FileContent"/> class.
        /// </summary>
        public FileContent()
        {
            // The record is prepared for insert as soon as it is built, so an insert path that
            // checks PreparedForInsert will not prepare it again.
            PrepareForInsert();
        }

        #endregion Ctor

        #region Public properties

        /// <summary>
        /// Gets or sets the last access time of the file.
        /// </summary>
        [Required]
        [Column(Name = "lastAccessTime")]
        public DateTime LastAccessTime
        {
            get { return _lastAccessTime; }
            set { _lastAccessTime = value; }
        }
        DateTime _lastAccessTime;

        #endregion Public properties

        #region Overrides

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Only the id is shown; the content itself is never included in the string.
            return "File Content - Id " + base.Id;
        }

        #endregion Overrides
    }
}
