/*
 * Reads and updates reporting groups stored in one table. Lookups by name go through a private
 * helper that filters on the name and the valid flag and returns at most one group; the two public
 * wrappers choose valid or invalid rows. Other methods run a stored update of a group's unhandled
 * unknown-word count and test whether any group refers to a given topic package. Each row becomes
 * a ReportingGroup through CreateWrapperObject.
 */
using System.Data;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    internal class ReportingGroupAdapter : DataTableAdapterWithInt<ReportingGroup>
    {
        /// <summary>
        /// dataSite defaults to null, so the adapter can be created without an explicit data site;
        /// the value is handed unchanged to the base constructor.
        /// </summary>
        public ReportingGroupAdapter(PELVOVANDataSite dataSite = null)
            : base(dataSite, true)
        {
        }

        /// <summary>
        /// Gets the valid reporting group
        /// </summary>
        /// <param name="name">Name of the reporting group</param>
        /// <returns>Instance of the valid reporting group</returns>
        public ReportingGroup GetReportingGroup(string name)
        {
            return this.GetReportingGroup(name, true);
        }

        /// <summary>
        /// Gets the invalid reporting group
        /// </summary>
        /// <param name="name">Name of the reporting group</param>
        /// <returns>Instance of the invalid reporting group</returns>
        public ReportingGroup GetInvalidReportingGroup(string name)
        {
            return this.GetReportingGroup(name, false);
        }

        /// <summary>
        /// Runs the SqlQueries.UpdateRgUnhadledUwCounts statement with the group id as its only
        /// parameter, inside a connection opened for the call. It returns the number of affected
        /// rows as reported by DatabaseHelper.ExecuteNonQuery.
        /// </summary>
        public int UpdateUnhandledUnknownWordCount(long rgId)
        {
            var updateRowCount = 0;
            using (DataSite.CreateConnection(
                string.Format("ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(Id = {0})", rgId)))
            using (var command = DataSite.CreateCommand(SqlQueries.UpdateRgUnhadledUwCounts,
                                                        new PELVOVANDataSite.
                                                            CommandParameter(
                                                            ReportingGroupDescriptor.
                                                                IdFieldName, rgId)))
            {
                updateRowCount = DatabaseHelper.ExecuteNonQuery(command);
            }

            return updateRowCount;
        }

        /// <summary>
        /// Returns true when at least one group with the given topic package id exists. The select
        /// is capped at one row, so a successful first Read is enough.
        /// </summary>
        internal bool ReferringReportingGroupExists(Guid topicPackageId)
        {
            var message = string.Format(
                "ReportingGroup.ReferringReportingGroupExists({0})",
                topicPackageId.ToString());
            using (DataSite.CreateConnection(message))
            using (var command = DataSite.CreateSelectCommand(
                DataTableName,
                null,
                new PELVOVANDataSite.CommandParameter[]
                                {
                                    new PELVOVANDataSite.CommandParameter(
                                        ReportingGroupDescriptor.TopicPackageIdFieldName,
                                        topicPackageId)
                                },
                null,
                1))
            using (
                IDataReader reader = DatabaseHelper.ExecuteReader(
                    command, CommandBehavior.SingleRow))
            {
                return reader.Read();
            }
        }

        /// <summary>
        /// Maps the current record into a ReportingGroup by column name. Valid stays a string,
        /// Language is converted to SRLanguage, and the three count columns are converted to int.
        /// </summary>
        protected override ReportingGroup CreateWrapperObject(IDataRecord reader)
        {
            var group = new ReportingGroup();
            group.Id = DataSite.DatabaseToManaged<long>(
                reader[ReportingGroupDescriptor.IdFieldName]);
            group.InstallationDate = DataSite.DatabaseToManaged<DateTime>(
                reader[ReportingGroupDescriptor.InstallationDateFieldName]);
            // The valid column is read with SpeechDocumentDescriptor.ValidFieldName, the same name
            // the lookup filter below uses, so both must stay in step.
            group.Valid = DataSite.DatabaseToManaged<string>(
                reader[SpeechDocumentDescriptor.ValidFieldName]);
            group.Guid = DataSite.DatabaseToManaged<Guid>(
                reader[ReportingGroupDescriptor.GuidFieldName]);
            group.Name = DataSite.DatabaseToManaged<string>(
                reader[ReportingGroupDescriptor.NameFieldName]);
            group.Description = DataSite.DatabaseToManaged<string>(
                reader[ReportingGroupDescriptor.DescriptionFieldName]);
            group.Language = DataSite.DatabaseToManaged<Common.SRLanguage>(
                reader[ReportingGroupDescriptor.LanguageFieldName]);
            group.TopicPackageId = DataSite.DatabaseToManaged<Guid>(
                reader[ReportingGroupDescriptor.TopicPackageIdFieldName]);
            group.UnhandledUnknownWordCount = DataSite.DatabaseToManaged<int>(
                reader[ReportingGroupDescriptor.UnhandledUnknownWordCountFieldName]);
            group.ReportingGroupAdaptationChars = DataSite.DatabaseToManaged<int>(
                reader[ReportingGroupDescriptor.ReportingGroupAdaptationCharsFieldName]);
            group.AddedUnknownWordCount = DataSite.DatabaseToManaged<int>(
                reader[ReportingGroupDescriptor.AddedUnknownWordCountFieldName]);

            return group;
        }

        /// <summary>
        /// Looks up the first group with exactly this name whose valid column equals 1 for valid or
        /// 0 for invalid, and returns null when there is none. Both public name lookups end here.
        /// </summary>
        private ReportingGroup GetReportingGroup(string name, bool valid)
        {
            string message = string.Format(
                "ReportingGroup.GetReportingGroup({0})",
                name);
            using (DataSite.CreateConnection(message))
            using (var command = DataSite.CreateSelectCommand(
                DataTableName,
                null,
                new PELVOVANDataSite.CommandParameter[]
                                {
                                    new PELVOVANDataSite.CommandParameter(
                                        ReportingGroupDescriptor.NameFieldName,
                                        name),
                                    new PELVOVANDataSite.CommandParameter(
                                        SpeechDocumentDescriptor.ValidFieldName,
                                        valid ? 1 : 0)
                                },
                null,
                1))
            using (
                IDataReader reader = DatabaseHelper.ExecuteReader(
                    command, CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {
                    return this.CreateWrapperObject(reader);
                }
            }

            return null;
        }
    }
}
