/*
 * Reads the data site's header record, with its system GUID, installation date, database name,
 * description, integer version and activation data, and returns it as a DatasiteHeader.
 */
namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;
    using Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    internal class SystemInformationAdapter : DataTableAdapterWithInt<DatasiteHeader>
    {
        public SystemInformationAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, false)
        {
        }

        /// <summary>
        /// Passes null conditions to GetFirst, so no filter is applied and whichever row the base
        /// query returns first is used. The call runs inside a connection opened for it.
        /// </summary>
        public DatasiteHeader GetFirstRecord()
        {
            using (DataSite.CreateConnection("SystemInformationAdapter.GetFirstRecord()"))
            {
                return this.GetFirst(null);
            }
        }

        /// <summary>
        /// Maps the current record by column name. Version is converted to int, while Valid and
        /// ActivationData stay strings.
        /// </summary>
        protected override DatasiteHeader CreateWrapperObject(IDataRecord reader)
        {
            var systemInformation = new DatasiteHeader();
            systemInformation.Id = DataSite.DatabaseToManaged<long>(
                reader[DatasiteHeaderDescriptor.IdFieldName]);
            systemInformation.Valid = DataSite.DatabaseToManaged<string>(
                reader[DatasiteHeaderDescriptor.ValidFieldName]);
            systemInformation.SystemGuid = DataSite.DatabaseToManaged<Guid>(
                reader[DatasiteHeaderDescriptor.SystemGuidFieldName]);
            systemInformation.InstallationDate = DataSite.DatabaseToManaged<DateTime>(
                reader[DatasiteHeaderDescriptor.InstallationDateFieldName]);
            systemInformation.DatabaseName = DataSite.DatabaseToManaged<string>(
                reader[DatasiteHeaderDescriptor.DatabaseNameFieldName]);
            systemInformation.Description = DataSite.DatabaseToManaged<string>(
                reader[DatasiteHeaderDescriptor.DescriptionFieldName]);
            systemInformation.Version = DataSite.DatabaseToManaged<int>(
                reader[DatasiteHeaderDescriptor.VersionFieldName]);
            systemInformation.ActivationData = DataSite.DatabaseToManaged<string>(
                reader[DatasiteHeaderDescriptor.ActivationDataFieldName]);

            return systemInformation;
        }
    }
}
