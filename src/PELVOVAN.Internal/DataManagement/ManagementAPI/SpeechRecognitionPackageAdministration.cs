using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Nls;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Provides specific methods to administrate <see cref="SpeechRecognitionPackage">SpeechRecognitionPackages</see>.
    /// </summary>
    internal class SpeechRecognitionPackageAdministration : PackageAdministration<SpeechRecognitionPackageInfo, SpeechRecognitionPackage>, ISpeechRecognitionPackageAdministration
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SpeechRecognitionPackageAdministration"/> class.
        /// </summary>
        /// <param name="dataSite">The PELVOVAN data site.</param>
        public SpeechRecognitionPackageAdministration(PELVOVANDataSite dataSite)
            : base(dataSite)
        {
            // All initialization is done in the parent class constructor.
        }
        #endregion

        #region PELVOVANPackageAdministration Members
        /// <summary>
        /// Gets the name of the sapi configuration file.
        /// </summary>
        /// <value>The name of the configuration file.</value>
        protected static string SapiConfigurationFile
        {
            get
            {
                return Sapi.SapiConfigurationFileName;
            }
        }

        /// <summary>
        /// Gets the name of the package descriptor file.
        /// </summary>
        protected override string PackageDescriptorFile
        {
            get
            {
                return PELVOVANConstants.SRDescriptorFileName;
            }
        }
        #endregion
        #region ISRPackageDBAdministration Members
        /// <summary>
        /// Returns a SpeechRecognitionPackage given by its path.
        /// </summary>
        /// <param name="packagePath">The full path to the <see cref="SpeechRecognitionPackage">SpeechRecognitionPackage</see> file.</param>
        /// <returns>The <see cref="SpeechRecognitionPackage">SpeechRecognitionPackage</see>.</returns>
        public SpeechRecognitionPackage QuerySpeechRecognitionPackage(string packagePath)
        {
            try
            {
                // Any failure reading the package, whatever its cause, is reported as an invalid
                // package with the original error kept as inner exception.
                return new SpeechRecognitionPackage(QueryPackageInfo(packagePath));
            }
            catch (Exception ex)
            {
                throw new PELVOVANInvalidSpeechRecognitionPackageException(UiText.SrPackageNotFound, ex);
            }
        }

        /// <summary>
        /// Installs the given SpeechRecognitionPackage.
        /// </summary>
        /// <param name="packagePath">Path to the zip file containing the language packet.</param>
        /// <returns>The <see cref="Guid"/> of the new installed Package; </returns>
        /// <exception cref="PELVOVANInvalidSpeechRecognitionPackageException">SpeechRecognitionPackage is not valid.</exception>
        /// <exception cref="PELVOVANSpeechRecognitionPackageAlreadyInstalledException">The SpeechRecognitionPackage already exists.</exception>
        /// <exception cref="PELVOVANInvalidSpeechRecognitionPackageException">SpeechRecognitionPackage is not valid.</exception>
        public Guid InstallSpeechRecognitionPackage(string packagePath)
        {
            PELVOVANContainer.CurrentLog.Info(string.Format(UiText.Msg_InstallSrPackage_0, packagePath));
            return InstallPackage(packagePath).PackageInfo.ProductId;
        }

        /// <summary>
        /// Deletes all files of the SpeechRecognitionPackage and removes
        /// the <see cref="SpeechRecognitionPackage">SpeechRecognitionPackage</see> from
        /// the database.
        /// </summary>
        /// <param name="speechRecognitionPackageId">The identifier of the
        /// <see cref="SpeechRecognitionPackage">SpeechRecognitionPackage</see>.
        /// </param>
        /// <remarks>
        /// Throws a <see cref="System.IO.IOException">IOException</see> if the files could not be deleted.
        /// </remarks>
        /// <exception cref="PELVOVANInvalidSpeechRecognitionPackageException">
        /// The existing Package is uninstallable.
        /// </exception>
        public void UninstallSpeechRecognitionPackage(Guid speechRecognitionPackageId)
        {
            // Get the speechrecognitionpackage.
            PELVOVANContainer.CurrentLog.Info(string.Format(UiText.Msg_UninstallSrPackage_0, speechRecognitionPackageId));
            SpeechRecognitionPackage packageToUninstall;

            packageToUninstall = ServerSite.SRPackageAdapter.GetPackageByProductGuid(speechRecognitionPackageId);

            if (null == packageToUninstall)
            {
                throw new PELVOVANSpeechRecognitionPackageNotFoundException(speechRecognitionPackageId, true);
            }

            SapiConfiguration configuration = null;

            try
            {
                // The configuration is built before anything is removed, so a broken package fails
                // here without touching storage or files.
                configuration =
                    new SapiConfiguration(ServerSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(null, null, null), 
                    null, SpeechEngineUsage.Recognition, packageToUninstall);
            }
            catch (Exception ex)
            {
                throw new PELVOVANInvalidSpeechRecognitionPackageException(packageToUninstall, ex);
            }

            //throw an exception if there exists a TopicPackage, which references to this SRPackage 
            if (ServerSite.TopicPackageAdapter.ReferringTopicExists(packageToUninstall.PackageInfo.ProductId))
            {
                throw new PELVOVANReferringTopicPackageExistsExceptions(packageToUninstall);
            }

            //throw an exception if there exists a user with a acoustoc model for this language
            if (ServerSite.AcousticProfileAdapter.ReferringUserExists(packageToUninstall.PackageInfo.Language))
            {
                throw new PELVOVANReferringAcousticModelAssignmentExistsException(packageToUninstall);
            }

            // The row is removed before the files, so a failed file deletion leaves files without
            // a package row; the error is logged and rethrown.
            ServerSite.SRPackageAdapter.RemoveObject(packageToUninstall);

            try
            {
                RemoveFiles(configuration, FilePropertyFlags.PelvovanSrPackageFile, UiText.SRPackageFileset);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error(UiText.Msg_ErrorWhileAttemptingDeletionOfSRPackage, ex);
                throw;
            }

            // remove sapi configuration file
            try
            {
                // The configuration file name depends only on the language, so packages of one
                // language share it.
                string configurationFileName = SapiConfiguration.GetConfigurationFileName(packageToUninstall.Language);
                PELVOVANContainer.CurrentLog.Debug(string.Format("configurationFileName {0}", configurationFileName));

                bool languageStillUsed = false;
                foreach (SpeechRecognitionPackage remainingPackage in GetSpeechRecognitionPackages())
                {
                    if (remainingPackage.Language == packageToUninstall.Language)
                    {
                        languageStillUsed = true;
                        break;
                    }
                }

                if (!languageStillUsed)
                {
                    List<string> toRemove = new List<string>();
                    toRemove.Add(configurationFileName);
                    ServerSite.RemoveFileCollection(toRemove);
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error(UiText.Msg_ErrorWhileAttemptingDeletionOfSapiConfigurationFile, ex);
                throw;
            }

            PELVOVANContainer.CurrentLog.Info(UiText.Msg_RemovedSRPackage);
        }

        /// <summary>
        /// Gets all not global <see cref="SpeechRecognitionPackage">SpeechRecognitionPackages</see>.
        /// </summary>
        /// <returns>All not global <see cref="SpeechRecognitionPackage">SpeechRecognitionPackages</see>.</returns>
        public SpeechRecognitionPackageCollection GetSpeechRecognitionPackages()
        {
            return new SpeechRecognitionPackageCollection(ServerSite.SRPackageAdapter.GetObjects());
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Installs the speech recognition package from file.
        /// </summary>
        /// <param name="installSourcePath">The path to the package.</param>
        /// <returns>the new <see cref="SpeechRecognitionPackage"/>.</returns>
        /// <exception cref="PELVOVANInvalidSpeechRecognitionPackageException">
        /// <paramref name="installSourcePath"/> is invalid.
        /// </exception>
        /// <exception cref="PELVOVANSpeechRecognitionPackageAlreadyInstalledException">
        /// The speech recognition package already exists.
        /// </exception>
        protected override SpeechRecognitionPackage InstallPackageFromFolder(string installSourcePath)
        {
            SpeechRecognitionPackageInfo packageInfo;

            string pathToPackageDescriptionFile;

            //Obtain the package definition
            try
            {
                // Any failure finding or parsing the descriptor is reported as an invalid package.
                pathToPackageDescriptionFile = Path.Combine(installSourcePath, PackageDescriptorFile);
                packageInfo = DeserializePackageInfo(pathToPackageDescriptionFile);
            }
            catch (Exception ex)
            {
                throw new PELVOVANInvalidSpeechRecognitionPackageException(UiText.Msg_SRPackageFileNotFoundOrReadable, ex);
            }

            //Check if the package already exists
            if (ServerSite.SRPackageAdapter.GetPackageByProductGuid(packageInfo.ProductId) != null)
            {
                throw new PELVOVANSpeechRecognitionPackageAlreadyInstalledException(
                    new SpeechRecognitionPackage(packageInfo));
            }
            // Exact version strings are rejected per language: "05.01" for German, British English
            // and French, "05.01.02" for Italian; any other version passes, including higher and
            // lower ones.
            bool isOutdatedEnglishEuropeOrFrenchSrPackage = (
                     (packageInfo.Language == SRLanguage.DE_DE) ||
                     (packageInfo.Language == SRLanguage.EN_GB) ||
                     (packageInfo.Language == SRLanguage.FR_FR)) &&
                     (packageInfo.Version.Equals("05.01"));

            bool isOutdatedItalianSrPackage = (packageInfo.Language == SRLanguage.IT_IT) && packageInfo.Version.Equals("05.01.02");


            if (isOutdatedEnglishEuropeOrFrenchSrPackage || isOutdatedItalianSrPackage)
            {
                throw new PELVOVANInvalidSpeechRecognitionPackageException(string.Format(UiText.Msg_OutdatedSrPackage_0_RequiredMinimumVersion_1, packageInfo.Version));
            }

            var newPackage = new SpeechRecognitionPackage(packageInfo);

            // Prepared before the copy so the object carries the state the file names and insert
            // rely on.
            newPackage.PrepareForInsert();

            try
            {
                var fileSet = new FileSet(newPackage.ToString(), false);

                var transferSapiConfigurationInfo = new FileSet.FileTransferInfo();
                // The configuration file is pushed first, as its own set, because the
                // configuration built below reads it from the server.
                transferSapiConfigurationInfo.SourceFileSystemPath = Path.Combine(installSourcePath, SapiConfigurationFile);
                transferSapiConfigurationInfo.DestinationServerPath = SapiConfiguration.GetConfigurationFileName(packageInfo.Language);
                transferSapiConfigurationInfo.FileDescription =
                    string.Format(UiText.Msg_TransferSapiConfigurationInfoFileDescription, 
                                                                    packageInfo.Name, 
                                                                    packageInfo.Language, 
                                                                    packageInfo.ProductId);
                fileSet.AddFileTransferInfo(transferSapiConfigurationInfo);

                try
                {
                    // Exceptions of the product's own type pass unchanged; anything else is logged
                    // with the file set content and wrapped.
                    ServerSite.PushFileSet(ref fileSet, true);
                }
                catch (PELVOVANExceptionBase)
                {
                    //just forward the serversite exception
                    throw;
                }
                catch (Exception ex)
                {
                    var fscontent = string.Format(UiText.Msg_TransferFileSetContent, fileSet);
                    PELVOVANContainer.CurrentLog.Error(fscontent, ex);
                    throw new PELVOVANExceptionBase(fscontent, null, true);
                }

                var configuration = new SapiConfiguration(
                    ServerSite, 
                    Guid.Empty, 
                    new Tuple<User, ReportingGroup, AcousticProfile>(null, null, null), 
                    null, 
                    SpeechEngineUsage.Recognition, 
                    newPackage);

                // Package files are installed before the row is inserted, so a failure here leaves
                // no package row and the package can be installed again.
                bool installSucceeded = InstallFiles(installSourcePath, newPackage, configuration, 
                    string.Format(UiText.Msg_SRPackageFilesetDescription_ReferenceName0_ProductId1, 
                                                                           packageInfo.Name, 
                                                                           packageInfo.ProductId));

                if (!installSucceeded)
                {
                    throw new PELVOVANExceptionBase(UiText.Msg_AnInstallationErrorOccurred, null, true);
                }

                try
                {
                    ServerSite.SRPackageAdapter.InsertObject(newPackage, false);
                }
                catch (PELVOVANExceptionBase)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    throw new PELVOVANExceptionBase(string.Format(UiText.Msg_GlobalSRPackageInsertionFailed, installSourcePath), ex, true);
                }

                PELVOVANContainer.CurrentLog.Info(UiText.Msg_SRPackageSuccessfullyInstalled);
            }
            catch (PELVOVANInvalidPropertyValueException ex)
            {
                throw new PELVOVANInvalidSpeechRecognitionPackageException(new SpeechRecognitionPackage(packageInfo), ex);
            }
            catch (PELVOVANExceptionBase)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PELVOVANInvalidSpeechRecognitionPackageException(new SpeechRecognitionPackage(packageInfo), ex);
            }

            return newPackage;
        }
        #endregion
    }
}
