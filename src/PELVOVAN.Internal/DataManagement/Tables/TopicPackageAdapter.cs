/*
 * Reads topic package rows as TopicPackage objects through two single-filter lookups. One fetches
 * the package with a given product id. The other only tests whether any row carries a given id in
 * its speech recognition package production id column. Both format a debug message, open a
 * connection scope on the data site and pass one filter to the inherited GetFirst, which builds
 * objects through CreateWrapperObject.
 */
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    /// <summary>
    /// Class for retrieving instances of <see cref="TopicPackage"/> from the
    /// TopicPackages table in the database.
    /// </summary>
    internal class TopicPackageAdapter
        : DataTableAdapterWithInt<PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage>
    {
        /// <summary>
        /// Passes false as the second base argument, as the system setting and unknown word
        /// adapters do, while the text block adapter passes true.
        /// </summary>
        public TopicPackageAdapter(
            PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite dataSite )
            : base( dataSite, false )
        {
        }

        /// <summary>
        /// Gets the <see cref="SharedClasses.TopicPackage"/> with the
        /// given product id.
        /// </summary>
        /// <param name="productID">
        /// The product identifier.
        /// </param>
        /// <returns>
        /// A <see cref="SharedClasses.TopicPackage"/> with the given
        /// product id or null if not found.
        /// </returns>
        internal SharedClasses.TopicPackage GetTopicByProductId(
            System.Guid productID )
        {
            // The product id is formatted into the debug text that is passed to CreateConnection.
            var connectionMessage = string.Format( RS.Resources.Dal.DebugConnectionTopicPackageGetTopicByProductId, productID.ToString() );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // Filters on the ProductId column only. The documented result is the matching
                // package, or null when no row matches.
                var filters
                    = new[]
                        {
                            new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                                SharedClasses.TopicPackage.Columns.ProductId,
                                productID)
                        };

                // The value is returned inside the using block, so the connection scope is
                // disposed after GetFirst completes.
                var topic = this.GetFirst( filters );
                return topic;
            }
        }

        /// <summary>
        /// Determines whether any referring topics exist in the Topic Shelf.
        /// </summary>
        /// <param name="productId">
        /// The product identifier.
        /// </param>
        /// <returns>
        /// Whether any referring topics exist or not.
        /// </returns>
        internal bool ReferringTopicExists( System.Guid productId )
        {
            var connectionMessage = string.Format(
                RS.Resources.Dal.DebugConnectionTopicPackageReferringTopicExists,
                productId.ToString() );

            using ( this.DataSite.CreateConnection( connectionMessage ) )
            {
                // The given id is matched against SpeechRecognitionPackageProductionId, not
                // ProductId. This finds packages that point at the id, rather than the package
                // that owns it.
                var filters = new[]
                    {
                        new PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter(
                            SharedClasses.TopicPackage.Columns
                                .SpeechRecognitionPackageProductionId,
                            productId)
                    };

                // Existence is decided only by whether GetFirst returns an object. A null result
                // means no referring row; any row means true, whatever its other column values.
                return this.GetFirst( filters ) != null;
            }
        }

        /// <summary>
        /// Called by the inherited helpers once per row. Each column is read by name and converted
        /// by DatabaseToManaged to the property's type. Version stays a string and Language becomes
        /// the SRLanguage enum.
        /// </summary>
        protected override PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage
            CreateWrapperObject( System.Data.IDataRecord dataRecord )
        {
            var result = new PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage();

            result.Id
                = this.DataSite.DatabaseToManaged<long>(
                    dataRecord[ SharedClasses.TopicPackage.Columns.Id ] );
            result.Valid
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TopicPackage.Columns.Valid ] );

            result.InstallationDate
                = DataSite.DatabaseToManaged<System.DateTime>(
                    dataRecord[ TopicPackage.Columns.InstallationDate ] );
            result.ProductId
                = DataSite.DatabaseToManaged<System.Guid>(
                    dataRecord[ TopicPackage.Columns.ProductId ] );
            result.Name
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TopicPackage.Columns.Name ] );
            result.Description
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TopicPackage.Columns.Description ] );
            result.Language
                = DataSite.DatabaseToManaged<PELVOVAN.Internal.Common.SRLanguage>(
                    dataRecord[ TopicPackage.Columns.Language ] );
            result.Version
                = DataSite.DatabaseToManaged<string>(
                    dataRecord[ TopicPackage.Columns.Version ] );
            // This is the column that ReferringTopicExists filters on, read back here as a Guid.
            result.SpeechRecognitionPackageProductionId
                = DataSite.DatabaseToManaged<System.Guid>(
                    dataRecord[ TopicPackage.Columns.
                        SpeechRecognitionPackageProductionId ] );

            return result;
        }
    }
}
