/*
 * Base for administration classes that work against one data site given at construction. It gives
 * derived classes two operations. One removes from the site the installer files of a
 * SapiConfiguration that carry given flags. The other aborts the deferred recognition, acoustic
 * adaptation and reporting group adaptation jobs that the site's adapters return, for any status,
 * for a reporting group, user and acoustic profile. AbortJobs relies on a static hold on the local
 * cache that it creates on first use and does not release itself.
 */
using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.DataManagement.Core
{
    //============================================================================
    abstract class Administration
    //============================================================================
    {
        private PELVOVANDataSite _serverSite;

        /// <summary>The management session's hold on the local cache (AppDataAccess), from its first job abort.</summary>
        internal static AppDataAccessScope LocalCacheHold;

        //----------------------------------------------------------------------------
        public Administration( PELVOVANDataSite serverSite )
        //----------------------------------------------------------------------------
        {
            // The site is stored once here, and derived classes read it through ServerSite.
            _SetServerSite(serverSite);
        }

        //----------------------------------------------------------------------------------------
        protected PELVOVANDataSite ServerSite => _serverSite;

        //----------------------------------------------------------------------------------------
        private void _SetServerSite( PELVOVANDataSite serverSite )
        //----------------------------------------------------------------------------------------
        {
            _serverSite = serverSite;
        }

        //----------------------------------------------------------------------------------------
        protected void RemoveFiles(SapiConfiguration configuration, FilePropertyFlags flags, string description)
        //----------------------------------------------------------------------------------------
        {
            // Files are gathered first and removed together in one call at the end. If a mandatory
            // file is missing, the exception is thrown before any file is removed.
            List<FileInfoData> filesToRemove = new List<FileInfoData>();
            
            //
            // Assemble the installer files to be removed
            //
            foreach (SapiFile file in configuration.InstallerDictionary.Values)
            {
                // Only installer entries that carry the requested flags are considered; all other
                // entries are left alone.
                if (file.HasFlag(flags))
                {
                    PELVOVAN.Internal.DataManagement.SharedClasses.FileMetaInfo metainfo = null;
                    PELVOVAN.Internal.DataManagement.SharedClasses.FileInfoBase fileInfo = null;

                    // GetFileInfo reports through its bool whether the database path was found. On
                    // success, both out values go into the entry queued for removal. A missing
                    // optional file is skipped silently.
                    if (this.ServerSite.GetFileInfo(file.DatabasePath, out metainfo, out fileInfo))
                    {
                        filesToRemove.Add(new FileInfoData(metainfo, fileInfo));
                    }
                    else if (!file.IsOptional)
                    {
                        //
                        // Mandatory file missing
                        //
                        throw new PELVOVANInternalErrorException(String.Format("Mandatory file was not found in file system (Please Backup/Restore DB after upgrade): {0}", file.DatabasePath));
                    }
                }
            }

            // Called even when nothing matched, in which case an empty list is passed.
            this.ServerSite.RemoveFileCollection(filesToRemove);
        }

        //----------------------------------------------------------------------------------------
        protected void AbortJobs( long reportingGroupId, long userId, long acousticProfileId )
        //----------------------------------------------------------------------------------------
        {
            // The hold must be taken before ConnectToServer. The management session keeps it until
            // ManagementDataAccess.Close: its release would close the session's SQL CE connection.
            LocalCacheHold = LocalCacheHold ?? AppDataAccess.Initialize();
            {
                // Initialize runs only while LocalCacheHold is null, so later calls reuse the
                // first hold. ConnectToServer runs on every call.
                AppDataAccess.ConnectToServer();

                // Jobs of any status are fetched for the given reporting group, user and acoustic
                // profile. The three job kinds are handled in turn, each fetched through its own
                // site adapter and aborted by its matching AppDataAccess manager.
                var deferredRecognitionJobs = this.ServerSite.DeferredRecognitionAdapter.GetObjects(
                    JobStatus.Any, reportingGroupId, userId, acousticProfileId, -1);

                foreach (var job in deferredRecognitionJobs)
                {
                    // An exception from any AbortJob call ends the method, so the remaining jobs
                    // of this kind and of the later kinds are not aborted.
                    AppDataAccess.DeferredRecognitionManager.AbortJob(job);
                }

                var adaptationJobs = this.ServerSite.AcousticAdaptationAdapter.GetObjects(
                    JobStatus.Any, reportingGroupId, userId, acousticProfileId, -1);

                foreach (var job in adaptationJobs)
                {
                    AppDataAccess.AcousticAdaptationManager.AbortJob(job);
                }

                var reportingGroupAdaptationJobs = this.ServerSite.ReportingGroupAdaptationAdapter.GetObjects(
                    JobStatus.Any, reportingGroupId, userId, acousticProfileId, -1);

                foreach (var job in reportingGroupAdaptationJobs)
                {
                    AppDataAccess.ReportingGroupAdaptationManager.AbortJob(job);
                }
            }
        }
    }
}
