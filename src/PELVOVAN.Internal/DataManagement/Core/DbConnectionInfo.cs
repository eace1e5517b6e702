/*
 * Abstract holder of a database connection string, plus a factory for the data site that uses it.
 * Derived classes assign the string through the protected setter and implement CreateSite to build
 * a PELVOVANDataSite.
 */
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.DataManagement.Core
{
    //============================================================================
    abstract class DbConnectionInfo
    //============================================================================
    {
        private string _connectionString;

        //----------------------------------------------------------------------------
        internal abstract PELVOVANDataSite CreateSite();

        //----------------------------------------------------------------------------
        protected DbConnectionInfo()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public string ConnectionString
        //----------------------------------------------------------------------------
        {
            get
            {
                // Returns null until a derived class assigns a value, since the base constructor
                // leaves the string unset.
                return this._connectionString;
            }

            // Code outside the hierarchy can read the string but never change it; only derived
            // classes assign it.
            protected set
            {
                this._connectionString = value;
            }
        }
    }
}
