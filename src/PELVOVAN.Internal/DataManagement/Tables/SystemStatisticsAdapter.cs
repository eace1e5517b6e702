/*
 * Keeps one unknown-word count per speech document in the DocumentInformation table, keyed by the
 * document identifier rather than by the row's own Id. GetUnknownWordCount reads the stored value,
 * and SetUnknownWordCount uses that read to choose between inserting a new row and updating the
 * existing one. DeleteUnknownWordCount removes a document's rows, and CreateWrapperObject turns
 * rows into objects for the base class's reads.
 */
using System;
using System.Data;

using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

using CommandParameter = PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter;
using CommandParameterCondition = PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameterCondition;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    internal class SystemStatisticsAdapter : DataTableAdapter<DocumentInformation>
    {
        public SystemStatisticsAdapter(PELVOVANDataSite dataSite = null)
            : base(dataSite)
        { }

        public int GetUnknownWordCount(Guid documentId)
        {
            // -1 is the not-found result, which SetUnknownWordCount relies on to decide whether to
            // insert.
            int result = -1;

            using (var connection = DataSite.CreateConnection("GetUnknownWords: Document " + documentId))
            {
                CommandParameter[] conditions = new CommandParameter[]
                {
                    new CommandParameter(DocumentInformation.SpeechDocumentIdPropertyName, documentId, CommandParameterCondition.Equal)
                };

                // Only the count column is selected and the query is limited to one row, so if
                // several rows share the document identifier, the value from whichever row comes
                // first is returned.
                using (IDbCommand selectCommand = DataSite.CreateSelectCommand(DataTableName, new string[] { DocumentInformation.UnknownWordCountPropertyName }, conditions, null, 1))
                using (IDataReader dr = DatabaseHelper.ExecuteReader(selectCommand, CommandBehavior.SingleRow))
                {
                    if (dr.Read())
                    {
                        result = DataSite.DatabaseToInt(dr.GetValue(0));
                    }
                }
            }

            return result;
        }

        public int SetUnknownWordCount(Guid documentId, int unknown)
        {
            // Never reassigned, so the method returns 0 in every path.
            int result = 0;

            using (var connection = DataSite.CreateConnection("Delete DocumentInformation:" + documentId))
            {
                int wordCount = GetUnknownWordCount(documentId);

                if (wordCount == -1)
                {
                    // No row yet, so one is inserted through InsertObject, which generates an Id
                    // when the new object has none.
                    InsertObject(new DocumentInformation(documentId, unknown));
                }
                else if (unknown != wordCount)
                {
                    // An existing row is updated only when the value differs; with a stored 3 and
                    // an unknown of 3, nothing is written. The update matches by document
                    // identifier, and its affected-row count is not checked.
                    CommandParameter[] values = new CommandParameter[]
                    {
                        new CommandParameter(DocumentInformation.UnknownWordCountPropertyName, unknown, CommandParameterCondition.Equal)
                    };

                    CommandParameter[] conditions = new CommandParameter[]
                    {
                        new CommandParameter(DocumentInformation.SpeechDocumentIdPropertyName, documentId, CommandParameterCondition.Equal)
                    };

                    using (IDbCommand updateCommand = DataSite.CreateUpdateCommand(DataTableName, values, conditions))
                    {
                        DatabaseHelper.ExecuteNonQuery(updateCommand);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes every row for the document and returns how many were removed, or 0 when there
        /// were none.
        /// </summary>
        public int DeleteUnknownWordCount(Guid documentId)
        {
            int rowsRemoved = 0;

            using (var connection = DataSite.CreateConnection("Delete DocumentInformation:" + documentId))
            {
                CommandParameter[] conditions = new CommandParameter[]
                {
                    new CommandParameter(DocumentInformation.SpeechDocumentIdPropertyName, documentId, CommandParameterCondition.Equal)
                };

                using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(DataTableName, conditions))
                {
                    rowsRemoved = DatabaseHelper.ExecuteNonQuery(deleteCommand);
                }
            }

            return rowsRemoved;
        }

        /// <summary>
        /// Reads the row identifier, the speech document identifier and the count by column name,
        /// converting each through DatabaseToManaged.
        /// </summary>
        protected override DocumentInformation CreateWrapperObject(IDataRecord dr)
        {
            DocumentInformation item = new DocumentInformation();
            item.Id = DataSite.DatabaseToManaged<Guid>(dr[UniqueObject.IdentifierPropertyName]);
            item.SpeechDocumentId = DataSite.DatabaseToManaged<Guid>(dr[DocumentInformation.SpeechDocumentIdPropertyName]);
            item.UnknownWordCount = DataSite.DatabaseToManaged<int>(dr[DocumentInformation.UnknownWordCountPropertyName]);
            return item;
        }
    }
}
