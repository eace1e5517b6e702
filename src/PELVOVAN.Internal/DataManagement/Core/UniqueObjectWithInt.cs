using System;
using System.Data.Linq.Mapping;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// An object whose id is the identity key the datasite gives the row.
    /// </summary>
    [Serializable]
    public abstract class UniqueObjectWithInt : UniqueObject<long>
    {
        protected UniqueObjectWithInt()
        {
            Id = NotInitializedId;
        }

        private bool _isValid;

        /// <summary>
        /// False while a row is written but not yet complete (see ValidateObject of the adapter);
        /// adapters that use valid rows only do not read such rows.
        /// </summary>
        [Column(Name = "valid")]
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// The valid column as read back from the datasite ("True"/"False" or "1"/"0").
        /// </summary>
        internal string Valid
        {
            get { return IsValid.ToString(); }
            set { IsValid = value == "1" || string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase); }
        }

        internal bool HasIdentifier
        {
            get { return Id != NotInitializedId; }
        }

        internal override void Reset()
        {
            base.Reset();
            Id = NotInitializedId;
        }
    }
}
