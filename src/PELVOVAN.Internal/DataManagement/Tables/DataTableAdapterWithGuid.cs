namespace PELVOVAN.Internal.DataManagement.Tables
{
    using global::PELVOVAN.Internal.Common;
    using global::PELVOVAN.Internal.Common.Exceptions;
    using global::PELVOVAN.Internal.Core.Helpers;
    using global::PELVOVAN.Internal.DataManagement.Core;
    using global::PELVOVAN.Internal.Messaging;
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Base class for all data table adapter, deriving from UniqueObject and
    /// Id type Guid. see also <see
    /// cref="UniqueObjectWithGuid"/>
    /// </summary>
    /// <typeparam name="TWrapper">Wrapper type with a Guid id.</typeparam>
    internal abstract class DataTableAdapterWithGuid<TWrapper> : DataTableAdapter<TWrapper, Guid>
      where TWrapper : UniqueObjectWithGuid
    {
        /// <summary>
        /// Construct a new data table adapter for a given object type. This adapter does not load any content from the
        /// database.
        /// </summary>
        /// <param name="dataSite">Data source to derive content from.</param>
        public DataTableAdapterWithGuid(PELVOVANDataSite dataSite)
          : base(dataSite, false)
        {
        }

        public override void InsertObject(TWrapper wrapper, bool validatePrepareForInsert)
        {
            bool alreadyPrepared = wrapper.PreparedForInsert;
            int resultCount;
            string commandText = string.Empty;

            try
            {
                // Only a wrapper this call prepares is reset on a generic failure; one prepared
                // earlier keeps its state.
                if (!alreadyPrepared)
                {
                    wrapper.PrepareForInsert();
                }
                String transactionName = String.Format(BuiltInText.insertObject,
                                  wrapper.UniqueName);
                using (var conn = DataSite.CreateConnection(transactionName))
                {
                    var parameter = GetParameters(wrapper, DatabaseOperations.Insert, true);
                    using (var command = DataSite.CreateInsertCommand(DataTableName, parameter, false))
                    {
                        commandText = command.CommandText;
                        resultCount = DatabaseHelper.ExecuteNonQuery(command);
                    }
                }
            }
            catch (PELVOVANExceptionBase)
            {
                throw;
            }
            catch (ValidationException ve)
            {
                PELVOVANContainer.CurrentLog.Warn(BuiltInText.indexObjectsVEInsert, ve);
                throw;
            }
            catch (Exception ex)
            {
                if (!alreadyPrepared)
                {
                    wrapper.Reset();
                }
                throw new PELVOVANInternalErrorException(
                        string.Format(BuiltInText.databaseAddObject,
                                        DataTableName, wrapper.UniqueName, commandText), ex, true);
            }
            // Reached only when the insert ran; any count other than exactly one throws, after the
            // row may already be written.
            switch (resultCount)
            {
                case 1:
                    {
                        return;
                    }
                default:
                    {
                        string eMessage = string.Format(BuiltInText.insertObjectInvalidNraOn3,
                                                            resultCount, wrapper.UniqueName, commandText);
                        throw new PELVOVANInternalErrorException(eMessage);
                    }
            }
        }

        public override void ValidateObject(TWrapper wrapper)
        {
        }

        /// <summary>
        /// Convert a raw database value to a Guid value. Refer to DataSite.DatabaseToGuid as well.
        /// </summary>
        /// <param name="id">Raw database value of the id column.</param>
        /// <returns>Correctly assigned guid value.</returns>
        protected override object ConvertValue(object id)
        {
            return DataSite.DatabaseToGuid(id);
        }
    }
}
