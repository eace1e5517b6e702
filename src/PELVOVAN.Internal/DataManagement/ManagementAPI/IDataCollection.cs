using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.IO;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Collected training data of the central repository (see DataCollection).
    /// </summary>
    internal interface IDataCollection
    {
        CollectedData[] GetRecords();
        void Download(CollectedData oCollectedData, string filepath);
        bool DownloadFileContent(CollectedData oCollectedData, out byte[] oData);
        void Remove(CollectedData dataset);
        bool DownloadAdaptedReportingGroupFiles(long reportingGroupId, string pathToDestination);
        CollectedData GetJobForDocument(Guid m_DocumentGuid);
    }
}
