namespace PELVOVAN.Internal.Messaging
{
    /// <summary>
    /// Texts of the data table adapters: connection reasons, messages, and the names and values of
    /// the id and validity columns.
    /// </summary>
    internal static class BuiltInText
    {
        internal const string columnNameIdV = "id";
        internal const string columnNameV = "valid";
        internal const string valueV = "1";
        internal const string valueOV = "0";
        internal const string pelvovanNoAlias_WhereClauseV = " WHERE valid = 1";
        internal const string getCountHalfWay2 = "SELECT COUNT(*) FROM {0}";
        internal const string tableSpecificationV = "PELVOVAN_TableSpecification";
        internal const string getAllObjectsOnFrom1 = "Get all objects of type {0}";
        internal const string getIdentifiersOn = "Get the identifiers of {0}";
        internal const string getCountOn = "Count the rows of {0}";
        internal const string getCountOn1 = "Count the rows of: {0}";
        internal const string pelvovanObjectType = "Get object {0} with id {1}";
        internal const string insertObject = "Insert object {0}";
        internal const string insertObjects = "Insert objects of type {0}";
        internal const string removeObject = "Remove object of {0} with id {1}";
        internal const string removeAll = "Remove all objects of type {0}";
        internal const string updateObjectOn = "Update object {0}";
        internal const string databaseReadError = "Reading from the database failed.";
        internal const string databaseDeleteError = "Deleting affected {0} rows instead of one (id {1}).";
        internal const string databaseAddObject = "Adding a row to {0} failed for {1}: {2}";
        internal const string databaseRemoveObject = "Remove object {0}";
        internal const string databaseRemoveObjectB = "Removing {0} affected {1} rows instead of one: {2}";
        internal const string pelvovanInternalErrorOn2 = "Reading a row failed: {0}";
        internal const string updateObjectNothingUpdatedOn3 = "Updating {0} changed no row ({1}): {2}";
        internal const string updateObjectUpdatedInvalidNraOn3 = "Updating {0} changed {1} rows instead of one: {2}";
        internal const string insertObjectInvalidNraOn3 = "Inserting {0} added {1} rows instead of one: {2}";
        internal const string indexObjectsVEInsert = "The object to insert is not valid.";
        internal const string wrapperNotPreparedOnRemove = "The object {0} to remove has no id.";
    }
}
