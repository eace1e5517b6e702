using System.Linq;
using PELVOVAN.Internal.DataManagement.Collections;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    /// <summary>
    /// Class for retrieving instances of <see cref="UnknownWord"/> from the UnknownWords
    /// table in the database.
    /// </summary>
    internal class UnknownWordAdapter
        : DataTableAdapterWithInt<PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord>
    {
        /// <summary>
        /// With false, list queries on this table are not set to return an empty list on error.
        /// </summary>
        public UnknownWordAdapter( PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite dataSite )
            : base( dataSite, false )
        {
        }

        /// <summary>
        /// Method for getting all unknown words for a specific reporting group.
        /// </summary>
        /// <param name="reportingGroup">
        /// Informatino about the application and language including the
        /// identifier of that group.
        /// </param>
        /// <returns>
        /// Collection of unknown words.
        /// </returns>
        public UnknownWordCollection GetUnknownWords(
            SharedClasses.ReportingGroup reportingGroup )
        {
            // Reads reportingGroup.Name and Id, so a null group throws before any connection
            // opens.
            var connectionMessage
                = string.Format(
                    RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWords,
                    reportingGroup.Name );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // Calls the id overload, which opens a nested connection scope inside this one.
                return this.GetUnknownWords( reportingGroup.Id );
            }
        }

        /// <summary>
        /// Gets all the unknown words for a specific reporting group.
        /// </summary>
        /// <param name="reportingGroupId">
        /// Objects which tells what application and language the words
        /// belong.
        /// </param>
        /// <returns>
        /// Collection of unknown words.
        /// </returns>
        public UnknownWordCollection GetUnknownWords(
            long reportingGroupId )
        {
            var connectionMessage
                = string.Format(
                    RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWordsById,
                    reportingGroupId.ToString() );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                var result = new UnknownWordCollection();

                // Only rows marked valid are returned, whatever their status.
                var commandParameters = new[]
                {
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.ReportingGroupId,
                        reportingGroupId ),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Valid,
                        PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.DATABASE_ROW_VALID)
                };

                AddAll( result, commandParameters );
                return result;
            }
        }

        /// <summary>
        /// Finds an existing unknown word from a reporting group and grapheme. Also
        /// includes which state the unknown word has. Since an unknown word may come
        /// in several status states the returned unknown word may be different depending
        /// on the status state specified in the argument.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group to search the unknown words in.
        /// </param>
        /// <param name="grapheme">
        /// The grapheme to identify the unknown word.
        /// </param>
        /// <param name="unknownWordStatus">
        /// The status state in which the existing unknown word should be in.
        /// </param>
        /// <returns>
        /// The unknown word. Otherwise null if no unknown word as such exists in the
        /// database.
        /// </returns>
        public SharedClasses.UnknownWord GetUnknownWord(
            long reportingGroupId,
            string grapheme,
            SharedClasses.UnknownWordStatus unknownWordStatus )
        {
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWord, reportingGroupId.ToString(), grapheme, unknownWordStatus );

            // The captured copy is used both in the query and in the in-memory match below.
            var localGrapheme = grapheme;

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                var result = new UnknownWordCollection();
                // Filters on grapheme, group, status and validity; the result should hold at most
                // one row.
                var commandParameters = new[]
                {
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Grapheme,
                        localGrapheme ),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.ReportingGroupId,
                        reportingGroupId ),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Status,
                        unknownWordStatus ),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Valid,
                        PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.DATABASE_ROW_VALID)
                };

                AddAll( result, commandParameters );

                // More than one match throws, listing each duplicate's id and grapheme, instead of
                // picking one.
                this.CheckAndThrowExceptionIfTooManyExist( result, localGrapheme );

                // After the check above there is at most one row; this also drops a row the
                // database matched but whose grapheme differs under ordinal equality, for example
                // by letter case under a case-insensitive collation.
                var item
                    = result.FirstOrDefault<SharedClasses.UnknownWord>( x => x.Grapheme.Equals( localGrapheme ) );

                return item;
            }
        }

        /// <summary>
        /// Finds an existing unknown word from a reporting group and grapheme. Searches
        /// for a unknown word in any status state.
        ///
        /// NOTE: If there are several possibilities to pick an unknown word in this
        /// search, for example if it is found in the modification table and as new then
        /// no specific one will be returned. It will be random which one gets returned as
        /// there are no order by in the query.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group to search the unknown words in.
        /// </param>
        /// <param name="grapheme">
        /// The grapheme to identify the unknown word.
        /// </param>
        /// <returns>
        /// The unknown word. Otherwise null if no unknown word as such exists in the
        /// database.
        /// </returns>
        public SharedClasses.UnknownWord GetUnknownWord(
            long reportingGroupId,
            string grapheme )
        {
            var localGrapheme = grapheme;
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWord2, reportingGroupId.ToString(), localGrapheme );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                var result = new UnknownWordCollection();
                // No status filter here, so one grapheme in two statuses counts as duplicates and
                // throws in the check below.
                var commandParameters = new[]
                {
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Grapheme,
                        localGrapheme ),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.ReportingGroupId,
                        reportingGroupId ),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Valid,
                        PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.DATABASE_ROW_VALID)
                };

                AddAll( result, commandParameters );

                // Throws when the grapheme exists in more than one valid row of this group,
                // including rows with different statuses.
                this.CheckAndThrowExceptionIfTooManyExist( result, localGrapheme );

                var item
                    = result.FirstOrDefault<SharedClasses.UnknownWord>( x => x.Grapheme.Equals( localGrapheme ) );

                return item;
            }
        }

        /// <summary>
        /// Gets the unknown words.
        /// </summary>
        /// <param name="unknownWordStatus">
        /// The unknownword status to filter the list.
        /// </param>
        /// <param name="reportingGroupId">
        /// The reporting group to filter the list. Provide  0 to get all
        /// reporting groups.
        /// </param>
        /// <param name="count">
        /// The maximum amount of unknownwords to retrieve. Use -1 to retrieve
        /// all unknown words.
        /// </param>
        /// <returns>
        /// A collection of unknown words filtered by status and reporting group.
        /// </returns>
        public UnknownWordCollection GetUnknownWords(
            SharedClasses.UnknownWordStatus unknownWordStatus,
            long reportingGroupId,
            int count )
        {
            // True when reportingGroupId equals NotInitializedId, which is when the group filter
            // is left out, despite the variable name; the documented value for all groups is 0.
            var filterByReportingGroup
                = reportingGroupId.Equals(
                    PELVOVAN.Internal.DataManagement.Core.UniqueObject<long>.NotInitializedId );

            var connectionMessage
                = filterByReportingGroup
                    ? string.Format(
                        RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWords2,
                        unknownWordStatus )
                    : string.Format(
                        RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWords3,
                        unknownWordStatus,
                        reportingGroupId );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                var result = new UnknownWordCollection();
                PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter[] commandParameters;
                if ( filterByReportingGroup )
                {
                    commandParameters = new[]
                    {
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SharedClasses.UnknownWord.Columns.Status,
                            unknownWordStatus ),
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SharedClasses.UnknownWord.Columns.Valid,
                            PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.DATABASE_ROW_VALID)
                    };
                }
                else
                {
                    // Used for any real group id: group, status and validity all filter.
                    commandParameters = new[]
                    {
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SharedClasses.UnknownWord.Columns.ReportingGroupId,
                            reportingGroupId ),
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SharedClasses.UnknownWord.Columns.Status,
                            unknownWordStatus ),
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SharedClasses.UnknownWord.Columns.Valid,
                            PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.DATABASE_ROW_VALID)
                    };
                }

                // Results are ordered by ReportingGroupId and capped at count; -1 means no cap.
                AddAll(
                    result,
                    commandParameters,
                    new[] { SharedClasses.UnknownWord.Columns.ReportingGroupId },
                    count );

                return result;
            }
        }

        /// <summary>
        /// Get the unknown words that are considered new.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group identifier where the unknown words belong.
        /// </param>
        /// <param name="unknownWordsPageSize">
        /// The amount of unknown words to fetch.
        /// </param>
        /// <returns>
        /// A collection of unknown words that are defined as
        /// new unknown words.
        /// </returns>
        public UnknownWordCollection GetUnknownWordsToAdd(
            long reportingGroupId,
            int unknownWordsPageSize )
        {
            // The page size parameter caps the number of rows fetched.
            var checkForExistingWordsCountConnectionMessage
                = string.Format(
                    RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWordsToAdd,
                    reportingGroupId );

            // The group id and the numeric AutoStatus value are formatted straight into the SQL
            // text, not passed as parameters.
            var commandText = string.Format(
                RS.Resources.Dal.UnknownWordsGetUnknownWordsToAdd,
                reportingGroupId,
                (int)SharedClasses.UnknownWordStatus.AutoStatus );

            using ( this.DataSite.CreateConnection( checkForExistingWordsCountConnectionMessage ) )
            {
                var result = new UnknownWordCollection();

                this.AddAll( result, commandText, unknownWordsPageSize );

                return result;
            }
        }

        /// <summary>
        /// Gets unknown words with the following requirements:
        /// 1. Status is AutoStatus
        /// 2. PhoneticTranscriptions is empty string
        /// Caller can optionally also filter by reporting group id.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group identifier.
        /// </param>
        /// <returns>
        /// A collection of unknown words or empty collection if nothing matches.
        /// </returns>
        public UnknownWordCollection GetUnknownWordsForPhoneticTranscription(
            long reportingGroupId )
        {
            string commandText;
            // Only ids above NotInitializedId filter by group; zero or negative use the query
            // without a group.
            if ( reportingGroupId > PELVOVAN.Internal.DataManagement.Core.UniqueObject<long>.NotInitializedId )
            {
                // The literal 3 and the numeric status fill placeholders in the stored command
                // text; their order must match that text.
                commandText = string.Format(
                    RS.Resources.Dal.UnknownWordsGetUnknownWordsForPhoneticTranscription,
                    reportingGroupId,
                    3,
                    (int)SharedClasses.UnknownWordStatus.AutoStatus );
            }
            else
            {
                commandText = string.Format(
                    RS.Resources.Dal.UnknownWordsGetUnknownWordsForPhoneticTranscriptionalt,
                    3,
                    (int)SharedClasses.UnknownWordStatus.AutoStatus );
            }

            using ( this.DataSite.CreateConnection( RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWordsForPhoneticTranscription ) )
            {
                var result = new UnknownWordCollection();

                this.AddAll( result, commandText, -1 );

                return result;
            }
        }

        /// <summary>
        /// Gets number of unknown words with the following requirements:
        /// 1. Status is AutoStatus
        /// 2. PhoneticTranscriptions is empty string.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group identifier.
        /// </param>
        /// <returns>
        /// A number of matches.
        /// </returns>
        public int GetUnknownWordCountForPhoneticTranscription( long reportingGroupId )
        {
            using ( this.DataSite.CreateConnection( RS.Resources.Dal.DebugConnectionUnknownWordsGetCountUnknownWordsForPhoneticTranscription ) )
            {
                // Unlike the list method, there is no fallback for a missing group; the id is
                // always formatted into the query.
                var commandText = string.Format(
                    RS.Resources.Dal.UnknownWordsGetCountUnknownWordsForPhoneticTranscription,
                    reportingGroupId,
                    (int)SharedClasses.UnknownWordStatus.AutoStatus );

                var result = this.GetCount( commandText );

                return result;
            }
        }

        /// <summary>
        /// Gets the number of unknownwords that have the status AutoStatus.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group to include, or 0 to search in all reporting groups.
        /// </param>
        /// <returns>
        /// The number of unknown words.
        /// </returns>
        public int GetCountOfUnknownWordsToAdd( long reportingGroupId )
        {
            // The debug text shows the table name, not the reporting group.
            var connectionMessage
                = string.Format(
                    RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWordsCount,
                    this.DataTableName );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                var commandText
                    = string.Format(
                        RS.Resources.Dal.UnknownWordsGetTotalNumberOfWords,
                        this.DataTableName,
                        (int)SharedClasses.UnknownWordStatus.AutoStatus );

                // The group clause is appended to the base query text, so the base text must end
                // where a further condition can follow.
                if ( reportingGroupId > PELVOVAN.Internal.DataManagement.Core.UniqueObject<long>.NotInitializedId )
                {
                    commandText
                        += string.Format(
                            RS.Resources.Dal.UnknownWordsGetCountUnknownWordsWithReportingGroup,
                            reportingGroupId );
                }

                // Stays null when the reader returns no row, which gives a count of 0.
                object itemCount = null;

                using ( var dbCommand = this.DataSite.CreateCommand( commandText ) )
                {
                    using ( var dbReader = PELVOVAN.Internal.Core.Helpers.DatabaseHelper.ExecuteReader( dbCommand, System.Data.CommandBehavior.Default ) )
                    {
                        if ( dbReader.Read() )
                        {
                            itemCount = dbReader.GetValue( 0 );
                        }
                    }
                }

                // DatabaseToInt converts whatever scalar type the database returns for the count.
                return itemCount == null ? 0 : this.DataSite.DatabaseToInt( itemCount );
            }
        }

        /// <summary>
        /// Gets unknown words with the following requirements:
        /// 1. Status is AutoStatus
        /// 2. SpokenForms is empty.
        /// Caller can optionally also filter by reporting group id.
        /// </summary>
        /// <param name="reportingGroupId">
        /// The reporting group identifier.
        /// </param>
        /// <returns>
        /// A collection of unknown words or empty collection if nothing matches.
        /// </returns>
        public UnknownWordCollection GetUnknownWordsForAppLexGeneration( long reportingGroupId )
        {
            string commandText;
            // As with phonetic transcription, ids at or below NotInitializedId query all groups.
            if ( reportingGroupId > PELVOVAN.Internal.DataManagement.Core.UniqueObject<long>.NotInitializedId )
            {
                commandText = string.Format(
                    RS.Resources.Dal.UnknownWordsGetUnknownWordsForAppLexGeneration,
                    reportingGroupId,
                    3,
                    (int)SharedClasses.UnknownWordStatus.AutoStatus );
            }
            else
            {
                commandText = string.Format(
                    RS.Resources.Dal.UnknownWordsGetUnknownWordsForAppLexGenerationalt,
                    3,
                    (int)SharedClasses.UnknownWordStatus.AutoStatus );
            }

            using ( this.DataSite.CreateConnection( RS.Resources.Dal.DebugConnectionUnknownWordsGetUnknownWordsForAppLexGeneration ) )
            {
                var result = new UnknownWordCollection();

                this.AddAll( result, commandText, -1 );

                return result;
            }
        }

        /// <summary>
        /// Updates the status in the database with the object properties.
        /// This method takes an object as argument meaning it can only be used to update
        /// an unknown word that does exist in the table.
        /// </summary>
        /// <param name="unknownWord">
        /// The unknown word to update.
        /// </param>
        /// <exception cref="PELVOVANObjectDoesNotExistInDatabaseException">
        /// If the unknown word does not exist.
        /// </exception>
        public void UpdateStatus(
            SharedClasses.UnknownWord unknownWord )
        {
            // Writes the word's own Status back, so it only changes the database if the object was
            // changed in memory first.
            this.UpdateStatus(
                unknownWord,
                unknownWord.Status );
        }

        /// <summary>
        /// Updates the status in the database with a new status.
        /// This method takes an object as argument meaning it can only be used to update
        /// an unknown word that does exist in the table.
        /// </summary>
        /// <param name="unknownWord">
        /// The unknown word to update.
        /// </param>
        /// <param name="unknownWordStatus">
        /// The new unknown word status.
        /// </param>
        /// <exception cref="PELVOVANObjectDoesNotExistInDatabaseException">
        /// If the unknown word does not exist.
        /// </exception>
        public int UpdateStatus(
            SharedClasses.UnknownWord unknownWord,
            SharedClasses.UnknownWordStatus unknownWordStatus )
        {
            // Returns 0 when no valid row has this id; the exception documented above is not
            // raised here.
            var rowsAffected = 0;

            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionUnknownWordUpdateStatus, unknownWord.Grapheme, unknownWordStatus );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // Every status write also stamps LastStatusChange with the current UTC time, even
                // when the status is the same.
                var columnsToUpdateWithNewValues
                    = new[]
                        {
                            new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                                SharedClasses.UnknownWord.Columns.Status,
                                unknownWordStatus),
                            new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                                SharedClasses.UnknownWord.Columns.LastStatusChange,
                                System.DateTime.UtcNow)
                        };

                // The update targets the row by id and validity only; the grapheme and group on
                // the object are not checked.
                var updateFilter = new[]
                {
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Id,
                        unknownWord.Id),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.UnknownWord.Columns.Valid,
                        PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.DATABASE_ROW_VALID)
                };

                using ( var dbSqlCommand = this.DataSite.CreateUpdateCommand(
                    this.DataTableName,
                    columnsToUpdateWithNewValues,
                    updateFilter ) )
                {
                    rowsAffected
                        = PELVOVAN.Internal.Core.Helpers.DatabaseHelper.ExecuteNonQuery(
                            dbSqlCommand );
                }
            }

            return rowsAffected;
        }

        /// <summary>
        /// Constructs an instance of <see cref="UnknownWord"/> from an
        /// <see cref="IDataRecord"/>.
        /// <seealso cref="DataTableAdapterWithInt{T}.CreateWrapperObject(IDataRecord)" />
        /// </summary>
        protected override PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord
            CreateWrapperObject( System.Data.IDataRecord dataRecord )
        {
            var result = new PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord();

            // The stored DateTime values are read back as the database returns them; the UTC stamp
            // written above is not converted here.
            result.Id = DataSite.DatabaseToManaged<long>( dataRecord[ SharedClasses.UnknownWord.Columns.Id ] );
            result.Valid = DataSite.DatabaseToManaged<string>( dataRecord[ SharedClasses.UnknownWord.Columns.Valid ] );
            result.Grapheme = DataSite.DatabaseToManaged<string>( dataRecord[ SharedClasses.UnknownWord.Columns.Grapheme ] );
            result.DetectedGrapheme = DataSite.DatabaseToManaged<string>( dataRecord[ SharedClasses.UnknownWord.Columns.DetectedGrapheme ] );
            result.ReportingGroupId = DataSite.DatabaseToManaged<long>( dataRecord[ SharedClasses.UnknownWord.Columns.ReportingGroupId ] );
            // Count is read as a 32-bit int, unlike Id and ReportingGroupId, which are long.
            result.Count = DataSite.DatabaseToManaged<int>( dataRecord[ SharedClasses.UnknownWord.Columns.Count ] );
            result.Status = DataSite.DatabaseToManaged<SharedClasses.UnknownWordStatus>( dataRecord[ SharedClasses.UnknownWord.Columns.Status ] );
            result.SpokenForms = DataSite.DatabaseToManaged<string>( dataRecord[ SharedClasses.UnknownWord.Columns.SpokenForms ] );
            result.PhoneticTranscriptions = DataSite.DatabaseToManaged<string>( dataRecord[ SharedClasses.UnknownWord.Columns.PhoneticTranscriptions ] );
            result.LastTimeDetected = DataSite.DatabaseToManaged<System.DateTime>( dataRecord[ SharedClasses.UnknownWord.Columns.LastTimeDetected ] );
            result.LastStatusChange = DataSite.DatabaseToManaged<System.DateTime>( dataRecord[ SharedClasses.UnknownWord.Columns.LastStatusChange ] );
            return result;
        }

        /// <summary>
        /// Private method to determine if we found more than one item (which is technically not
        /// wanted).
        /// </summary>
        /// <param name="result">
        /// The collection to go through.
        /// </param>
        /// <param name="localGrapheme">
        /// The grapheme text to include and the exception if one is thrown.
        /// </param>
        /// <exception cref="PELVOVANInternalErrorException">
        /// If to many was found by the query. If so RS will stop anyway.
        /// </exception>
        private void CheckAndThrowExceptionIfTooManyExist(
            System.Collections.Generic.List<PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord>
                result,
            string localGrapheme )
        {
            // Zero or one match passes; two or more throw.
            if ( result.Count > 1 )
            {
                var debugText = string.Format(
                    RS.Resources.Dal.ExceptionUnknownWordsDuplicatesFoundSelectWordWithGrapheme,
                    localGrapheme,
                    result.Count );

                // Every duplicate is appended to the message, so its length grows with the number
                // of matches.
                foreach ( var unknownWord in result )
                {
                    debugText
                        += string.Format(
                            RS.Resources.Dal.ExceptionUnknownWordsDuplicatesFoundInformationAboutObject,
                            unknownWord.Id,
                            unknownWord.Grapheme );
                }

                throw new PELVOVAN.Internal.Common.Exceptions.PELVOVANInternalErrorException( debugText );
            }
        }
    }
}
