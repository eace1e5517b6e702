namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    /// <summary>
    /// The file catalogue of a datasite (PELVOVAN_FileMetaInfo): file URI and description of each
    /// stored file, pointing at its file info.
    /// </summary>
    internal class FileMetaInfoAdapter : DataTableAdapterWithGuid<FileMetaInfo>
    {
        public FileMetaInfoAdapter(PELVOVANDataSite dataSite)
            : base(dataSite)
        {
        }

        public int FileMetaInfoDescriptionMaxLength
        {
            get { return GetStringPropertyMaxLength("description"); }
        }

        public int FileMetaInfoFileURIMaxLength
        {
            get { return GetStringPropertyMaxLength("fileURI"); }
        }

        /// <summary>
        /// The entry of the file URI (compared without case), or null.
        /// </summary>
        /// <param name="fileURI">The file URI.</param>
        /// <param name="throwIfMissing">True throws PELVOVANInternalErrorException when there is none.</param>
        public FileMetaInfo GetFileMetaInfo(string fileURI, bool throwIfMissing)
        {
            var result = GetFirst(new[] { new PELVOVANDataSite.CommandParameter("fileURI", fileURI) }, null);
            if (result == null && throwIfMissing)
            {
                throw new Common.Exceptions.PELVOVANInternalErrorException(string.Format("No file {0} in the datasite.", fileURI));
            }

            return result;
        }

        public List<FileMetaInfo> GetObjectsByFileUris(IEnumerable<string> fileURIs)
        {
            var result = new List<FileMetaInfo>();
            foreach (var fileURI in fileURIs)
            {
                var metaInfo = GetFileMetaInfo(fileURI, false);
                if (metaInfo != null)
                {
                    result.Add(metaInfo);
                }
            }

            return result;
        }

        public List<string> GetFileURIs()
        {
            return GetObjects().Select<FileMetaInfo, string>(m => m.FileURI).ToList();
        }

        public bool FileExists(string fileURI)
        {
            return GetFileMetaInfo(fileURI, false) != null;
        }

        public bool ChangeFileDescription(string fileURI, string description)
        {
            return Update(new[] { new PELVOVANDataSite.CommandParameter("description", description) }, fileURI) == 1;
        }

        public bool RenameFile(string fileURI, string newFileURI)
        {
            return Update(new[] { new PELVOVANDataSite.CommandParameter("fileURI", newFileURI) }, fileURI) == 1;
        }

        public bool RemoveFileMetaInfo(FileMetaInfo metaInfo)
        {
            return RemoveObject(metaInfo.Id);
        }

        protected override FileMetaInfo CreateWrapperObject(IDataRecord reader)
        {
            var metaInfo = new FileMetaInfo(DataSite.DatabaseToManaged<string>(reader["fileURI"]), DataSite.DatabaseToManaged<string>(reader["description"]));
            metaInfo.Id = DataSite.DatabaseToManaged<Guid>(reader["id"]);
            metaInfo.FileInfoId = DataSite.DatabaseToManaged<Guid>(reader["fileInfoId"]);
            return metaInfo;
        }

        private int Update(PELVOVANDataSite.CommandParameter[] set, string fileURI)
        {
            using (DataSite.CreateConnection(string.Format("FileMetaInfoAdapter.Update({0})", fileURI)))
            using (var command = DataSite.CreateUpdateCommand(DataTableName, set, new[] { new PELVOVANDataSite.CommandParameter("fileURI", fileURI) }))
            {
                return DatabaseHelper.ExecuteNonQuery(command);
            }
        }
    }
}
