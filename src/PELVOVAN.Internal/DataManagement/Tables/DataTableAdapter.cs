namespace PELVOVAN.Internal.DataManagement.Tables
{
    #region Using directives

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.Exceptions;
    using PELVOVAN.Internal.Messaging;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Data.Linq.Mapping;
    using System.Data.SqlServerCe;
    using System.Linq;
    using System.Reflection;

    #endregion Using directives

    /// <summary>
    /// This is the base class for any database table, which is used
    /// with PELVOVAN. This class is abstract and is to be derived for
    /// every database table wrapper class.
    /// </summary>
    /// <typeparam name="TWrapper">
    /// This template parameter is used to bind the table adapter
    /// to its data wrapper class. Every instance derived from this
    /// class allows adding, removing, updating and reading a table
    /// in a database. The wrapper is used as a data type in this
    /// process, as it is used as generic class parameter of
    /// <see cref="UniqueObjectCollection{TWrapper, IdType}"/>.
    /// Because "TWrapper" derives from
    /// <see cref="UniqueObject{IdType}"/> it must provide a
    /// property "Id"
    /// and a property "UniqueName". (see
    /// <see cref="UniqueObject{IdType}.Id"/> and
    /// <see cref="UniqueObject{IdType}.UniqueName"/>).
    /// </typeparam>
    internal abstract partial class DataTableAdapter<TWrapper, IdType> : IDataTableAdapter<TWrapper, IdType>
        where TWrapper : UniqueObject<IdType>
    {
        private string _dataTableName;
        private PELVOVANDataSite _dataSite;
        private bool _useValidRowsOnly;

        #region Constructors

        /// <summary>
        /// Construct a data table adapter for the wrapper type. The table name is taken
        /// from the table attribute of the wrapper type and the column bindings of the
        /// wrapper properties are cached once per wrapper type.
        /// </summary>
        /// <param name="dataSite"><see cref="DataSite"/></param>
        /// <param name="useValidRowsOnly">
        /// <see cref="UseValidRowsOnly"/>
        /// </param>
        public DataTableAdapter(PELVOVANDataSite dataSite, bool useValidRowsOnly)
        {
            // The valid-rows flag is set before the table name and bindings, but nothing in this
            // constructor reads it, so the order is free.
            DataSite = dataSite;
            UseValidRowsOnly_set(useValidRowsOnly);
            Type wrapperType = typeof(TWrapper);

            // First() throws if the wrapper type has no table attribute, so every wrapper type
            // must carry one, directly or inherited.
            var tableAttribute = wrapperType.GetCustomAttributes(
                typeof(TableAttribute), true).First() as TableAttribute;
            DataTableName_set(tableAttribute.Name);
            // The cache is static and keyed by the wrapper type's simple name, so it is shared
            // across all adapters and instances. Two wrapper types with the same name in different
            // namespaces would share one entry, and the first one filled wins.
            lock (tableBindingGuard)
            {
                // The cache is filled only by the first adapter built for a wrapper type. Later
                // constructors reuse it, so attribute changes on a loaded type are not picked up.
                if (!tableColumnBindingLortChScs.ContainsKey(wrapperType.Name))
                {
                    #region Fill caches only if necessary

                    tableColumnBindingLortChScs.
                        TryAdd(wrapperType.Name,
                            new ConcurrentDictionary<string, PropertyBindingInformation>());
                    // Non-public properties are included, so internal or private mapped properties
                    // still bind to columns.
                    PropertyInfo[] wrapperProperties = wrapperType.GetProperties(
                            BindingFlags.Instance | BindingFlags.Public |
                            BindingFlags.NonPublic | BindingFlags.GetProperty |
                            BindingFlags.SetProperty);
                    foreach (PropertyInfo wpCurrent in wrapperProperties)
                    {
                        #region Create dictionary entry for every property relevant for database handling

                        var dbIgnoreAttribute = wpCurrent.GetCustomAttributes(
                            typeof(DbIgnoreAttribute), true).FirstOrDefault() as DbIgnoreAttribute;
                        DatabaseOperations ignoredOperation;
                        if (dbIgnoreAttribute != null)
                        {
                            // The attribute names the operations to ignore, and the complement
                            // gives the operations the column takes part in. For example, ignoring
                            // only Insert leaves every other flag set, so the column appears in
                            // Select and Update but not Insert.
                            ignoredOperation =
                                (~(DatabaseOperations)(int)dbIgnoreAttribute.IgnoredOperations);
                        }
                        else
                        {
                            //All not defined operations in the DBTable class provider in the database schema
                            ignoredOperation = DatabaseOperations.All;
                        }
                        // This can be null when the property has no length limit;
                        // GetStringPropertyMaxLength then reports 0.
                        var stringLengthAttribute = (StringLengthAttribute)wpCurrent.GetCustomAttributes(typeof(StringLengthAttribute), true).FirstOrDefault();
                        var columnAttribute = wpCurrent.GetCustomAttributes(
                            typeof(ColumnAttribute), true).FirstOrDefault() as ColumnAttribute;
                        // Properties without a column attribute are skipped, so only mapped
                        // columns ever reach the binding cache.
                        if (columnAttribute != null)
                        {
                            var propertyBindingInformation = new PropertyBindingInformation
                            {
                                ColumnAttribute = columnAttribute,
                                PropertyInfo = wpCurrent,
                                DatabaseOperations = ignoredOperation,
                                StringLengthAttribute = stringLengthAttribute
                            };
                            // TryAdd keeps the first property for a column name, so a second
                            // property mapped to the same column is silently dropped.
                            tableColumnBindingLortChScs[wrapperType.Name].
                                TryAdd(columnAttribute.Name, propertyBindingInformation);
                        }

                        #endregion Create dictionary entry for every property relevant for database handling
                    }
                    wrapperProperties = null;

                    #endregion Fill caches only if necessary
                }
            }
        }

        #endregion Constructors

        /// <summary>
        /// InsertObject.
        /// </summary>
        /// <param name="wrapper">wrapper.</param>
        /// <param name="validatePrepareForInsert">validatePrepareForInsert.</param>
        public abstract void InsertObject(TWrapper wrapper, bool validatePrepareForInsert);

        /// <summary>
        /// ValidateObject.
        /// </summary>
        /// <param name="wrapper">wrapper.</param>
        public abstract void ValidateObject(TWrapper wrapper);

        /// <summary>
        /// Maps wrapper type name to column name to binding. Access is guarded by tableBindingGuard
        /// even though the dictionaries are concurrent, so a fill is never seen half-done.
        /// </summary>
        private static ConcurrentDictionary<string, ConcurrentDictionary<string, PropertyBindingInformation>> tableColumnBindingLortChScs =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, PropertyBindingInformation>>();

        private static object tableBindingGuard = new object();

        /// <summary>
        /// CreateWrapperObject.
        /// </summary>
        /// <param name="reader">reader.</param>
        /// <returns>The wrapper object created from the current record.</returns>
        protected abstract TWrapper CreateWrapperObject(IDataRecord reader);

        #region DataManagement

        /// <summary>
        /// Gets the name of the database table, which is handled by
        /// this object.
        /// </summary>
        /// <value>
        /// <para>Name of the database table as string.</para>
        /// </value>
        public string DataTableName
        {
            get
            {
                return _dataTableName;
            }
        }

        private void DataTableName_set(string v)
        {
            _dataTableName = v;
        }

        /// <summary>
        /// <para>The data-site, the data is derived on.</para>
        /// </summary>
        public PELVOVANDataSite DataSite
        {
            get
            {
                return _dataSite;
            }
            set
            {
                _dataSite = value;
            }
        }

        /// <summary>
        /// <para>The data type TWrapper of this table adapter.</para>
        /// </summary>
        public Type ItemType
        {
            get
            {
                return typeof(TWrapper);
            }
        }

        /// <summary>
        /// A WHERE clause used to filter rows.
        /// </summary>
        protected string WhereClauseForCount
        {
            get
            {
                // When the valid-rows flag is off this yields an empty suffix, so the count query
                // covers the whole table.
                if (UseValidRowsOnly)
                {
                    return BuiltInText.pelvovanNoAlias_WhereClauseV;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Default filter conditions for UI.
        /// </summary>
        /// <value>An array of filter conditions or  <c>null</c>.</value>
        protected PELVOVANDataSite.CommandParameter[] FilterConditions
        {
            get
            {
                // With the flag off, null means no filter, and every row is returned by the select
                // commands that use this.
                if (UseValidRowsOnly)
                {
                    return new PELVOVANDataSite.CommandParameter[] { new PELVOVANDataSite.CommandParameter(
                                                                    BuiltInText.columnNameV, BuiltInText.valueV)};
                }
                return null;
            }
        }

        /// <summary>
        /// <para>
        /// Restrict to valid rows only or allow invalid rows. This is used
        /// for filtering rows, which are marked as invalid (i.e. they have
        /// no valid cscs flag). This flag may be used with extended syntaxes
        /// only and does not have any effect on syntaxes, which do not have
        /// the possibility to show only subsets of the whole data.
        /// </para>
        /// <para>
        /// True if this table adapter restricts on valid rows only,
        /// false otherwise.
        /// </para>
        /// </summary>
        private bool UseValidRowsOnly
        {
            get
            {
                return _useValidRowsOnly;
            }
        }

        private void UseValidRowsOnly_set(bool v)
        {
            _useValidRowsOnly = v;
        }

        UniqueObject<IdType> IDataTableAdapter<TWrapper, IdType>.GetObject(
            IdType id)
        {
            return GetObject(id);
        }

        IUniqueObjectCollection<TWrapper, IdType>
            IDataTableAdapter<TWrapper, IdType>.GetObjects()
        {
            return GetObjects();
        }

        /// <summary>
        /// Returns all rows matching FilterConditions, reading only the columns marked for Select.
        /// </summary>
        public UniqueObjectCollection<TWrapper, IdType> GetObjects()
        {
            var rtResult = new UniqueObjectCollection<TWrapper, IdType>();

            string transactionName = string.Format(BuiltInText.getAllObjectsOnFrom1, typeof(TWrapper).Name);
            using (var dbt = DataSite.CreateTransaction(transactionName, false))
            {
                var columns = GetColumns(DatabaseOperations.Select);
                using (var command = DataSite.CreateSelectCommand(DataTableName, columns, FilterConditions, null, -1))
                {
                    using (var reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            // Only SqlCeException from building one row is caught. That row is
                            // skipped and logged, and the rest are still read; any other exception
                            // ends the read.
                            try
                            {
                                var newOne = CreateWrapperObject(reader);
                                rtResult.Add(newOne);
                            }
                            catch (SqlCeException sqlCeException)
                            {
                                string errorMessage = string.Format(string.Format(BuiltInText.pelvovanInternalErrorOn2, command.CommandText), new object[0]);

                                //If we cannot create spec or wrapped cscs we want to log this problem and go on
                                if (DataTableName == BuiltInText.tableSpecificationV)
                                {
                                    PELVOVANContainer.CurrentLog.Info(errorMessage, sqlCeException);
                                }
                                else
                                {
                                    PELVOVANContainer.CurrentLog.Warn(errorMessage, sqlCeException);
                                }
                            }
                        }
                    }
                }
                // Succeed is reached only if the read loop finishes, so the transaction is marked
                // successful even when some rows were skipped.
                dbt.Succeed();
            }
            return rtResult;
        }

        /// <summary>
        /// Returns the id column of every matching row, converted by ConvertValue. Any failure,
        /// including one from the conversion, is rethrown as an internal error with the original
        /// exception inside.
        /// </summary>
        public object[] GetIdentifiers()
        {
            var rtResult = new List<object>();

            string transactionName = string.Format(BuiltInText.getIdentifiersOn, DataTableName);
            using (var dbt = DataSite.CreateTransaction(transactionName, false))
            {
                try
                {
                    using (var command = DataSite.CreateSelectCommand(DataTableName,
                                            new string[] { BuiltInText.columnNameIdV }, FilterConditions, null, -1))
                    {
                        using (var reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.Default))
                        {
                            while (reader.Read())
                            {
                                var raw = reader.GetValue(0);
                                rtResult.Add(ConvertValue(raw));
                            }
                        }
                    }
                    dbt.Succeed();
                }
                catch (Exception ex)
                {
                    throw new PELVOVANInternalErrorException(BuiltInText.databaseReadError,
                                                            ex, true);
                }
            }

            return rtResult.ToArray();
        }

        /// <summary>
        /// Convert a raw database value to the appropriate type id. Ensure backwards
        /// compatibility, i.e. returned ids have to be valid with respect to the database
        /// build the specific syntax is built for.
        /// </summary>
        /// <param name="id">An id value retrived from the database.</param>
        /// <returns>A type safe id value on the current syntax.</returns>
        protected abstract object ConvertValue(object id);

        public int GetCount()
        {
            string transactionName = string.Format(BuiltInText.getCountOn, DataTableName);
            using (var dbt = DataSite.CreateTransaction(transactionName, false))
            {
                object rawResult = null;
                // The table name fills the format placeholder; the valid-rows clause is appended
                // before formatting, so any braces in it would be read as placeholders.
                using (var command = DataSite.CreateCommand(string.Format(BuiltInText.getCountHalfWay2 + WhereClauseForCount, DataTableName)))
                {
                    using (var reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.Default))
                    {
                        if (reader.Read())
                        {
                            rawResult = reader.GetValue(0);
                        }
                    }
                }
                dbt.Succeed();
                // An empty result set counts as 0.
                return (rawResult == null) ? 0 : DataSite.DatabaseToInt(rawResult);
            }
        }

        /// <summary>
        /// Runs the given statement as-is and reads its first column of the first row, so the
        /// caller must supply a query whose first value is the count.
        /// </summary>
        public int GetCount(string sqlStatement)
        {
            string transactionName = string.Format(BuiltInText.getCountOn1, sqlStatement);
            using (var dbt = DataSite.CreateTransaction(transactionName, false))
            {
                object rawResult = null;
                using (var command = DataSite.CreateCommand(sqlStatement))
                {
                    using (var reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.Default))
                    {
                        if (reader.Read())
                        {
                            rawResult = reader.GetValue(0);
                        }
                    }
                }
                dbt.Succeed();
                return (rawResult == null) ? 0 : DataSite.DatabaseToInt(rawResult);
            }
        }

        /// <summary>
        /// Returns default (null) when no row matches. With the valid-rows flag on, a row marked
        /// invalid is not found.
        /// </summary>
        public TWrapper GetObject(IdType id)
        {
            string transactionName = string.Format(BuiltInText.pelvovanObjectType, typeof(TWrapper).Name, id);
            using (var connection = DataSite.CreateConnection(transactionName))
            {
                using (var command = DataSite.CreateSelectCommand(
                        DataTableName, null, GetFilterConditionForId(id, true), null, 1))
                {
                    using (var reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return CreateWrapperObject(reader);
                        }
                        else
                        {
                            return default(TWrapper);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each wrapper is inserted with validatePrepareForInsert false. The loop stops at the
        /// first failing insert, and rows already inserted stay.
        /// </summary>
        public int InsertObjects(IEnumerable<TWrapper> wrappers)
        {
            string transactionName = string.Format(BuiltInText.insertObjects, typeof(TWrapper).Name);
            using (var connection = DataSite.CreateConnection(transactionName))
            {
                int result = 0;
                foreach (TWrapper wrapper in wrappers)
                {
                    InsertObject(wrapper, false);
                    result++;
                }
                return result;
            }
        }

        public void RemoveObject(TWrapper wrapper)
        {
            RemoveObject(wrapper, true);
        }

        public void RemoveInvalidObject(TWrapper wrapper)
        {
            RemoveObject(wrapper, false);
        }

        /// <summary>
        /// Returns false when nothing was deleted and true for exactly one row. More than one
        /// deleted row throws, but the deletion has already run by then.
        /// </summary>
        public bool RemoveObject(IdType id)
        {
            string transactionName = string.Format(BuiltInText.removeObject, DataTableName, id);
            using (var connection = DataSite.CreateConnection(transactionName))
            {
                using (var command = DataSite.CreateDeleteCommand(DataTableName, GetFilterConditionForId(id, true)))
                {
                    int resultCount = DatabaseHelper.ExecuteNonQuery(command);
                    switch (resultCount)
                    {
                        case 0:
                            return false;

                        case 1:
                            return true;

                        default:
                            throw new PELVOVANInternalErrorException(
                                    string.Format(BuiltInText.databaseDeleteError, resultCount, id));
                    }
                }
            }
        }

        public int RemoveAll()
        {
            int nRowsAffected = 0;
            string transactionName = string.Format(BuiltInText.removeAll, typeof(TWrapper).Name);
            using (var connection = DataSite.CreateConnection(transactionName))
            {
                // A null filter deletes every row, with no valid-rows restriction.
                using (var command = DataSite.CreateDeleteCommand(DataTableName, null))
                {
                    nRowsAffected = DatabaseHelper.ExecuteNonQuery(command);
                }
            }
            return nRowsAffected;
        }

        /// <summary>
        /// Exactly one row must change: zero throws a no-row-affected exception, more than one
        /// throws an internal error. The checks run after the connection is closed, so the update
        /// is already executed when they fire.
        /// </summary>
        public void UpdateObject(TWrapper wrapper)
        {
            int resultCount = 0;
            string commandText;
            string transactionName = string.Format(BuiltInText.updateObjectOn, wrapper.UniqueName);
            using (var transaction = DataSite.CreateConnection(transactionName))
            {
                // The id is included in the update values as well as in the filter.
                var parameter = GetParameters(wrapper, DatabaseOperations.Update, true);
                using (var command = DataSite.CreateUpdateCommand(DataTableName, parameter, GetFilterConditionForId(wrapper.Id, true)))
                {
                    commandText = command.CommandText; //To record it in db log
                    resultCount = DatabaseHelper.ExecuteNonQuery(command);
                }
            }
            string eMessage = string.Empty;
            switch (resultCount)
            {
                case 0:
                    {
                        eMessage = string.Format(BuiltInText.updateObjectNothingUpdatedOn3, wrapper.UniqueName, resultCount, commandText);
                        throw new PELVOVANNoRowAffectedException(eMessage);
                    }
                case 1:
                    {
                        return;
                    }
                default:
                    {
                        eMessage = string.Format(BuiltInText.updateObjectUpdatedInvalidNraOn3, wrapper.UniqueName, resultCount, commandText);
                        throw new PELVOVANInternalErrorException(eMessage);
                    }
            }
        }

        internal int GetStringPropertyMaxLength(string columnName)
        {
            lock (tableBindingGuard)
            {
                // Throws if the column is not mapped for this wrapper type. Returns 0 when the
                // property has no length attribute.
                var propertyInfo = tableColumnBindingLortChScs[typeof(TWrapper).Name][columnName];
                if (propertyInfo.StringLengthAttribute != null)
                {
                    return propertyInfo.StringLengthAttribute.MaximumLength;
                }
                return 0;
            }
        }

        #endregion DataManagement

        /// <summary>
        /// Get column names.
        /// </summary>
        /// <param name="operation">operation.</param>
        /// <returns>Column names.</returns>
        protected string[] GetColumns(DatabaseOperations operation)
        {
            lock (tableBindingGuard)
            {
                var first = tableColumnBindingLortChScs[typeof(TWrapper).Name];
                // A column is chosen when its operation flags contain the requested one. Column
                // order follows the dictionary, so it is not guaranteed.
                var rtResult = first.Where(y => y.Value.DatabaseOperations.HasFlag(operation)).Select(y => y.Key).ToArray();
                return rtResult;
            }
        }

        /// <summary>
        /// <para>
        /// This method returns an array of parameters for the given wrapper object, which are filled with the
        /// required data from the wrapper.
        /// </para>
        /// </summary>
        /// <param name="wrapper">Wrapper object to get the parameters from.</param>
        /// <param name="operation">Database operation to fetch the parameters for.</param>
        /// <param name="idAlsoRequired">
        /// Flag, which tells this method, to also return the primary key of the table for further
        /// processing.
        /// </param>
        /// <returns>Parameter list to be passed to an database command as an array.</returns>
        protected PELVOVANDataSite.CommandParameter[] GetParameters(TWrapper wrapper, DatabaseOperations operation, bool idAlsoRequired)
        {
            lock (tableBindingGuard)
            {
                var dbParameters = new List<PELVOVANDataSite.CommandParameter>();
                string[] columns = GetColumns(operation);
                // Validate runs before any property is read, so the values taken below are the
                // ones after validation.
                wrapper.Validate(); //Convert, Validate and Prepare Insert
                foreach (string columnName in columns)
                {
                    var propertyBindingInformation = tableColumnBindingLortChScs[typeof(TWrapper).Name][columnName];
                    object parameterValue = propertyBindingInformation.PropertyInfo.GetValue(wrapper, null);
                    // Database-generated columns are left out unless idAlsoRequired is true.
                    if (ColumnCanBeAdded(propertyBindingInformation, idAlsoRequired))
                    {
                        dbParameters.Add(new PELVOVANDataSite.CommandParameter(columnName, parameterValue));
                    }
                }

                return dbParameters.ToArray();
            }
        }

        /// <summary>
        /// Creates the query.
        /// </summary>
        /// <param name="filterConditions">The filter condition.</param>
        /// <param name="orderBys">The order by.</param>
        /// <param name="storeNResults">The store n results.</param>
        /// <returns>The data reader.</returns>
        protected IDataReader CreateQuery(PELVOVANDataSite.CommandParameter[] filterConditions, string[] orderBys, int storeNResults)
        {
            // The command is disposed on return while the reader is still open, so callers rely on
            // the reader staying usable after its command is disposed.
            using (var command = DataSite.CreateSelectCommand(DataTableName, null, filterConditions, orderBys, storeNResults))
            {
                return DatabaseHelper.ExecuteReader(command, CommandBehavior.Default);
            }
        }

        /// <summary>
        /// Gets the first wrapper.
        /// </summary>
        /// <param name="filterConditions">The filter condition.</param>
        /// <param name="orderBys">The order by.</param>
        /// <returns>The wrapper.</returns>
        protected TWrapper GetFirst(PELVOVANDataSite.CommandParameter[] filterConditions, string[] orderBys = null)
        {
            using (var reader = CreateQuery(filterConditions, orderBys, 1))
            {
                if (reader.Read())
                {
                    return CreateWrapperObject(reader);
                }
                return default(TWrapper);
            }
        }

        /// <summary>
        /// This method reads all rows from the database query and adds them to the
        /// destination wrapper collection given as method parameter. If the given store limit is greater than zero the reading will
        /// stop when this number of rows has been founded in the query.
        /// </summary>
        /// <param name="destination">Collection the read wrappers are added to.</param>
        /// <param name="sqlCommand">SQL statement to execute.</param>
        /// <param name="firstFoundMaximum">Maximum number of rows to read.</param>
        /// <returns>Number of rows added.</returns>
        protected int AddAll(UniqueObjectCollection<TWrapper, IdType> destination, string sqlCommand, int firstFoundMaximum)
        {
            int count = 0;
            using (var command = DataSite.CreateCommand(sqlCommand, null))
            {
                using (var reader = DatabaseHelper.ExecuteReader(command, CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        var newWrapper = CreateWrapperObject(reader);
                        destination.Add(newWrapper);
                        count++;
                        // A maximum of 0 or less never equals the count after its first increment,
                        // so every row is read.
                        if (count == firstFoundMaximum)
                            break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// This method reads all rows from the database query and adds them to the destination
        /// wrapper collection given as method paramter.
        /// </summary>
        /// <param name="destination">Collection the read wrappers are added to.</param>
        /// <param name="filterConditions">Filter conditions of the query.</param>
        /// <param name="orderBys">Sort order of the query.</param>
        /// <param name="firstFoundMaximum">Maximum number of rows to read.</param>
        /// <returns>Number of rows added.</returns>
        protected int AddAll(UniqueObjectCollection<TWrapper, IdType> destination,
                            PELVOVANDataSite.CommandParameter[] filterConditions, string[] orderBys = null, int firstFoundMaximum = -1)
        {
            int count = 0;
            using (var reader = CreateQuery(filterConditions, orderBys, firstFoundMaximum))
            {
                while (reader.Read())
                {
                    var newWrapper = CreateWrapperObject(reader);
                    destination.Add(newWrapper);
                    count++;
                    if (count == firstFoundMaximum)
                        break;
                }
            }

            return count;
        }

        /// <summary>
        /// ColumnCanBeAdded.
        /// </summary>
        /// <param name="propertyBindingInformation">propertyBindingInformation.</param>
        /// <param name="idAlsoRequired">idAlsoRequired.</param>
        /// <returns>The value.</returns>
        protected bool ColumnCanBeAdded(PropertyBindingInformation propertyBindingInformation, bool idAlsoRequired)
        {
            ColumnAttribute columnAttribute = propertyBindingInformation.ColumnAttribute;

            // Returns false only for a database-generated column when the id is not required;
            // every other column is added.
            return ((columnAttribute == null) || //No column attribute
                     ((idAlsoRequired == true) || //If the id column is also required
                      (columnAttribute.IsDbGenerated == false))); //Or the column is not generated by the database
        }

        /// <summary>
        /// GetFilterConditionId.
        /// </summary>
        /// <param name="id">id.</param>
        /// <param name="verifyIfInvalid">verifyIfInvalid.</param>
        /// <returns>Filter conditions for the given id.</returns>
        protected PELVOVANDataSite.CommandParameter[] GetFilterConditionForId(IdType id, bool verifyIfInvalid)
        {
            // With the flag on, the second condition picks the value the validity column must
            // have, depending on verifyIfInvalid. The flag is read at call time, so it applies to
            // every id lookup.
            if (UseValidRowsOnly)
            {
                return new PELVOVANDataSite.CommandParameter[] {
                    new PELVOVANDataSite.CommandParameter(BuiltInText.columnNameIdV, id),
                    new PELVOVANDataSite.CommandParameter(BuiltInText.columnNameV, (verifyIfInvalid ? BuiltInText.valueV : BuiltInText.valueOV))}; //Allow or disallow invalid rows
            }
            else
            {
                return new PELVOVANDataSite.CommandParameter[] {
                    new PELVOVANDataSite.CommandParameter(BuiltInText.columnNameIdV, id)};
            }
        }

        /// <summary>
        /// <para>
        /// Removes the object, which is identified by the given database id.
        /// </para>
        /// </summary>
        /// <param name="wrapper">Wrapper object to delete from the database table.</param>
        /// <param name="verifyIfInvalid">Flag to verify if invalid rows shall be allowed.</param>
        protected void RemoveObject(TWrapper wrapper, bool verifyIfInvalid)
        {
            // Only a wrapper already prepared for insert may be removed; otherwise an internal
            // error is thrown before any database access.
            if (wrapper.PreparedForInsert == false)
            {
                throw new PELVOVANInternalErrorException(
                        string.Format(BuiltInText.wrapperNotPreparedOnRemove, wrapper.UniqueName));
            }

            string commandText;
            string transactionName = string.Format(BuiltInText.databaseRemoveObject, wrapper.UniqueName);
            using (var transaction = DataSite.CreateConnection(transactionName))
            {
                using (var command = DataSite.CreateDeleteCommand(DataTableName, GetFilterConditionForId(wrapper.Id, verifyIfInvalid)))
                {
                    commandText = command.CommandText;
                    int resultCount = DatabaseHelper.ExecuteNonQuery(command);
                    // Anything other than exactly one deleted row throws, including zero, which
                    // happens when no matching row exists.
                    switch (resultCount)
                    {
                        case 1:
                            {
                                return;
                            }
                        default:
                            {
                                throw new PELVOVANInternalErrorException(
                                        string.Format(BuiltInText.databaseRemoveObjectB, wrapper.UniqueName, resultCount, commandText));
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Binding of a wrapper property to its database column.
        /// </summary>
        protected class PropertyBindingInformation
        {
            private PropertyInfo _propertyInfo;
            private ColumnAttribute _columnAttribute;
            private DatabaseOperations _databaseOperations;
            private StringLengthAttribute _stringLengthAttribute;

            /// <summary>
            /// The bound wrapper property.
            /// </summary>
            public PropertyInfo PropertyInfo
            {
                get
                {
                    return _propertyInfo;
                }
                set
                {
                    _propertyInfo = value;
                }
            }

            /// <summary>
            /// The column attribute of the wrapper property.
            /// </summary>
            public ColumnAttribute ColumnAttribute
            {
                get
                {
                    return _columnAttribute;
                }
                set
                {
                    _columnAttribute = value;
                }
            }

            /// <summary>
            /// The database operations the column takes part in.
            /// </summary>
            public DatabaseOperations DatabaseOperations
            {
                get
                {
                    return _databaseOperations;
                }
                set
                {
                    _databaseOperations = value;
                }
            }

            /// <summary>
            /// The string length attribute of the wrapper property or <c>null</c>.
            /// </summary>
            public StringLengthAttribute StringLengthAttribute
            {
                get
                {
                    return _stringLengthAttribute;
                }
                set
                {
                    _stringLengthAttribute = value;
                }
            }
        }
    }
}
