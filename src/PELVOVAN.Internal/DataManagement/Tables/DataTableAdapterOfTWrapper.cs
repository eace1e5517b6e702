/*
 * Maps a wrapper type onto one database table and runs its reads, inserts, updates and deletes
 * through the data site's command builders. The constructor takes the table name from the type's
 * TableAttribute. Once per type name, it also reflects over the type's properties into a static
 * cache. For each column, that cache holds the property, its column and string-length attributes,
 * and the operations the column takes part in. GetColumns and GetParameters read the cache to
 * decide which columns a select, insert or update uses, and to validate values before they are
 * sent. Each derived adapter supplies CreateWrapperObject to turn the current result row into an
 * object, and writes check that exactly one row was affected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;

using CommandParameter = PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter;
using CommandParameterCondition = PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameterCondition;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    /// <summary>
    /// An abstract class used for managing tables in the database.
    /// </summary>
    /// <typeparam name="TWrapper">The type of object that this adapter collection handles, which must derive from <see cref="UniqueObject"/>.</typeparam>
    internal abstract partial class DataTableAdapter<TWrapper> : IDataTableAdapter where TWrapper : UniqueObject
    {
        /// <summary>
        /// Being static in a generic class, each closed type DataTableAdapter&lt;TWrapper&gt; gets
        /// its own dictionary and lock, so the outer dictionary holds the entry for
        /// typeof(TWrapper).Name. The inner key is the column name from the property's
        /// ColumnAttribute.
        /// </summary>
        private static ConcurrentDictionary<string, ConcurrentDictionary<string, PropertyBindingInformation>> m_PropTableCache = new ConcurrentDictionary<string, ConcurrentDictionary<string, PropertyBindingInformation>>();
        /// <summary>
        /// Guards both the check-then-populate in the constructor and every read of the cache, so
        /// no reader sees an inner dictionary while it is still being filled.
        /// </summary>
        private static object m_PropTableCacheLock = new object(); 

        /// <summary>
        /// Implemented by each concrete adapter to build one wrapper from the current row of a
        /// reader. GetObjects, GetObject, GetFirst and AddAll call it once per row, so it should
        /// only read the current row; calling Read inside would skip rows.
        /// </summary>
        protected abstract TWrapper CreateWrapperObject(IDataRecord dr);
      

        /// <summary>
        /// The data site may be null here and set later through DataSite, but every data method
        /// dereferences it. First() throws if TWrapper carries no TableAttribute, so such a type
        /// cannot get an adapter.
        /// </summary>
        public DataTableAdapter(PELVOVANDataSite dataSite = null)
        {
            DataSite = dataSite;
            Type t = typeof(TWrapper);
            TableAttribute ta = t.GetCustomAttributes(typeof(TableAttribute), true).First() as TableAttribute;
            SetDataTableName(ta.Name);

            // find the mapped properties
            lock (m_PropTableCacheLock)
            {
                // Only the first adapter constructed for this type name reflects over the
                // properties; later ones find the entry and skip the scan.
                if (!m_PropTableCache.ContainsKey(t.Name))
                {
                    // The empty inner dictionary is published before it is filled, which is why
                    // every reader takes the same lock.
                    m_PropTableCache.TryAdd(t.Name, new ConcurrentDictionary<string, PropertyBindingInformation>());
                    // Includes non-public instance properties, so a private or internal property
                    // with a ColumnAttribute is still mapped.
                    PropertyInfo[] props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty);
                    foreach (PropertyInfo p in props)
                    {
                        DbIgnoreAttribute dbIgnore = p.GetCustomAttributes(typeof(DbIgnoreAttribute), true).FirstOrDefault() as DbIgnoreAttribute;
                        DatabaseOperations dbOps;
                        if (dbIgnore != null)
                        {
                            // The complement of the ignored flags: a property ignored only for
                            // Insert still takes part in every other operation.
                            dbOps = ~dbIgnore.IgnoredOperations;
                        }
                        else
                        {
                            dbOps = DatabaseOperations.All;
                        }
                        StringLengthAttribute stringLength = p.GetCustomAttributes(typeof(StringLengthAttribute), true).FirstOrDefault() as StringLengthAttribute;
                        ColumnAttribute ca = p.GetCustomAttributes(typeof(ColumnAttribute), true).FirstOrDefault() as ColumnAttribute;
                        // Properties without a ColumnAttribute are not stored, so DbIgnore or
                        // StringLength on them has no effect. If two properties name the same
                        // column, TryAdd keeps the first one found.
                        if (ca != null)
                        {
                            PropertyBindingInformation pInfo = new PropertyBindingInformation { ColumnAttribute = ca, PropertyInfo = p, DatabaseOperations = dbOps, StringLengthAttribute = stringLength };
                            m_PropTableCache[t.Name].TryAdd(ca.Name, pInfo);
                        }
                    }
                }
            }
        }
        
        public string DataTableName { get { return m_DataTableName; } }
        private string m_DataTableName;

        private void SetDataTableName(string dataTableName)
        {
            m_DataTableName = dataTableName;
        }

        /// <summary>
        /// Settable so a site can be supplied after construction; a null site makes every data
        /// method below throw when it dereferences it.
        /// </summary>
        public PELVOVANDataSite DataSite { get; set; }

        /// <summary>
        /// The type of item this adapter handles.
        /// </summary>
        public Type ItemType
        {
            get
            {
                return typeof(TWrapper);
            }
        }

        #region IAdapter Members

        /// <summary>
        /// The explicit interface implementations let callers holding only IDataTableAdapter reach
        /// the typed methods below.
        /// </summary>
        UniqueObject IDataTableAdapter.GetObject(Guid id)
        {
            return (UniqueObject)GetObject(id);
        }

        IUniqueObjectCollection IDataTableAdapter.GetObjects()
        {
            return GetObjects();
        }

        #endregion

        /// <summary>
        /// Selects only the columns whose flags include Select, then builds one object per row.
        /// Succeed is reached only after every row has been read, so an exception from the reader
        /// or from CreateWrapperObject leaves the transaction without it.
        /// </summary>
        public UniqueObjectCollection<TWrapper> GetObjects()
        {
            
            UniqueObjectCollection<TWrapper> objects = new UniqueObjectCollection<TWrapper>();

            using (var transaction = DataSite.CreateTransaction("GetObjects:" + typeof(TWrapper).Name, readOnly: false))
            {
                string[] columns = GetColumns(DatabaseOperations.Select);

                using (IDbCommand selectCommand = DataSite.CreateSelectCommand(DataTableName, columns, null, null, -1))
                using (IDataReader dr = DatabaseHelper.ExecuteReader(selectCommand, CommandBehavior.Default))
                {
                    while (dr.Read())
                    {
                        TWrapper wrapperObject = CreateWrapperObject(dr);
                        objects.Add(wrapperObject);
                    }
                }

                transaction.Succeed();
            }
            return objects;
        }

        /// <summary>
        /// Reads just the identifier column of every row and converts each value through
        /// DatabaseToGuid. Any failure, including one in the conversion or in Succeed, is rethrown
        /// as PELVOVANInternalErrorException with the original as inner exception.
        /// </summary>
        public Guid[] GetIdentifiers()
        {
            List<Guid> guidList = new List<Guid>();
            using (var transaction = DataSite.CreateTransaction("GetIdentifiers:" + DataTableName, readOnly: false))
            {
                try
                {
                    using (IDbCommand selectCommand = DataSite.CreateSelectCommand(DataTableName, new string[] { UniqueObject.IdentifierPropertyName }, null, null, -1))
                    using (IDataReader dr = DatabaseHelper.ExecuteReader(selectCommand, CommandBehavior.Default))
                    {
                        while (dr.Read())
                        {
                            object obj = dr.GetValue(0);
                            guidList.Add(DataSite.DatabaseToGuid(obj));
                        }
                    }
                    transaction.Succeed();
                }
                catch (Exception e)
                {
                    throw new PELVOVANInternalErrorException("GetIdentifiers failed", e, true);
                }
            }
            return guidList.ToArray();
        }

        /// <summary>
        /// Get the number of rows in the table.
        /// </summary>
        public int GetCount()
        {
            using (var transaction = DataSite.CreateTransaction("GetCount:" + DataTableName, readOnly: false))
            {
                object result = null;
                string commandText = string.Format("SELECT COUNT(*) FROM {0};", DataTableName);
                using (IDbCommand cmd = DataSite.CreateCommand(commandText))
                using (IDataReader dataReader = DatabaseHelper.ExecuteReader(cmd, CommandBehavior.Default))
                {
                    if (dataReader.Read())
                    {
                        result = dataReader.GetValue(0);
                    }
                }
                transaction.Succeed();
                // When the reader returns no row, result stays null and the count is 0; otherwise
                // the value goes through DatabaseToInt.
                return result == null ? 0 : DataSite.DatabaseToInt(result);
            }               
        }

        /// <summary>
        /// Passes null for the column list and limits the query to one row. Because TWrapper
        /// derives from a class, default(TWrapper) is null, which is what callers get when no row
        /// has the identifier.
        /// </summary>
        public TWrapper GetObject(Guid id)
        {

            using (var connection = DataSite.CreateConnection("GetObject: " + typeof(TWrapper).Name + " id: " + id))
            using (IDbCommand selectCommand = DataSite.CreateSelectCommand(DataTableName, null,
                    new CommandParameter[] { new CommandParameter(UniqueObject.IdentifierPropertyName, id, CommandParameterCondition.Equal) }, null, 1))
            using (IDataReader dr = DatabaseHelper.ExecuteReader(selectCommand, CommandBehavior.SingleRow))
            {
                if (dr.Read())
                {
                    return CreateWrapperObject(dr);
                }
                else
                {
                    return default(TWrapper);
                }
            }
        }

        /// <summary>
        /// Assigns a fresh identifier only when the object has none, so callers can insert with an
        /// identifier of their own. The values come from GetParameters for Insert, which rejects
        /// nulls and bad string lengths before any SQL runs.
        /// </summary>
        public void InsertObject(TWrapper obj)
        {
            bool hasId = obj.HasIdentifier;
            int affectedRows;
            string commandText = string.Empty;

            // get the member property info prior to the try block
            CommandParameter[] parameters;

            // if we don't have an object identifier, then set one now
            //  if the insert fails afterwards, remove the identifier
            try
            {
                if (!hasId)
                {
                    obj.GenerateId();
                }

                using (var connection = DataSite.CreateConnection("InsertObject:" + obj.UniqueName))
                {
                    parameters = GetParameters(obj, DatabaseOperations.Insert);
                    
                    using (IDbCommand insertCommand = DataSite.CreateInsertCommand(DataTableName, parameters))
                    {
                        // Captured before execution so the error messages below can show the SQL
                        // that was run.
                        commandText = insertCommand.CommandText;
                        affectedRows = DatabaseHelper.ExecuteNonQuery(insertCommand);
                    }
                }

            }
            catch (PELVOVANExceptionBase)
            {
                // Exceptions from the product's own hierarchy propagate unchanged, and in this
                // branch an identifier generated above is not reset.
                throw;
            }
            catch (Exception e)
            {
                // Only an identifier generated by this call is cleared; one supplied by the caller
                // stays on the object.
                if (!hasId)
                {
                    // forget the identifier for which we failed an insert
                    obj.ResetId();
                }

                throw new PELVOVANInternalErrorException(
                    string.Format("An error occurred when inserting data into database site table '{0}' for {1}, ExecutedQuery: {2}",
                    DataTableName, obj.UniqueName, commandText), e, true);
            }

            // Checked outside the try, so this exception is not wrapped by the catch above and a
            // generated identifier is kept.
            if (affectedRows != 1)
            {
                string exceptionMessage = string.Format("{0} rows instead of 1 were affected by the insert command for {1}, ExecutedQuery: {2}",
                        affectedRows, obj.UniqueName, commandText);
                throw new PELVOVANInternalErrorException(exceptionMessage);
            }
        }

        /// <summary>
        /// Insert multiple objects into the database.
        /// </summary>
        /// <param name="objects">The objects to insert.</param>
        /// <returns>The number of objects inserted.</returns>
        public int InsertObjects(IEnumerable<TWrapper> objects)
        {
            // Inserts one object at a time through InsertObject inside an outer connection scope.
            // The first failing object throws, so the count is only returned when every object
            // succeeded.
            int objectsInserted;
            using (var connection = DataSite.CreateConnection("Bulk InsertObjects: " + typeof(TWrapper).Name))
            {
                objectsInserted = 0;

                foreach (TWrapper obj in objects)
                {
                    InsertObject(obj);
                    objectsInserted++;
                }
            }
            return objectsInserted;
        }

        /// <summary>
        /// Remove an object from the database, given the object
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        public void RemoveObject(TWrapper obj)
        {
            // The delete is keyed on the identifier, so an object that never got one cannot be
            // matched.
            if (!obj.HasIdentifier)
            {
                throw new PELVOVANInternalErrorException(string.Format("Cannot remove {0} because it has no database Id.", obj.UniqueName));
            }

            using (var connection = DataSite.CreateConnection(string.Format("RemoveObject: ({0})", obj.UniqueName)))
            using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(DataTableName, new CommandParameter[] { new CommandParameter(UniqueObject.IdentifierPropertyName, obj.Id, CommandParameterCondition.Equal) }))
            {
                string commandText = deleteCommand.CommandText; // save in case of error
                int affectedRows = DatabaseHelper.ExecuteNonQuery(deleteCommand);
                // Zero rows (nothing to delete) is an error here, unlike RemoveObject(Guid), which
                // returns false in that case.
                if (affectedRows != 1)
                {
                    throw new PELVOVANInternalErrorException(string.Format("{1} rows instead of 1 were affected by the delete command for {0}, ExecutedQuery: {2}",
                            obj.UniqueName, affectedRows, commandText));
                }
            }
        }
       

        /// <summary>
        /// Remove an object from the database, by its Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>True if the object was removed.</returns>
        public bool RemoveObject(Guid id)
        {
            using (var connection = DataSite.CreateConnection(string.Format("RemoveObject: {0} id: {1}", DataTableName, id)))
            using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(DataTableName, 
                new CommandParameter[] { new CommandParameter(UniqueObject.IdentifierPropertyName, id, CommandParameterCondition.Equal) }))
            {
                int rowsAffected = DatabaseHelper.ExecuteNonQuery(deleteCommand);

                // Separates a missing row from an unexpected match: 0 gives false, 1 gives true,
                // and 2 or more throws.
                switch (rowsAffected)
                {
                    case 0: // the object wasn't in the database
                        return false;

                    case 1: // the object was removed
                        return true;

                    default:
                        throw new PELVOVANInternalErrorException(string.Format("Expected one row affected to be deleted ({0} rows were), with Id: {1}", rowsAffected, id));
                }
            }
        }

        /// <summary>
        /// Passes no conditions to CreateDeleteCommand and returns the affected-row count reported
        /// by the provider.
        /// </summary>
        public int RemoveAll()
        {
            // returns the number of rows affected
            int rowsRemoved = 0;
            using (var connection = DataSite.CreateConnection("RemoveAll: " + typeof(TWrapper).Name))
            using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(DataTableName, null))
            {
                rowsRemoved = DatabaseHelper.ExecuteNonQuery(deleteCommand);
            }
            return rowsRemoved;
        }

        /// <summary>
        /// Only columns whose flags include Update are written, and the row is matched by
        /// identifier. Anything other than exactly one affected row throws after the connection
        /// scope has closed.
        /// </summary>
        public void UpdateObject(TWrapper obj)
        {
            int affectedRows = 0;
            if (!obj.HasIdentifier)
            {
                throw new PELVOVANInternalErrorException(string.Format("Cannot update {0} because it has no database Id.", obj.UniqueName));
            }

            string commandText = null;

            using (var connection = DataSite.CreateConnection(string.Format("UpdateObject: ({0})", obj.UniqueName)))
            {
                CommandParameter[] updateParameters = GetParameters(obj, DatabaseOperations.Update);
                CommandParameter[] conditions = new CommandParameter[] { new CommandParameter(UniqueObject.IdentifierPropertyName, obj.Id, CommandParameterCondition.Equal)};
                using (IDbCommand updateCommand = DataSite.CreateUpdateCommand(DataTableName, updateParameters, conditions))
                {
                    commandText = updateCommand.CommandText;
                    affectedRows = DatabaseHelper.ExecuteNonQuery(updateCommand);
                }
            }
            
            if(affectedRows != 1)
            {
                string exceptionMessage = string.Format("{1} rows instead of 1 were affected by the update command for {0}, ExecutedQuery: {2}",
                            obj.UniqueName, affectedRows, commandText);
                throw new PELVOVANInternalErrorException(exceptionMessage);
            }
        }

        /// <summary>
        /// Returns the StringLength maximum for a mapped column, or 0 when its property has no
        /// StringLength attribute. A column name missing from the cache throws KeyNotFoundException
        /// from the dictionary indexer.
        /// </summary>
        internal int GetStringPropertyMaxLength(string columnName)
        {
            lock (m_PropTableCacheLock)
            {
                PropertyBindingInformation pInfo = m_PropTableCache[typeof(TWrapper).Name][columnName];
                if (pInfo.StringLengthAttribute != null)
                {
                    return pInfo.StringLengthAttribute.MaximumLength;
                }
                return 0;
            }
        }

        #region protected

        /// <summary>
        /// HasFlag keeps a column when its allowed operations contain every bit of dbOps. For
        /// example, a property with DbIgnore for Insert holds All minus Insert, so it appears for
        /// Select and Update but not for Insert. Column order follows the dictionary's enumeration,
        /// which is not defined.
        /// </summary>
        protected string[] GetColumns(DatabaseOperations dbOps)
        {
            lock (m_PropTableCacheLock)
            {
                return m_PropTableCache[typeof(TWrapper).Name]
                    .Where(kvp => kvp.Value.DatabaseOperations.HasFlag(dbOps))
                    .Select(kvp => kvp.Key).ToArray();
            }
        }
        
        /// <summary>
        /// Builds one Equal parameter per column allowed for dbOps, reading each value from obj by
        /// reflection. The nested GetColumns call takes the same lock again, which Monitor allows
        /// on the same thread.
        /// </summary>
        protected CommandParameter[] GetParameters(TWrapper obj, DatabaseOperations dbOps)
        {
            lock (m_PropTableCacheLock)
            {
                List<CommandParameter> parameters = new List<CommandParameter>();
                string[] columns = GetColumns(dbOps);
                foreach (string column in columns)
                {
                    PropertyBindingInformation pInfo = m_PropTableCache[typeof(TWrapper).Name][column];
                    object val = pInfo.PropertyInfo.GetValue(obj, null);
                    // A null is rejected before any command is built when the ColumnAttribute has
                    // CanBeNull false.
                    if (val == null && !pInfo.ColumnAttribute.CanBeNull)
                    {
                        throw new PELVOVANInvalidPropertyValueException(
                            string.Format("Null value for property '{0}' which is marked as not allowing nulls, in table: {1}, column: {2}.", 
                                pInfo.PropertyInfo.Name,
                                DataTableName, 
                                pInfo.ColumnAttribute.Name),
                            pInfo.PropertyInfo,
                            obj,
                            null);
                    }
                    // Length validation applies only to non-null values; a null that passed the
                    // check above is sent as is.
                    if (pInfo.StringLengthAttribute != null && val != null && !pInfo.StringLengthAttribute.IsValid(val))
                    {
                        throw new PELVOVANInvalidPropertyValueException(
                            string.Format("Bad value for property {0}, in table {1}, column: {2}, failed validation with value: {3}, length: {4} and constraints: Min: {5}, Max: {6}.",
                                pInfo.PropertyInfo.Name, DataTableName, pInfo.ColumnAttribute.Name, val, ((string)val).Length, pInfo.StringLengthAttribute.MinimumLength, pInfo.StringLengthAttribute.MaximumLength),
                            pInfo.PropertyInfo,
                            obj,
                            null);
                    }
                    parameters.Add(new CommandParameter(column, val, CommandParameterCondition.Equal));
                }
                return parameters.ToArray();
            }
        }

        /// <summary>
        /// The command is disposed when this returns, but the reader goes to the caller, who must
        /// dispose it; GetFirst and AddAll do so with using.
        /// </summary>
        protected IDataReader CreateQuery(CommandParameter[] parameters, string[] orderBys, int topX)
        {
            using (IDbCommand statement = DataSite.CreateSelectCommand(DataTableName, null, parameters, orderBys, topX))
            {
                return DatabaseHelper.ExecuteReader(statement, CommandBehavior.Default);
            }
        }

        protected TWrapper GetFirst(CommandParameter[] parameters, string[] orderBys)
        {
            using (IDataReader dr = CreateQuery(parameters, orderBys, 1))
            {
                if (dr.Read())
                {
                    return CreateWrapperObject(dr);
                } 
                else
                {
                    return default(TWrapper);
                }
            }
        }

        /// <summary>
        /// Appends rows to collection and returns how many were added. The loop only stops early
        /// when the count reaches topX. With topX of 0 or -1 the count never equals it, so every
        /// row the reader yields is added. With topX 5 and 8 rows in the reader, it stops after the
        /// fifth.
        /// </summary>
        protected int AddAll(UniqueObjectCollection<TWrapper> collection, CommandParameter[] parameters, string[] orderBys, int topX)
        {
            int added = 0;
            using (IDataReader dr = CreateQuery(parameters, orderBys, topX))
            {
                while (dr.Read())
                {
                    TWrapper wrapperObject = CreateWrapperObject(dr);
                    collection.Add(wrapperObject);
                    added++;
                    if (added == topX)
                    {
                        break;
                    }
                }
            }
            return added;
        }

        #endregion

       

        /// <summary>
        /// One cached mapping per column: the property to read values from, the column attribute
        /// for name and nullability, the operations the column takes part in, and an optional
        /// length constraint.
        /// </summary>
        protected class PropertyBindingInformation
        {
            public PropertyInfo PropertyInfo { get; set; }
            public ColumnAttribute ColumnAttribute { get; set; }
            public DatabaseOperations DatabaseOperations { get; set; }
            public StringLengthAttribute StringLengthAttribute { get; set; }

        }

        
    }
}
