// Stand-in for the hidden strings of the data table adapters (BuiltInText): each member returns its own key as text (no table, no decoder).
namespace PELVOVAN.Internal.Messaging
{
    /// <summary>
    /// Hidden strings of the data table adapters (BuiltInText); each returns its key.
    /// </summary>
    internal static class BuiltInText
    {
        internal static string columnNameIdV => nameof(columnNameIdV);
        internal static string columnNameV => nameof(columnNameV);
        internal static string databaseAddObject => nameof(databaseAddObject);
        internal static string databaseDeleteError => nameof(databaseDeleteError);
        internal static string databaseReadError => nameof(databaseReadError);
        internal static string databaseRemoveObject => nameof(databaseRemoveObject);
        internal static string databaseRemoveObjectB => nameof(databaseRemoveObjectB);
        internal static string getAllObjectsOnFrom1 => nameof(getAllObjectsOnFrom1);
        internal static string getCountHalfWay2 => nameof(getCountHalfWay2);
        internal static string getCountOn => nameof(getCountOn);
        internal static string getCountOn1 => nameof(getCountOn1);
        internal static string getIdentifiersOn => nameof(getIdentifiersOn);
        internal static string indexObjectsVEInsert => nameof(indexObjectsVEInsert);
        internal static string insertObject => nameof(insertObject);
        internal static string insertObjectInvalidNraOn3 => nameof(insertObjectInvalidNraOn3);
        internal static string insertObjects => nameof(insertObjects);
        internal static string pelvovanInternalErrorOn2 => nameof(pelvovanInternalErrorOn2);
        internal static string pelvovanNoAlias_WhereClauseV => nameof(pelvovanNoAlias_WhereClauseV);
        internal static string pelvovanObjectType => nameof(pelvovanObjectType);
        internal static string removeAll => nameof(removeAll);
        internal static string removeObject => nameof(removeObject);
        internal static string tableSpecificationV => nameof(tableSpecificationV);
        internal static string updateObjectNothingUpdatedOn3 => nameof(updateObjectNothingUpdatedOn3);
        internal static string updateObjectOn => nameof(updateObjectOn);
        internal static string updateObjectUpdatedInvalidNraOn3 => nameof(updateObjectUpdatedInvalidNraOn3);
        internal static string valueOV => nameof(valueOV);
        internal static string valueV => nameof(valueV);
        internal static string wrapperNotPreparedOnRemove => nameof(wrapperNotPreparedOnRemove);
    }
}
