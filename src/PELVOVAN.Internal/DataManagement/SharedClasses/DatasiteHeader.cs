/*
 * One row of PELVOVAN_System describing the datasite: its system GUID, database name, description,
 * version number and activation data. Besides the column mapping, it offers a diagnostic ToString
 * and a value comparison that extends the base comparison with every column declared here.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {
    [Table(Name = "PELVOVAN_System")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This class is indirectly instantiated in a foreach loop when the result of a LINQ query for a table object is iterated.")]
    internal class DatasiteHeader : InstalledObjectWithInt {
        private Guid _systemGuid;
        private String _databaseName;
        private String _description;
        private Int32 _version;
        private String _activationData;

        public DatasiteHeader() {
        }
        
        [Required]
        [Column(Name = "systemGuid")]
        public Guid SystemGuid {
            get { return _systemGuid; }
            set { _systemGuid = value; }
        }

        [Required]
        [Column(Name = "dbName")]
        public String DatabaseName {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        [Required]
        [Column(Name = "description")]
        public String Description {
            get { return _description; }
            set { _description = value; }
        }

        [Required]
        [Column(Name = "version")]
        public Int32 Version {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Mapped as NTEXT NOT NULL, so the mapping sets no length and the database rejects null.
        /// </summary>
        [Required]
        [Column(Name = "activationData", DbType = "NTEXT NOT NULL")]
        public String ActivationData {
            get { return _activationData; }
            set { _activationData = value; }
        }

        public override String ToString() {
            String result = String.Format("DatabaseName = {0}; Id = {1}; SystemGuid = {2}; Version = {3}; Description = {4}; ActivationData = {5}",
                DatabaseName, Id, SystemGuid, Version, Description, ActivationData);
            return result;
        }

        /// <summary>
        /// other must be a DatasiteHeader; any other type throws InvalidCastException at the cast.
        /// Strings compare with ordinal equality, so descriptions that differ only in case count as
        /// different.
        /// </summary>
        internal override Boolean CompareByValue(UniqueObject<Int64> other) {
            DatasiteHeader columnIter = (DatasiteHeader)other;
            // The base result is checked first, so the column comparisons run only when it holds.
            return (base.CompareByValue(other) &&
                    this.SystemGuid == columnIter.SystemGuid &&
                    this.DatabaseName == columnIter.DatabaseName &&
                    this.Description == columnIter.Description &&
                    this.Version == columnIter.Version &&
                    this.ActivationData == columnIter.ActivationData);
        }
    }
}
