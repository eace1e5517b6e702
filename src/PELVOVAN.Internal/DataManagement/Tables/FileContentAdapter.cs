namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;

    /// <summary>
    /// File contents kept in the database (PELVOVAN_FileContent, column content), for datasites
    /// that store files in the database rather than in a folder.
    /// </summary>
    internal class FileContentAdapter : DataTableAdapterWithGuid<FileContent>
    {
        public FileContentAdapter(PELVOVANDataSite dataSite)
            : base(dataSite)
        {
        }

        /// <summary>
        /// Sets the last access time of the content to now.
        /// </summary>
        public void TouchFile(Guid id)
        {
            using (DataSite.CreateConnection(string.Format("FileContentAdapter.TouchFile({0})", id)))
            using (var command = DataSite.CreateUpdateCommand(DataTableName,
                new[] { new PELVOVANDataSite.CommandParameter("lastAccessTime", DateTime.UtcNow) },
                new[] { new PELVOVANDataSite.CommandParameter("id", id) }))
            {
                DatabaseHelper.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Removes the contents no file info points at; true if any were removed.
        /// </summary>
        public bool CleanupUnreferencedItems()
        {
            using (DataSite.CreateConnection("FileContentAdapter.CleanupUnreferencedItems"))
            using (var command = DataSite.CreateCommand(string.Format("DELETE FROM {0} WHERE id NOT IN (SELECT fileContentId FROM PELVOVAN_FileInfo)", DataTableName)))
            {
                return DatabaseHelper.ExecuteNonQuery(command) > 0;
            }
        }

        protected override FileContent CreateWrapperObject(IDataRecord reader)
        {
            var content = new FileContent();
            content.Id = DataSite.DatabaseToManaged<Guid>(reader["id"]);
            content.LastAccessTime = DataSite.DatabaseToManaged<DateTime>(reader["lastAccessTime"]);
            return content;
        }
    }
}
