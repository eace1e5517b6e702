namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.Collections;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Extends the <see cref="DataTableAdapter{TWrapper, TKey}"/> for DataTables with B int the primary key
    /// </summary>
    /// <typeparam name="TWrapper">The data type of the wrapper class</typeparam>
    internal abstract class DataTableAdapterWithInt<TWrapper> : DataTableAdapter<TWrapper, long> where TWrapper : UniqueObjectWithInt
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableAdapterWithInt{TWrapper}" /> class.
        /// </summary>
        /// <param name="dataSite">The <see cref="PELVOVANDataSite"/> using this adapter.</param>
        /// <param name="isKeyAutoIncrement">if set to <see langword="true" /> the primary key of the underlying
        /// table is auto incremnet.</param>
        public DataTableAdapterWithInt(PELVOVANDataSite dataSite, bool isKeyAutoIncrement)
            : base(dataSite, isKeyAutoIncrement)
        {
        }

        #endregion Ctor

        #region Inherited methods

        /// <summary>
        /// Inserts the given wrapper instance as a new record in the underlying data table.
        /// </summary>
        /// <param name="obj">The <see cref="TWrapper"/> instance to insert.</param>
        /// <exception cref="PELVOVANInternalErrorException">Thrown if 
        /// <paramref name="obj"/> 
        /// cannot be inserted in the underlying data table.</exception>
        public override void InsertObject(TWrapper obj, bool forceInsert = false)
        {
            // Records whether the caller had already prepared the object, so the failure path
            // below only resets state that this method itself set up.
            bool objectIsPreparedForInsert = obj.PreparedForInsert;
            string commandText = String.Empty;
            try
            {
                if (objectIsPreparedForInsert == false)
                {
                    obj.PrepareForInsert();
                }

                // An id other than NotInitializedId means the caller chose the key; unless
                // forceInsert is set, that key is written as-is instead of letting the database
                // generate one.
                bool idAlreadyAssigned = (obj.Id != (long)UniqueObject<long>.NotInitializedId);
                string dbTransactionDesc = String.Format("Insert object of type '{0}'", obj.UniqueName);
                using (PELVOVANDataSite.IDatabaseConnection dbConn = DataSite.CreateConnection(dbTransactionDesc))
                {
                    // With forceInsert the assigned id is dropped from the parameters and the
                    // table's auto-increment key is used, so the object ends up with a new id.
                    bool keepAssignedId = idAlreadyAssigned && !forceInsert;
                    PELVOVANDataSite.CommandParameter[] commandParams = GetParameters(obj, DatabaseOperations.Insert, keepAssignedId);

                    // The last argument asks the data site to build an insert that lets the
                    // database produce the key, which is only wanted when no assigned id is kept.
                    using (IDbCommand insertCommand = DataSite.CreateInsertCommand(DataTableName, commandParams, !keepAssignedId))
                    {
                        commandText = insertCommand.CommandText;

                        if (keepAssignedId)
                        {
                            // With a caller-chosen key there is nothing to read back; exactly one
                            // affected row is the only accepted outcome.
                            int recordsAffected = DatabaseHelper.ExecuteNonQuery(insertCommand);
                            if (recordsAffected != 1)
                            {
                                string msg = String.Format("Inserting of object had an unexpected amount of rows affected. Query returned '{0}', expected '1'. Object type: '{1}'; Attempted SQL '{2}'.", recordsAffected, obj.UniqueName, commandText);
                                throw new PELVOVANInternalErrorException(msg);
                            }
                        }
                        else
                        {
                            long newKey = 0;
                            // Where the OUTPUT keyword is supported, the insert command itself
                            // returns the generated key as a scalar.
                            if(DataSite.SqlKeywordOutputCanBeUsed)
                			{
                                newKey = (long)DatabaseHelper.ExecuteScalar(insertCommand);
                            }
                			else
                            {
                 				int recordsAffected = DatabaseHelper.ExecuteNonQuery(insertCommand);
                                if (recordsAffected != 1)
                                {
                                    string msg = String.Format("Inserting of object had an unexpected amount of rows affected. Query returned '{0}', expected '1'. Object type: '{1}'; Attempted SQL '{2}'.", recordsAffected, obj.UniqueName, commandText);
                                    throw new PELVOVANInternalErrorException(msg);
                                }

                				// Without OUTPUT, the key is read by a second command after the
                				// insert. @@IDENTITY comes back as a decimal, so it is unboxed to
                				// decimal before the cast to long; a direct (long) cast on the
                				// boxed value would throw InvalidCastException.
                				newKey = (long)(decimal)DatabaseHelper.ExecuteScalar(DataSite.CreateCommand("SELECT @@IDENTITY"));
                			}

                            // Generated keys are expected to start at 1, so zero or a negative
                            // value is rejected before it is copied onto the object.
                            if (newKey < 1)
                            {
                                string msg = String.Format("Newly inserted object has invalid key. Returned key is '{0}'. Object type: '{1}'; Attempted SQL '{2}'.", newKey, obj.UniqueName, commandText);
                                throw new PELVOVANInternalErrorException(msg);
                            }

                            obj.Id = newKey;
                        }
                    }
                }
            }
            catch (PELVOVANExceptionBase)
            {
                // Exceptions that are already PELVOVAN exceptions pass through unchanged; the
                // general handler below would otherwise wrap them a second time.
                throw;
            }
            catch (ValidationException vEx)
            {
                // Validation failures are logged and rethrown as they are, and the object's
                // prepared state is left untouched.
                PELVOVANContainer.CurrentLog.Warn("The entity can not be saved in due to insufficient logging.", vEx);
                throw;
            }
            catch (Exception ex)
            {
                // Only undoes the PrepareForInsert call made by this method; an object the caller
                // had already prepared keeps its state.
                if (objectIsPreparedForInsert == false)
                {
                    obj.Reset();
                }

                string msg = String.Format("Failed to insert a new row in data table '{0}'. Object type: '{1}'; Attempted SQL '{2}'.", this.DataTableName, obj.UniqueName, commandText);
                throw new PELVOVANInternalErrorException(msg, ex, true);
            }
        }
        
        /// <summary>
        /// Validates the given wrapper instance.
        /// </summary>
        /// <param name="obj">The <see cref="TWrapper"/> instance to validate.</param>
        /// <exception cref="PELVOVANInternalErrorException">Thrown if 
        /// <paramref name="obj"/> 
        /// cannot be validated in the underlying data table.</exception>
        public override void ValidateObject(TWrapper obj)
        {
            int affectedRecords = 0;
            string commandText;
            string dbTransactionDesc = String.Format("Validation of object of type '{0}'", obj.UniqueName);
            using (PELVOVANDataSite.IDatabaseConnection dbConn = DataSite.CreateConnection(dbTransactionDesc))
            {
                // The id is formatted straight into the SQL text; it is a long, so only a number
                // can appear there.
                using (IDbCommand valCommand = DataSite.CreateCommand(String.Format("UPDATE {0} SET valid = 1 WHERE id={1}", 
                    DataTableName, obj.Id)))
                {
                    commandText = valCommand.CommandText;
                    affectedRecords = DatabaseHelper.ExecuteNonQuery(valCommand);
                }
            }

            // Exactly one row must match the id; zero means the record is gone, and in either case
            // the in-memory flag is only set once the database has been updated.
            if (affectedRecords == 1)
            {
                obj.IsValid = true;
            }
            else
            {
                string msg = String.Format("Validation of object had an unexpected amount of rows affected. Object type: '{0}'; Query returned '{1}', expected '1'. Attempted SQL '{2}'.", obj.UniqueName, affectedRecords, commandText);
                throw new PELVOVANInternalErrorException(msg);
            }
        }

        /// <summary>
        /// Converts the passed value to its long type format.
        /// </summary>
        /// <param name="obj">The object to convert.</param>
        /// <returns></returns>
        protected override object ConvertValue(object obj)
        {
            // Keys of this adapter are longs, so raw database values are converted with
            // DatabaseToLong.
            return DataSite.DatabaseToLong(obj);
        }

        #endregion Inherited methods
    }
}
