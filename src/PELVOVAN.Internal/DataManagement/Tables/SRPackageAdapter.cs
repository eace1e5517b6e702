/*
 * Looks up installed speech recognition packages by product GUID or by language. Each lookup
 * passes one condition to the base GetFirst inside a connection opened for the call. Rows become
 * SpeechRecognitionPackage objects whose Version stays a string.
 */
namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;
    using Common;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    internal class SRPackageAdapter : DataTableAdapterWithInt<SpeechRecognitionPackage>
    {
        public SRPackageAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, false)
        {
        }

        /// <summary>
        /// Returns the first package whose product id column equals productGuid. The result is held
        /// in a local so that it can be returned after the connection scope is disposed.
        /// </summary>
        public SpeechRecognitionPackage GetPackageByProductGuid(Guid productGuid)
        {
            string message = string.Format("SRPackageAdapter.GetPackageByProductGuid({0})",
                                           productGuid.ToString());
            SpeechRecognitionPackage package;
            using (DataSite.CreateConnection(message))
            {
                var conditions = new[]
                                     {
                                         new PELVOVANDataSite.CommandParameter(
                                             SpeechRecognitionPackageDescriptor.ProductIdFieldName,
                                             productGuid)
                                     };

                package = this.GetFirst(conditions);
            }

            return package;
        }

        /// <summary>
        /// Returns the first package for the language. The SRLanguage value is passed directly as
        /// the condition value, and the result is held in a local until the connection scope
        /// closes.
        /// </summary>
        public SpeechRecognitionPackage GetPackageByLanguage(SRLanguage language)
        {
            string message = string.Format("SRPackageAdapter.GetPackageByLanguage({0})",
                                           language.ToString());
            SpeechRecognitionPackage package;
            using (DataSite.CreateConnection(message))
            {
                var conditions = new[]
                                     {
                                         new PELVOVANDataSite.CommandParameter(
                                             SpeechRecognitionPackageDescriptor.LanguageFieldName,
                                             language)
                                     };

                package = this.GetFirst(conditions);
            }

            return package;
        }

        /// <summary>
        /// Maps the current record by column name. The language is converted back to SRLanguage,
        /// the product id to a Guid and the installation date to DateTime.
        /// </summary>
        protected override SpeechRecognitionPackage CreateWrapperObject(IDataRecord reader)
        {
            var package = new SpeechRecognitionPackage();
            package.Id = DataSite.DatabaseToManaged<long>(
                reader[SpeechRecognitionPackageDescriptor.IdFieldName]);
            package.Valid = DataSite.DatabaseToManaged<string>(
                reader[SpeechRecognitionPackageDescriptor.ValidFieldName]);
            package.InstallationDate = DataSite.DatabaseToManaged<DateTime>(
                reader[SpeechRecognitionPackageDescriptor.InstallationDateFieldName]);
            package.ProductId = DataSite.DatabaseToManaged<Guid>(
                reader[SpeechRecognitionPackageDescriptor.ProductIdFieldName]);
            package.Name = DataSite.DatabaseToManaged<string>(
                reader[SpeechRecognitionPackageDescriptor.NameFieldName]);
            package.Description = DataSite.DatabaseToManaged<string>(
                reader[SpeechRecognitionPackageDescriptor.DescriptionFieldName]);
            package.Language = DataSite.DatabaseToManaged<SRLanguage>(
                reader[SpeechRecognitionPackageDescriptor.LanguageFieldName]);
            package.Version = DataSite.DatabaseToManaged<string>(
                reader[SpeechRecognitionPackageDescriptor.VersionFieldName]);

            return package;
        }
    }
}
