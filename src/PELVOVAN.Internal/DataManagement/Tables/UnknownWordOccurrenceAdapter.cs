/*
 * Reads and deletes stored occurrences of one unknown word, selecting rows by the unknown-word id.
 * Each public method runs inside a connection from DataSite.CreateConnection, labeled with a
 * context string that includes the id, and the using block disposes it once the method returns.
 * CreateWrapperObject turns one database record into an UnknownWordOccurrence.
 */
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Core.Helpers;
using System;
using System.Data;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    internal class UnknownWordOccurrenceAdapter : DataTableAdapterWithInt<UnknownWordOccurrence>
    {
        public UnknownWordOccurrenceAdapter(PELVOVANDataSite dataSite) : base(dataSite, false)
        {
        }

        public UnknownWordOccurrenceCollection GetOccurrencesOfUnknownWord(long unknownWordId)
        {
            string connectionContext = string.Format(
                p.ku(1367538500),
                unknownWordId);

            UnknownWordOccurrenceCollection occurrences;

            using (DataSite.CreateConnection(connectionContext))
            {
                occurrences = new UnknownWordOccurrenceCollection();

                // The only filter is an Equal match on the column that CreateWrapperObject reads
                // into UnknownWordId, so only that word's occurrences are selected.
                var parameters = new[]
                {
                    new PELVOVANDataSite.CommandParameter(p.ku(1367538454),
                        unknownWordId,
                        PELVOVANDataSite.CommandParameterCondition.Equal),
                };

                AddAll(occurrences, parameters, null, -1);

                var result = occurrences;

                // The collection is filled before the using block ends, so the caller gets the
                // rows after the connection is disposed.
                return result;
            }
        }

        public int RemoveOccurrences(long unknownWordId)
        {
            string connectionContext = string.Format(
                p.ku(1367538434),
                unknownWordId);

            using (DataSite.CreateConnection(connectionContext))
            {
                // Uses the same Equal filter as the lookup, so the delete removes exactly the rows
                // that GetOccurrencesOfUnknownWord would return.
                var parameters = new[]
                {
                    new PELVOVANDataSite.CommandParameter(p.ku(1367538454),
                        unknownWordId,
                        PELVOVANDataSite.CommandParameterCondition.Equal),
                };

                IDbCommand command = DataSite.CreateDeleteCommand(DataTableName, parameters);

                using (command)
                {
                    // The affected-row count is returned to the caller as the number of
                    // occurrences removed.
                    int affectedRows = DatabaseHelper.ExecuteNonQuery(command);

                    return affectedRows;
                }
            }
        }

        /// <summary>
        /// Each column is converted by DataSite.DatabaseToManaged to its property's type: long ids,
        /// a string Valid flag, a Guid document id and an int text position.
        /// </summary>
        protected override UnknownWordOccurrence CreateWrapperObject(IDataRecord record)
        {
            var occurrence = new UnknownWordOccurrence();

            occurrence.Id = DataSite.DatabaseToManaged<long>(record[p.ku(1367469819)]);
            occurrence.Valid = DataSite.DatabaseToManaged<string>(record[p.ku(1367542997)]);
            occurrence.UnknownWordId = DataSite.DatabaseToManaged<long>(record[p.ku(1367538454)]);
            occurrence.UserId = DataSite.DatabaseToManaged<long>(record[p.ku(1367543186)]);
            occurrence.SpeechDocumentId = DataSite.DatabaseToManaged<Guid>(record[p.ku(1367538637)]);
            occurrence.TextSurrounding = DataSite.DatabaseToManaged<string>(record[p.ku(1367538676)]);
            occurrence.TextPosition = DataSite.DatabaseToManaged<int>(record[p.ku(1367538658)]);

            return occurrence;
        }
    }
}
