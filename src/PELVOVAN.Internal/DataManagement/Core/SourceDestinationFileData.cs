using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// One file of a fast file set copy between datasites: its catalogue entries at the source and,
    /// if it is there already, at the destination.
    /// </summary>
    internal sealed class SourceDestinationFileData
    {
        public SourceDestinationFileData(FileMetaInfo sourceFileMetaInfo, FileInfoBase sourceFileInfo, FileMetaInfo destFileMetaInfo, FileInfoBase destFileInfo)
        {
            SourceFileMetaInfo = sourceFileMetaInfo;
            SourceFileInfo = sourceFileInfo;
            DestFileMetaInfo = destFileMetaInfo;
            DestFileInfo = destFileInfo;
        }

        public FileMetaInfo SourceFileMetaInfo { get; private set; }

        public FileInfoBase SourceFileInfo { get; private set; }

        public FileMetaInfo DestFileMetaInfo { get; set; }

        public FileInfoBase DestFileInfo { get; set; }
    }
}
