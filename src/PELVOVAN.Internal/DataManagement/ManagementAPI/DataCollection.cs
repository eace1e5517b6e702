using System;
using System.Collections.Generic;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Implements administrative tasks that are required for managing the audio/datasets of an PELVOVAN system.
    /// </summary>
    internal class DataCollection : Administration, IDataCollection
    {
        private char[] m_aNameSeparators = new char[] { '_', '.' };

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_oSite"></param>
        public DataCollection(PELVOVANDataSite a_oSite)
            : base(a_oSite)
        {
        }

        #endregion
        #region IDataCollection Members
        /// <summary>
        /// Get Records
        /// </summary>
        CollectedData[] IDataCollection.GetRecords()
        {
            // Only jobs in the Finished state are listed.
            var r = ServerSite.DataCollectionAdapter.GetObjects(JobStatus.Finished, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, -1);
            return r.ToArray();
        }
        
        void IDataCollection.Download(CollectedData oCollectedData, string filepath)
        {
            if (ServerSite.PullFile(filepath, oCollectedData.DocumentPath) != PullFileResult.Success)
            {
                throw new PELVOVANInternalErrorException(string.Format("There was an error while downloading the document {0}", oCollectedData.DocumentPath));
            }
        }

        /// <summary>
        /// Returns true only when PullFile yields data; whatever PullFile yields, including null, is handed back as the
        /// data.
        /// </summary>
        bool IDataCollection.DownloadFileContent(CollectedData oCollectedData, out byte[] oData)
        {
            oData = ServerSite.PullFile(oCollectedData.DocumentPath);
            return oData != null;
        }

        void IDataCollection.Remove(CollectedData dataset)
        {
            // The database record is removed before its document file, so a failure while removing
            // the file leaves an orphaned file but no dangling record.
            ServerSite.DataCollectionAdapter.RemoveObject(dataset);
            /* remove CollectedData files */
            ServerSite.RemoveFileCollection(new List<string>() {dataset.DocumentPath });
        }

        bool IDataCollection.DownloadAdaptedReportingGroupFiles(long reportingGroupId, string pathToDestination)
        {
            // The trailing underscore keeps group 1 from matching group 12, since
            // "ReportingGroup_1_" is not a substring of "ReportingGroup_12_".
            string sUriStart = "ReportingGroup_" + reportingGroupId + "_";
            var filesOfRG = ServerSite.GetFileURIs().FindAll(y => y.Contains(sUriStart));
                           
            // Only the first URI containing "bin" and the first containing "index" are pulled; any
            // others of the group are ignored.
            string binFile = filesOfRG.Find(s => s.Contains("bin"));
            if(!String.IsNullOrWhiteSpace(binFile))
            {
                // Stops at the first failed pull, so the index file is skipped if the bin file
                // fails.
                if(ServerSite.PullFile(Path.Combine(pathToDestination, GetLocalFileName(binFile, sUriStart)), binFile) != PullFileResult.Success)
                    return false;
            }
            string indexFile = filesOfRG.Find(s => s.Contains("index"));
            if(!String.IsNullOrWhiteSpace(indexFile))
            {
                if (ServerSite.PullFile(Path.Combine(pathToDestination, GetLocalFileName(indexFile, sUriStart)), indexFile) != PullFileResult.Success)
                    return false;
            }
            // nothing found or all files pulled to location
            return true;
        }

        CollectedData IDataCollection.GetJobForDocument(Guid m_DocumentGuid)
        {
            return ServerSite.DataCollectionAdapter.GetJobForDocument(m_DocumentGuid);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Builds the local file name from a file URI by removing the reporting group prefix and the middle part of the name.
        /// </summary>
        /// <param name="a_sFileURI">The URI of the file on the site.</param>
        /// <param name="a_sUriStart">The prefix of the reporting group's file URIs.</param>
        /// <returns></returns>
        private string GetLocalFileName(string a_sFileURI, string a_sUriStart)
        {
            // Example: "ReportingGroup_7_model_bin.dat" with prefix "ReportingGroup_7_" gives
            // "model_bin.dat", which splits into three parts and becomes "model.dat".
            string sFileName = a_sFileURI.Substring(a_sUriStart.Length, a_sFileURI.Length - a_sUriStart.Length);
            string[] aParts = sFileName.Split(m_aNameSeparators);
            // Names that do not split into exactly three parts on '_' and '.' are kept unchanged,
            // apart from the removed prefix.
            if (aParts.Length != 3)
            {
                return sFileName;
            }
            return aParts[0] + '.' + aParts[2];
        }

        #endregion
    }
}
