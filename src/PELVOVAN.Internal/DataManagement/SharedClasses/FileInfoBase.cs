using System;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Tables;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common;
using UID = PELVOVAN.Internal.DataManagement.Core.UniqueObject<System.Guid>;

 namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// Entity for one stored file. Equality and ordering look only at size and hash, so two rows
    /// with different paths, sets or Ids can still count as the same content.
    /// </summary>
    [Table(Name = "PELVOVAN_FileInfo")]
    internal sealed class FileInfoBase : UniqueObjectWithGuid, IEquatable<IFileInfoBase>, IComparable<IFileInfoBase>, IFileInfoBase {
        /// <summary>
        /// Hash starts as a 16-byte array so HashString and the comparisons never see null. Size
        /// starts at -1 until the real length is set.
        /// </summary>
        public FileInfoBase() {
            PrepareForInsert();
            Hash      = new byte[16];
            Size      = -1;
            AlreadyInserted = false;
        }

        /// <summary>
        /// FileURI has no setter, so this constructor is the only way to give it a value. Otherwise
        /// it stays an empty string.
        /// </summary>
        public FileInfoBase(string fileUri) {
            PrepareForInsert();
            Hash       = new byte[16];
            Size       = -1;
            _fileUri   = fileUri;
            AlreadyInserted = false;
        }

        [Column(Name="fileContentId")]
        public Guid           FileContentId          { get=>_fileContentId;           set=>_fileContentId          =value;}
        [DbIgnore(DatabaseOperations.Update)] // call setter even if value is read from load (necessary for local mode)
        [StringLength(256)] // no need for required since value will be shadow by Ignore annotation (DbIgnore)
        [Column(Name="fileFullPath")]
        public string         FileFullPath           { get=>_fileFullPath;            set=>_fileFullPath           =value;}
        /// <summary>File set GUID. Also used to track file OBJECTS LIFETIME (since no pointers may persists while they are closed).</summary>
        [Required]
        [Column(Name="fileSetId")]
        public Guid           FileSetId              { get=>_fileSetId;               set=>_fileSetId              =value;}
        [Column(Name="hash")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "byte array")]     
        [Required]
        public byte[]         Hash                   { get=>_hash;                    set=>_hash                   =value;}
        /// <summary>Property added here to ensure that it is ignored when using code generation (see <see cref="Tables.DbIgnoreAttribute"/>)</summary>
        public string         HashString             { get=>Cryptography.GetHexString(Hash);                                                }
        [Column(Name="lastAccessTime")]
        [Required]
        public DateTime       LastAccessTime         { get=>_lastAccessTime;          set=>_lastAccessTime         =value;                       }
        [Column(Name="fileSize")]
        [Required]
        public long           Size                   { get=>_size;                    set=>_size                   =value;}
        public string         FileURI                { get=>_fileUri;                 }
       
        /// <summary>
        ///  This property indicates if the object represents a file already inserted. This is always false for FileInfo (local) objects,
        /// and may be true for FileInfoBase (remote) objects returned by the the Core (if previously obtained as a result of an Open).
        /// </summary>
        public bool             AlreadyInserted      { get=>_alreadyInserted; set=>_alreadyInserted=value; }
        
        private Guid      _fileContentId;
        private string    _fileFullPath;
        private Guid      _fileSetId;
        private byte[]    _hash;
        private DateTime  _lastAccessTime;
        private long      _size;
        private bool      _alreadyInserted;
        /// <summary>
        /// File URI, in this file set. In the format &lt;folder path&gt;\&lt;file name&gt;.&lt;file extension&gt;
        /// </summary>  
        private string _fileUri = string.Empty;


        public bool Equals(IFileInfoBase other) =>  
            ContentEquals(other);

        /// <summary>
        /// Orders by size first, then by the hex form of the hash. A 10-byte file sorts before a
        /// 200-byte one whatever their hashes are. Equal size and hash give 0.
        /// </summary>
        public int CompareTo(IFileInfoBase other)
        {
            var compSize = Size.CompareTo(other.Size);
            if (compSize!=0) return compSize;
            var compHash  = HashString.CompareTo(other.HashString);
            if (compHash!=0) return compHash;
            return 0;
        }

        /// <summary>
        /// other must not be null. Hash arrays are compared by value, not by reference.
        /// </summary>
        public bool ContentEquals(IFileInfoBase other) => Size == other.Size && Hash.CompareByValue(other.Hash);

        public override string ToString() => string.Format(@"(Id={0}) {1:u} {2} {3}'{4}'", Id, LastAccessTime, FileSetId, Size,FileURI);
        /// <summary>
        /// The base preparation runs first, then the access time is stamped in UTC. Reset puts it
        /// back to DateTime.MinValue.
        /// </summary>
        internal override void PrepareForInsert() { base.PrepareForInsert(); LastAccessTime = DateTime.UtcNow; }
        internal override void  Reset()             { base.Reset(); LastAccessTime = DateTime.MinValue ;}
      }
}
