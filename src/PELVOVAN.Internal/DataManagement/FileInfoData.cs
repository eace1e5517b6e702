using PELVOVAN.Internal.Common.Exceptions;
using System;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement
{
    /// <summary>
    /// Implementations can use this class to work with file objects in PELVOVAN management data objects.
    /// </summary>
    internal class FileInfoData
    {
        private readonly FileMetaInfo m_FileMetaInfo;
        private readonly FileInfoBase m_FileInfo;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FileInfoData()
        {
            m_FileMetaInfo = new FileMetaInfo();
            // The file info is keyed by the URI of the fresh meta info, so both objects describe
            // the same file from the start.
            m_FileInfo = new FileInfoBase(m_FileMetaInfo.FileURI);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_oSite">The site containing the file to be accessed.</param>
        /// <param name="a_sFileURI">The URI of the file to be accessed.</param>
        /// <param name="a_bAllowToCreateEmptyFileInfo">True if a missing file is accepted instead of raising an error.</param>
        internal FileInfoData(PELVOVANDataSite a_oSite, string a_sFileURI, bool a_bAllowToCreateEmptyFileInfo)
        {
            // When the site cannot find the URI, both out fields keep whatever GetFileInfo wrote
            // to them, so FileExists is the only guard before using the other properties.
            if (false == a_oSite.GetFileInfo(a_sFileURI, out m_FileMetaInfo, out m_FileInfo))
            {
                if (a_bAllowToCreateEmptyFileInfo)
                {
                    // An accepted missing file leaves an object whose Description, Hash, Size and
                    // similar getters go straight to the fields without a null check.
                    return;
                }
                throw new PELVOVANInternalErrorException(string.Format(
                    "The type {0} was not able to locate a file with the URI {1} on the site {2}.", GetType(), a_sFileURI, a_oSite));
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_oFileMetaInfo">The meta information of the file with which this class is associated.</param>
        /// <param name="a_oFileInfo">The file information of the file with which this class is associated.</param>
        internal FileInfoData(FileMetaInfo a_oFileMetaInfo, FileInfoBase a_oFileInfo)
        {
            m_FileMetaInfo = a_oFileMetaInfo;
            m_FileInfo = a_oFileInfo;
        }

        /// <summary>
        /// Gets a string that describes the file's content.
        /// </summary>
        public string Description
        {
            get { return m_FileMetaInfo.Description; }
        }

        /// <summary>
        /// Gets the file's extension.
        /// </summary>
        public string Extension
        {
            get { return m_FileMetaInfo.Extension; }
        }

        /// <summary>
        /// Returns true if the file information could be retrieved from the managament site.
        /// </summary>
        public bool FileExists
        {
            // This is false only when a lookup failed and an empty file info was allowed; the
            // default constructor and the two-argument constructor do not check their inputs here.
            get { return (m_FileMetaInfo != null) && (m_FileInfo != null); }
        }

        /// <summary>
        /// The identifier of the file.
        /// </summary>
        public string FileName
        {
            get { return m_FileMetaInfo.FileURI; }
        }
        
        /// <summary>
        /// Gets the hash of the file if calculated.
        /// </summary>
        public byte[] Hash
        {
            get { return m_FileInfo.Hash; }
        }

        /// <summary>
        /// Gets the hash of the file as string.
        /// </summary>
        public string HashString
        {
            get { return m_FileInfo.HashString; }
        }

        /// <summary>
        /// Returns the last access time of the file.
        /// </summary>
        public DateTime LastAccessTime
        {
            get { return m_FileInfo.LastAccessTime; }
        }

        /// <summary>
        /// Returns the size of the file.
        /// </summary>
        public long Size
        {
            get { return m_FileInfo.Size; }
        }

        /// <summary>
        /// Gets the file info object that is represented by this class.
        /// </summary>
        internal FileInfoBase FileInfo
        {
            get { return m_FileInfo; }
        }

        /// <summary>
        /// Gets the file info object that is represented by this class.
        /// </summary>
        internal FileMetaInfo FileMetaInfo
        {
            get { return m_FileMetaInfo; }
        }
    }
}
