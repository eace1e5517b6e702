using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    // Disabling warning 1587 to prevent a false negative for this simple case.
    // The suggested refactoring for this warning is to remove the whole
    // XML-based documentation above this class name, which is obviously not
    // what we want to do.
#pragma warning disable 1587
    /// <summary>
    /// Class for retrieving instances of <see cref="SystemSetting"/> from the
    /// SystemSettings table in the database.
    /// </summary>
#pragma warning restore 1587
    internal class SystemSettingsAdapter
        : DataTableAdapterWithInt<PELVOVAN.Internal.DataManagement.SharedClasses.SystemSetting>
    {
        public SystemSettingsAdapter( PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite dataSite )
            : base( dataSite, false )
        {
        }

        public string GetValue( string key )
        {
            // The key is passed both into this debug text and, below, as a command parameter
            // rather than being spliced into SQL.
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionSystemSettingsGetValue, key );

            // Each public method opens its own connection scope; SetValue calls GetValue and
            // DeleteValue from inside its scope, so these scopes nest.
            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // Selects only the Value column, filtered on Key, with a row limit of 1, so
                // duplicate keys yield whichever row the database returns first.
                using ( var dbCommand
                    = this.DataSite.CreateSelectCommand(
                        this.DataTableName,
                        new[]
                        {
                            SystemSetting.Columns.Value
                        },
                        new[]
                        {
                            new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                                SystemSetting.Columns.Key,
                                key),
                        },
                        null,
                        1 ) )
                {
                    using ( var dbReader
                        = PELVOVAN.Internal.Core.Helpers.DatabaseHelper.ExecuteReader(
                            dbCommand,
                            System.Data.CommandBehavior.SingleRow ) )
                    {
                        // No matching row falls through to return null, which SetValue reads as
                        // "setting does not exist".
                        if ( dbReader.Read() )
                        {
                            // GetString is used on column 0 directly, so a stored database null
                            // here throws instead of returning null.
                            return dbReader.GetString( 0 );
                        }
                    }
                }
            }

            // Null means no row for this key; callers cannot tell it apart from a stored null
            // value.
            return null;
        }

        /// <summary>
        /// Sets a value and returns the number of rows affected.
        /// </summary>
        /// <param name="key">
        /// The setting to be changed.
        /// </param>
        /// <param name="value">
        /// The new value of the setting.
        /// </param>
        /// <returns>
        /// The number of rows affected by this update.
        /// </returns>
        public int SetValue( string key, string value )
        {
            // Stays 0 when a new setting is inserted or the value is unchanged, so 0 does not mean
            // failure.
            var rowsAffected = 0;
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionSystemSettingsSetValue, key );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // A null value is the delete path: setting a key to null removes its row and
                // returns the delete count.
                if ( value == null )
                {
                    return this.DeleteValue( key );
                }
                else
                {
                    // Check if such a SystemSetting exists
                    var currentValue = this.GetValue( key );

                    // Read-then-write is not atomic; two callers inserting the same new key at
                    // once can both see null and both insert.
                    if ( currentValue == null )
                    {
                        // It does not exist yet, so insert it.
                        this.InsertObject(
                            new SystemSetting( key, value ),
                            false );
                    }
                    else
                    {
                        // SystemSetting exists, but does the value change?
                        // We don't want to perform an UPDATE if there are no changes
                        // so check that the values differ.
                        if ( !string.Equals( value, currentValue ) )
                        {
                            using ( var dbCommand
                                = this.DataSite.CreateUpdateCommand(
                                    this.DataTableName,
                                    new[]
                                    {
                                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                                            SystemSetting.Columns.Value,
                                            value)
                                    },
                                    new[]
                                    {
                                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                                            SystemSetting.Columns.Key,
                                            key)
                                    } ) )
                            {
                                // Only this branch sets rowsAffected; for example, changing "a" to
                                // "b" returns 1, while writing "a" over "a" returns 0.
                                rowsAffected
                                    = PELVOVAN.Internal.Core.Helpers.DatabaseHelper.ExecuteNonQuery(
                                        dbCommand );
                            }
                        }
                    }
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Delete a row in the database, representing a <see cref="SystemSetting"/> instance
        /// with the specified key.
        /// </summary>
        /// <param name="key">
        /// The key of the <see cref="SystemSetting" /> to be deleted from the database.
        /// </param>
        /// <returns>
        /// The number of rows affected by this delete.
        /// </returns>
        public int DeleteValue( string key )
        {
            var rowsAffected = 0;
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionSystemSettingsDeleteValue, key );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                using ( var dbCommand = this.DataSite.CreateDeleteCommand(
                    this.DataTableName,
                    new[]
                    {
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SystemSetting.Columns.Key,
                            key),
                    } ) )
                {
                    // Returns 0 when no row has this key; deleting a missing setting is not an
                    // error.
                    rowsAffected
                        = PELVOVAN.Internal.Core.Helpers.DatabaseHelper.ExecuteNonQuery(
                            dbCommand );
                }
            }
            return rowsAffected;
        }

        /// <summary>
        /// Constucts an instance of <see cref="SystemSetting"/> from 
        /// an <see cref="IDataRecord"/>.
        /// 
        /// <seealso cref="DataTableAdapterWithInt{T}.CreateWrapperObject(IDataRecord)" />
        /// </summary>
        protected override PELVOVAN.Internal.DataManagement.SharedClasses.SystemSetting
            CreateWrapperObject( System.Data.IDataRecord dataRecord )
        {
            var result = new PELVOVAN.Internal.DataManagement.SharedClasses.SystemSetting();

            // Columns are read by name, so their order in the select does not matter, but every
            // named column must be present in the record.
            result.Id = DataSite.DatabaseToManaged<long>( dataRecord[ SystemSetting.Columns.Id ] );
            result.Valid = DataSite.DatabaseToManaged<string>( dataRecord[ SystemSetting.Columns.Valid ] );
            result.Key = DataSite.DatabaseToManaged<string>( dataRecord[ SystemSetting.Columns.Key ] );
            result.Value = DataSite.DatabaseToManaged<string>( dataRecord[ SystemSetting.Columns.Value ] );

            return result;
        }
    }
}
