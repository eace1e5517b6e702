using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// A datasite as a store of files: what other datasites and the job managers call on it.
    /// </summary>
    internal interface IRSDKDataSite
    {
        bool FileExists(string fileURI);

        void PushFileSet(ref FileSet pushFileSet, bool controlledMode);

        void RemoveFileCollection(List<string> fileCollection);
    }
}
