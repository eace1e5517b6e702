using PELVOVAN.Internal.DataManagement.Core;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    ///  Information about opened connection(s) stored in a database as the connection themselves are addes as users. Note that this entity is mainly
    /// for debugging purpose (for logging and identifying producers' database users).
    /// </summary>
    [Table(Name = "PELVOVAN_OpenConnections")]
   internal class OpenConnectionInfo : UniqueObjectWithInt
    {
        #region Properties
        [Required]          [Column(Name = "openTime")]
        public DateTime     OpenTime                {   get => _openTime;           set=> _openTime = value;        }
        [Required]          [Column(Name ="description")]
        [StringLength(256)]
        public string       Description             {   get => _description;        set=> _description = value.Substring(0,Math.Min(value.Length,256));   }
        [Required]          [Column(Name = "client")]
        [StringLength(256)]
        public string       Client                  {   get => _client;             set=> _client = value;          }
        [Required]          [Column(Name ="exclusive")]
        public bool         Exclusive               {   get => _exclusive;          set => _exclusive   = value;}
        #endregion
        #region Constructor and Fields
        /// <summary>
        /// Create a db object (<see cref="PrepareForInsert"/> to prepare for insert)
        /// </summary>
        public OpenConnectionInfo() {
            // PrepareForInsert is not called here, so OpenTime stays MinValue until it is. Age
            // before that is close to DateTime.UtcNow - DateTime.MinValue.
            Id = UniqueObject<long>.NotInitializedId;
            IsValid     = true;
            OpenTime    = DateTime.MinValue;
        }
        private string _description;
        private DateTime _openTime;
        private string _client;
        private bool _exclusive;
        #endregion
        /// <summary>
        /// What's the age (time from creation to current time)
        /// </summary>
        public TimeSpan Age { get => DateTime.UtcNow - OpenTime; }

        public override string ToString()
        {
            return $"[{Client}] Opened on {OpenTime:u}, age={Age} ({Description}) Exclusive={Exclusive} (id={Id})";
        }
        /// <summary>
        /// OpenTime is stamped in UTC because Age subtracts it from DateTime.UtcNow.
        /// </summary>
        internal override void PrepareForInsert() { base.PrepareForInsert(); OpenTime = DateTime.UtcNow; }
        internal override void Reset() { base.Reset(); OpenTime = DateTime.MinValue; }
    }
}
