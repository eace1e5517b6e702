/*
 * Stores a file's URI and description as one row tied to a file-info GUID, and derives the file
 * name, folder and extension on each read by scanning the stored URI for the last '\' or '/' and
 * the last '.'. Both constructors call PrepareForInsert before assigning values. Equality and
 * ordering look only at URI and description; FileInfoId and the inherited identity play no part.
 * Clone copies the three mapped values into a new instance that went through its own
 * PrepareForInsert.
 */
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
    ///  File meta-info (referenced by GUIDs contained in <see cref="FileInfoBase"/>).
    ///  Note that all entities not directly used in other entities must have an Int Id (in addition to Guid).
    /// </summary>
    [Table(Name="PELVOVAN_FileMetaInfo")]
    internal sealed class FileMetaInfo : UniqueObjectWithGuid, IEquatable<FileMetaInfo>, IComparable<FileMetaInfo>, ICloneable
    {
        #region Constructor and fields
        public FileMetaInfo()                               { PrepareForInsert();}
        public FileMetaInfo(string uri,string description ="")  { PrepareForInsert(); FileURI = uri; Description = description;}
        /// <summary>
        /// Shared by FileNameOnly, FolderPath and Extension, so all three treat backslash and
        /// forward slash alike.
        /// </summary>
        private static char[] _uriDelimiters = new char[] { '\\','/'};
        #endregion

        #region Fields
        /// <summary>
        /// GUID of the file-info row this meta-info belongs to.
        /// </summary>
        [Column(Name="fileInfoId")] [Required]
        public Guid             FileInfoId         { get=>_fileInfoIdGuid;                 set=>_fileInfoIdGuid=value;            }
        [DbIgnore(DatabaseOperations.Update)]
        [Required][StringLength(256)][Column(Name="fileURI")]
        public string           FileURI            { get=>_fileUri;                        set=>_fileUri       =value;            }
        /// <summary>
        /// Returns simple name (e.g. "fileUpdate.txt") without path. If not  valid path (no delimiter (/ or \)) return entire URI
        /// </summary>
        public string           FileNameOnly       { get { var index = FileURI.LastIndexOfAny(_uriDelimiters);
                                                            // No delimiter at all: "report.txt" comes back
                                                            // whole.
                                                            if (index < 0) return FileURI;
                                                            // "docs\report.txt" has its last delimiter at index
                                                            // 4, giving "report.txt"; a URI ending in a
                                                            // delimiter gives an empty name.
                                                            return FileURI.Substring(index + 1);
                                                         }
                                                    }
        public string           FolderPath         { get { var index = FileURI.LastIndexOfAny(_uriDelimiters);
                                                            // Index 0 (a URI such as "\report.txt") is treated
                                                            // like no delimiter, so the leading root delimiter
                                                            // never becomes a folder.
                                                            if (index <= 0) return string.Empty;
                                                            // "docs\sub\a.txt" has its last delimiter at index
                                                            // 8, giving "docs\sub" without the trailing
                                                            // delimiter.
                                                            return FileURI.Substring(0,index);
                                                    }
        }

        public string           Extension          { get { var extPos = FileURI.LastIndexOf('.');
                                                            var pathPos= FileURI.LastIndexOfAny(_uriDelimiters);
                                                            // A dot at index 0 or no dot gives no extension, and
                                                            // a dot before the last delimiter belongs to a
                                                            // folder name: "v1.2\readme" has dot 2 < delimiter
                                                            // 4, so the result is empty.
                                                            if (extPos <= 0 || extPos<pathPos) return string.Empty;
                                                            // Only the last dot counts: "a\b.tar.gz" gives "gz",
                                                            // without the dot.
                                                            return FileURI.Substring(extPos+1);
                                                          }
                                                    }
        
        /// <summary>
        /// Empty is allowed (the two-argument constructor defaults to ""), but null fails this
        /// validation.
        /// </summary>
        [Required(AllowEmptyStrings=true)]
        [Column(Name="description")]
        [StringLength(256)]
        public string           Description        { get=>_description;                    set=>_description=value;               }
        #endregion

        #region Equality and comparison
        /// <summary>
        /// Ordinal comparison of both strings; a null FileURI or Description on this instance
        /// throws rather than returning false.
        /// </summary>
        public bool Equals(FileMetaInfo other) => FileURI.Equals(other.FileURI) && Description.Equals(other.Description);
        public int  CompareTo(FileMetaInfo other)
        {
            // Orders by URI first, and only on a URI tie by description.
            var compURI = FileURI.CompareTo(other.FileURI);
            if (compURI!=0) return compURI;
            return Description.CompareTo(other.Description);
        }
        #endregion
        /// <summary>
        /// The copy gets its inherited state from its own PrepareForInsert, not from this object;
        /// only the three mapped values are carried over.
        /// </summary>
        public object Clone() {
            var info = new FileMetaInfo();
            info.FileInfoId = this.FileInfoId;
            info.FileURI    = this.FileURI;
            info.Description= this.Description;
            return info;
        }
        public override string ToString() => FileURI;

        private Guid _fileInfoIdGuid;
        private string _fileUri;
        private string _description;
    }
}
