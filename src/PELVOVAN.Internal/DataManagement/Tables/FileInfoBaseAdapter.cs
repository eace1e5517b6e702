namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    /// <summary>
    /// The stored files of a datasite (PELVOVAN_FileInfo): size, hash, file set, access time and
    /// where the content is (a file content row or a file in the datasite's folder).
    /// </summary>
    internal class FileInfoBaseAdapter : DataTableAdapterWithGuid<FileInfoBase>
    {
        public FileInfoBaseAdapter(PELVOVANDataSite dataSite)
            : base(dataSite)
        {
        }

        public int FileInfoFileFullPathMaxLength
        {
            get { return GetStringPropertyMaxLength("fileFullPath"); }
        }

        public List<FileInfoBase> GetObjectsByIds(IEnumerable<Guid> ids)
        {
            var result = new List<FileInfoBase>();
            foreach (var id in ids)
            {
                var fileInfo = GetObject(id);
                if (fileInfo != null)
                {
                    result.Add(fileInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the last access time of the file to now; returns that time, or DateTime.MinValue
        /// when there is no such file.
        /// </summary>
        public DateTime TouchFile(Guid id)
        {
            var now = DateTime.UtcNow;
            using (DataSite.CreateConnection(string.Format("FileInfoBaseAdapter.TouchFile({0})", id)))
            using (var command = DataSite.CreateUpdateCommand(DataTableName,
                new[] { new PELVOVANDataSite.CommandParameter("lastAccessTime", now) },
                new[] { new PELVOVANDataSite.CommandParameter("id", id) }))
            {
                return DatabaseHelper.ExecuteNonQuery(command) == 1 ? now : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Removes the file infos no file meta info points at; true if any were removed.
        /// </summary>
        public bool CleanupUnreferencedItems()
        {
            using (DataSite.CreateConnection("FileInfoBaseAdapter.CleanupUnreferencedItems"))
            using (var command = DataSite.CreateCommand(string.Format("DELETE FROM {0} WHERE id NOT IN (SELECT fileInfoId FROM PELVOVAN_FileMetaInfo)", DataTableName)))
            {
                return DatabaseHelper.ExecuteNonQuery(command) > 0;
            }
        }

        protected override FileInfoBase CreateWrapperObject(IDataRecord reader)
        {
            var fileInfo = new FileInfoBase();
            fileInfo.Id = DataSite.DatabaseToManaged<Guid>(reader["id"]);
            fileInfo.FileContentId = DataSite.DatabaseToManaged<Guid>(reader["fileContentId"]);
            fileInfo.FileFullPath = DataSite.DatabaseToManaged<string>(reader["fileFullPath"]);
            fileInfo.FileSetId = DataSite.DatabaseToManaged<Guid>(reader["fileSetId"]);
            fileInfo.Hash = DataSite.DatabaseToManaged<byte[]>(reader["hash"]);
            fileInfo.LastAccessTime = DataSite.DatabaseToManaged<DateTime>(reader["lastAccessTime"]);
            fileInfo.Size = DataSite.DatabaseToManaged<long>(reader["fileSize"]);
            fileInfo.AlreadyInserted = true;
            return fileInfo;
        }
    }
}
