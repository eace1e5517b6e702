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
    ///  Database container for values stored in the system configuration table.
    ///  Note that this class is virtually only used as a multi-value database (specific for system values).
    /// </summary>
    [Table(Name = "PELVOVAN_SystemConfiguration")]
    internal partial class SystemSetting: UniqueObjectWithInt
    {
        #region Properties
        /// <summary>
        /// Key is capped at 64 characters, Value at 512, and both are Required.
        /// </summary>
        [Required][StringLength(64)][Column(Name="key")]
        public string Key   { get=>_key;    set=>_key   = value; }
        [Required][StringLength(512)]
        [Column(Name="value")]
        public string Value { get =>_value; set=>_value = value; }
        #endregion

        #region Constructors and fields
        ///<summary> Create a key/value item.</summary>
        internal SystemSetting(string key, string value) {
            // A null key is logged and rejected. A null value is accepted here and only fails the
            // Required rule when validated.
            if (key==null) {
                PELVOVANContainer.CurrentLog.Error("key can't be null"); throw new ArgumentNullException("key","key can't be null");
            }
            IsValid = true;         // mark as valid for key value pairs, unlike FileInfo, for example
            Key     =key; Value=value;
        }
        /// <summary>
        /// Empty constructor - useful for PropertyGrid. Table has generated Id as int.
        /// </summary>
        internal SystemSetting()                                        { IsValid  = true;      }
        private string          _key; private string _value;
        #endregion

        /// <summary>
        /// Key "a" with Value "1" prints as "a=1".
        /// </summary>
        public override string ToString() => string.Format(@"{0}={1}",Key,Value);
        /// <summary>
        /// ADK specific compare to verify if asked for UPDATE or INSERT on a save.
        /// </summary>
        internal override bool CompareByValue(UniqueObject<long> other) =>
            base.CompareByValue(other)  &&
            Key                ==((SystemSetting)other).Key   &&
            Value              ==((SystemSetting)other).Value;
    }
}
