using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Core;
using System;
using System.IO;
using System.Security.Cryptography;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{

    /// <summary>
    /// Class for environment file information, used while building profile.
    /// </summary>
    internal class EnvironmentFileInfo
    {
        #region MEMBERS
        string key;
        string path;
        string copyOf;
        long sizeAtBuildup;
        long sizeAtRelease;
        string hashAtBuildup;
        string hashAtRelease;
        FilePropertyFlags flags;
        #endregion

        #region EXTERNAL_API
        /// <summary>
        /// Creation of new environment file info data structure while building profile.
        /// </summary>
        /// <param name="sourceFile">SAPI file that the entry will represent in the profile</param>
        /// <param name="config">SAPI configuration containing the file</param>
        internal EnvironmentFileInfo(SapiFile sourceFile, SapiConfiguration config, bool temporary)
        {
            Key = sourceFile.Key;
            Path = sourceFile.GetCurrentPath(temporary);
            CopyOf = string.Empty;
            // "N/A" and -1 mark buildup values as unknown; ShouldExist relies on exactly this
            // pair, so an entry whose source is missing reports that it should not exist.
            HashAtBuildup = "N/A";
            HashAtRelease = "N/A";
            SizeAtBuildup = -1;
            SizeAtRelease = -1;
            Flags = sourceFile.Flags;

            // Size, hash and CopyOf are taken from the source file in the data site, not from
            // Path, and only when that source exists; otherwise the entry keeps its unknown
            // markers and Copied is false.
            SapiFile src = config.GetSourceFile(sourceFile);
            if (src != null)
            {
                var calculateSize = true;
                var info = new FileInfoData(config.DataSite, src.DatabasePath, calculateSize);
                if (info.FileExists)
                {
                    CopyOf = info.FileName;
                    HashAtBuildup = info.HashString;
                    SizeAtBuildup = info.Size;
                }
            }
        }
        /// <summary>
        /// Creation of new environment file info data structure while loading already existing reference data from XML.
        /// </summary>
        /// <param name="info">XML profile data structure for file</param>
        internal EnvironmentFileInfo(XmlProfileFileInfo info)
        {
            // Values are taken from the XML as stored, including any -1 or "N/A" markers, so
            // ShouldExist and Copied give the same answers after reload.
            this.CopyOf = info.CopyOf;
            this.HashAtBuildup = info.HashAtBuildup;
            this.HashAtRelease = info.HashAtRelease;
            this.Key = info.Key;
            this.Path = info.Path;
            this.SizeAtBuildup = info.SizeAtBuildup;
            this.SizeAtRelease = info.SizeAtRelease;
            this.Flags = (FilePropertyFlags)info.FileFlags;
        }
        /// <summary>
        /// Key, uniquelly identifying the file in the profile.
        /// </summary>
        public string Key { get { return key; } private set { key = value; } }
        /// <summary>
        /// Path to the file relative to the profile root folder.
        /// </summary>
        public string Path { get { return path; } private set { path = value; } }
        /// <summary>
        /// Path to the original file from which the entry was copied (could be empty)
        /// </summary>
        public string CopyOf { get { return copyOf; } private set { copyOf = value; } }
        /// <summary>
        /// Size of the file at buildup (-1 if not known).
        /// </summary>
        public long SizeAtBuildup { get { return sizeAtBuildup; } private set { sizeAtBuildup = value; } }
        /// <summary>
        /// Size of the file at release (-1 if not set).
        /// </summary>
        public long SizeAtRelease { get { return sizeAtRelease; } private set { sizeAtRelease = value; } }
        /// <summary>
        /// File hash at buildup.
        /// </summary>
        public string HashAtBuildup { get { return hashAtBuildup; } private set { hashAtBuildup = value; } }
        /// <summary>
        /// File hash at release.
        /// </summary>
        public string HashAtRelease { get { return hashAtRelease; } private set { hashAtRelease = value; } }

        /// <summary>
        /// Flags
        /// </summary>
        public FilePropertyFlags Flags { get { return flags; } private set { flags = value; } }
        /// <summary>
        /// Value indicating whether the file is an entry copied from another file or it has been already existing in the profile.
        /// </summary>
        public bool Copied { get { return !string.IsNullOrEmpty(CopyOf); } }
        /// <summary>
        /// Value indicating whether the file should exist in the buildup environment.  It will not exist, if the size is negative and hash == N/A.
        /// </summary>
        public bool ShouldExist { get { return SizeAtBuildup >= 0 || HashAtBuildup != "N/A"; } }
        /// <summary>
        /// Compute all properties with relation to the file at release.
        /// </summary>
        public void CalculateHashAndSizeAtRelease()
        {
            // on error
            SizeAtRelease = -1;
            HashAtRelease = "N/A";

            if (!string.IsNullOrEmpty(Path))
            {
                var newInfo = new FileInfo(Path);
                try
                {
                    if (newInfo.Exists)
                    {
                        // These interim markers stay in place if reading the length or computing
                        // the hash throws after the existence check, so -2 and "none" mean the
                        // file existed but could not be measured, unlike -1 and "N/A" for a
                        // missing file or empty path.
                        SizeAtRelease = -2;
                        HashAtRelease = "none";

                        // compute file hash
                        SizeAtRelease = newInfo.Length;
                        HashAtRelease = Cryptography.ComputeHash(newInfo);
                    }
                }
                catch (PELVOVANInternalErrorException) { throw; } // pass down our exceptions
                catch (Exception ex) // log all others
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("Error computing size and Hash while building profile: File = '{0}' .", Path), ex);
                }

            }
        }

        /// <summary>
        /// The key under which a file of the given type stands in the speech engine configuration
        /// (the section name in its configuration file).
        /// </summary>
        internal static string GetSapiFileKeyString(string sapiFileTypeId)
        {
            return sapiFileTypeId;
        }

        #endregion
    }

    /// <summary>
    /// The file types of a speech engine environment that are looked up by their key.
    /// </summary>
    internal sealed class SapiFileTypes
    {
        /// <summary>
        /// The acoustic model file.
        /// </summary>
        internal static readonly SapiFileTypes AmFile = new SapiFileTypes("AM");

        private SapiFileTypes(string id)
        {
            Id = id;
        }

        internal string Id { get; }
    }
}
