/*
 * Reads text block rows from the database as TextBlock objects, either a single one by name and
 * language or all of them for a language. Each lookup formats a debug message, builds an array of
 * column and value filter parameters, and opens a connection scope on the shared data site. It
 * then passes the filters to inherited query helpers. Those helpers turn each returned row into an
 * object through CreateWrapperObject, which is the one place in this class that reads columns.
 */
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    /// <summary>
    /// Class for retrieving instances of <see cref="TextBlock"/> from the
    /// TextBlocks table in the database.
    /// </summary>
    internal class TextBlockAdapter
        : DataTableAdapterWithInt<PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock>
    {
        /// <summary>
        /// Passes true as the second base constructor argument, where the other adapters in this
        /// document pass false. What that flag changes is decided in the base class.
        /// </summary>
        public TextBlockAdapter(
            PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite dataSite )
            : base( dataSite, true )
        {
        }

        #region FOR APP-LANG

        /// <summary>
        /// Selects the temporary TextBlock with name and language.
        /// </summary>
        /// <param name="language">
        /// The language of the temporary file.
        /// </param>
        /// <param name="name">
        /// The name of the file, ex AddresssBook.Januar
        /// </param>
        /// <returns>
        /// Returns the wordlist tempfile requested.
        /// </returns>
        internal PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock GetTextBlock(
            PELVOVAN.Internal.Common.SRLanguage language,
            string name )
        {
            // The name is used only in the message handed to CreateConnection below; it does not
            // shape the query text itself.
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionTextBlockGetTextBlock, name );

            // Two filters, one on the name column and one on the language column, are handed
            // together to GetFirst. The language is passed as the enum value rather than as a
            // string.
            var commandParameters = new[]
                {
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.TextBlock.Columns.Name,
                        name),
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        SharedClasses.TextBlock.Columns.Language,
                        language)
                };

            // The filters are built before the connection scope opens, so the scope covers only
            // the query. The using block disposes the scope as the method returns.
            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // Only one TextBlock comes back; further rows sharing this name and language are
                // not reported to the caller.
                var result = this.GetFirst( commandParameters );
                return result;
            }
        }

        /// <summary>
        /// Gets the temporary text blocks.
        /// </summary>
        /// <param name="language">
        /// The language of the temporary file.
        /// </param>
        /// <returns>
        /// Returns all the wordlist temporary files for the language
        /// requested.
        /// </returns>
        internal PELVOVAN.Internal.DataManagement.Collections.TextBlockCollection GetTextBlocks(
            PELVOVAN.Internal.Common.SRLanguage language )
        {
            // Unknown acts as a wildcard. Every text block is returned through GetObjects, with no
            // language filter, and no connection scope or debug message is opened here.
            if ( language == PELVOVAN.Internal.Common.SRLanguage.Unknown )
            {
                return new PELVOVAN.Internal.DataManagement.Collections.TextBlockCollection(
                    this.GetObjects() );
            }

            // The collection starts empty and is filled in place by AddAll, so a language with no
            // rows yields an empty collection rather than null.
            var result = new PELVOVAN.Internal.DataManagement.Collections.TextBlockCollection();
            var connectionMessage
                = string.Format(
                    RS.Resources.Dal.DebugConnectionTextBlockGetTextBlocks,
                    language.ToString() );

            // A single filter on the language column. For example, asking for a known language
            // returns only rows whose Language column holds that value.
            var commandParameters = new[]
                {
                    new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                        TextBlock.Columns.Language,
                        language)
                };

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // AddAll runs the filtered select inside the open connection scope and appends
                // each wrapped row to result.
                this.AddAll( result, commandParameters );
            }

            return result;
        }

        #endregion FOR APP-LANG

        /// <summary>
        /// Called by the inherited query helpers once per row. Each column is read by name and
        /// converted with DatabaseToManaged to the type of the matching property, so a changed
        /// column type must be matched here.
        /// </summary>
        protected override PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock
            CreateWrapperObject( System.Data.IDataRecord dataRecord )
        {
            var result = new PELVOVAN.Internal.DataManagement.SharedClasses.TextBlock();

            result.Id
                = this.DataSite.DatabaseToManaged<long>(
                    dataRecord[ TextBlock.Columns.Id ] );
            result.Valid
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.Valid ] );
            result.Guid
                = DataSite.DatabaseToManaged<System.Guid>(
                    dataRecord[ TextBlock.Columns.Guid ] );
            result.InstallationDate
                = DataSite.DatabaseToManaged<System.DateTime>(
                    dataRecord[ TextBlock.Columns.InstallationDate ] );
            result.Name
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.Name ] );
            result.Description
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.Description ] );
            result.SpokenAs
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.SpokenAs ] );
            result.ModificationTime
                = DataSite.DatabaseToManaged<System.DateTime>(
                    dataRecord[ TextBlock.Columns.ModificationTime ] );
            // The stored language value is converted straight to the SRLanguage enum, the same
            // type that GetTextBlocks filters on.
            result.Language
                = DataSite.DatabaseToManaged<PELVOVAN.Internal.Common.SRLanguage>(
                    dataRecord[ TextBlock.Columns.Language ] );

            // The five custom numeric columns are all read as long, and the five custom string
            // columns below are read as string, one property per column.
            result.CustomNumericField1
                = DataSite.DatabaseToManaged<long>(
                    dataRecord[ TextBlock.Columns.CustomNumericField1 ] );
            result.CustomNumericField2
                = DataSite.DatabaseToManaged<long>(
                    dataRecord[ TextBlock.Columns.CustomNumericField2 ] );
            result.CustomNumericField3
                = DataSite.DatabaseToManaged<long>(
                    dataRecord[ TextBlock.Columns.CustomNumericField3 ] );
            result.CustomNumericField4
                = DataSite.DatabaseToManaged<long>(
                    dataRecord[ TextBlock.Columns.CustomNumericField4 ] );
            result.CustomNumericField5
                = DataSite.DatabaseToManaged<long>(
                    dataRecord[ TextBlock.Columns.CustomNumericField5 ] );

            result.CustomStringField1
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.CustomStringField1 ] );
            result.CustomStringField2
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.CustomStringField2 ] );
            result.CustomStringField3
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.CustomStringField3 ] );
            result.CustomStringField4
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.CustomStringField4 ] );
            result.CustomStringField5
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TextBlock.Columns.CustomStringField5 ] );

            return result;
        }
    }
}
