using System.Collections.Generic;

/// <summary>
/// A list of records, such as the rows of a query result.
/// </summary>
class RecordList<T> : List<T>
{
}
