using PELVOVAN.CentralRepository;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Ionic.Zip;
using log4net.Core;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.SapiBlobs;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.PersistenceContracts;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Core.Exceptions;
using System.Diagnostics.CodeAnalysis;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    // ReSharper disable once InconsistentNaming
    internal class UserAdministration : Administration, IUserAdministration
    {
        private ReportingGroupAdministration reportingGroupAdmin;

        private readonly byte[] acousticModelFileStreamType = new byte[] {65, 77, 1, 0}; // this is 'A', 'M', {FormatVersionMajor}, {FormatVersionMinor}

        public UserAdministration(PELVOVANDataSite dataSite, ReportingGroupAdministration inReportingGroupAdmin = null)
            : base(dataSite) { reportingGroupAdmin = inReportingGroupAdmin; }

        private ReportingGroupAdministration ReportingGroupAdmin()
        {
            if (reportingGroupAdmin == null)
            {
                reportingGroupAdmin = new ReportingGroupAdministration(ServerSite);
            }

            return reportingGroupAdmin;
        }

        /// <summary>
        ///     Returns a collection of Users.
        /// </summary>
        /// <returns>The collection of users.</returns>
        public UserCollection GetUsers() { return new UserCollection(ServerSite.UserAdapter.GetObjects()); }

        /// <summary>
        ///     This installs a user. After that, the user will be able to login. The changes will be saved to the database.
        /// </summary>
        /// <param name="user">The user object.</param>
        /// <param name="password">The clear text password.</param>
        /// <exception cref="PELVOVANUserAlreadyInstalledException">Thrown when the user with the logon name already exists in the database.</exception>
        /// <remarks>Only users marked as <see cref="User.IsAuthor"/> can create author accounts.</remarks>
        public void CreateUser(User user, string password)
        {
            PELVOVANContainer.Activation.ActivationInternalIsAllowedUserCreation(user.IsAuthor);

            var msg = $"Installing {nameof(User)} {user.LogonName}";

            using (ServerSite.CreateConnection(msg))
            {
                if (ServerSite.UserAdapter.GetUser(user.LogonName) != null)
                {
                    throw new PELVOVANUserAlreadyInstalledException(user);
                }

                user.PrepareForInsert();
                user.Id = User.NotInitializedId;
                user.Guid = Guid.NewGuid();

                user.SetPassword(password);

                ServerSite.UserAdapter.InsertObject(user);
                ServerSite.UserAdapter.ValidateObject(user);
                PELVOVANContainer.CurrentLog.Info($"Installed {user}.");
            }
        }

        /// <summary>
        ///     This installs a user. After that, the user will be able to login. The changes will be saved to the database.
        /// </summary>
        /// <param name="user">The user object.</param>
        /// <param name="passwordShadow">The hashed password.</param>
        /// <exception cref="PELVOVANUserAlreadyInstalledException">Thrown when the user with the logon name already exists in the database.</exception>
        /// <remarks>Only users marked as <see cref="User.IsAuthor"/> can create author accounts.</remarks>
        public void CreateUser(User user, byte[] passwordShadow)
        {
            PELVOVANContainer.Activation.ActivationInternalIsAllowedUserCreation(user.IsAuthor);

            var msg = $"Inserting {nameof(User)} {user}";

            using (ServerSite.CreateConnection(msg))
            {
                if (ServerSite.UserAdapter.GetUser(user.LogonName) != null)
                {
                    throw new PELVOVANUserAlreadyInstalledException(user);
                }

                user.PrepareForInsert();
                user.Id = User.NotInitializedId;
                user.Guid = Guid.NewGuid();

                user.SetPasswordShadow(passwordShadow);

                ServerSite.UserAdapter.InsertObject(user);
                PELVOVANContainer.CurrentLog.Info($"Installed {user}.");
            }
        }

        /// <summary>
        ///     Removes a user from the Recognizer Server. If the user has been removed, the user can not login anymore.
        /// </summary>
        /// <param name="logonName">The user to be removed.</param>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the specified user does not exist.</exception>
        public void RemoveUser(string logonName)
        {
            PELVOVANContainer.CurrentLog.Info($"Removing {nameof(User)} with {nameof(User.LogonName)} {logonName}.");

            var user = ServerSite.UserAdapter.GetUser(logonName);
            if (user == null)
            {
                throw new PELVOVANUserNotFoundException(logonName, true);
            }

            AbortJobs(User.NotInitializedId, user.Id, User.NotInitializedId);

            var profiles = ServerSite.AcousticProfileAdapter.GetUserProfiles(user);

            foreach (var acousticProfile in profiles)
            {
                UnassignAcousticModel(user, acousticProfile.Language, acousticProfile.DeviceType, acousticProfile);
            }

            ReportingGroupAdmin().RemoveAssignmentsForUser(user);

            ServerSite.UserAdapter.RemoveObject(user);

            PELVOVANContainer.CurrentLog.Info($"Removed {nameof(User)} {logonName}.");
        }

        /// <summary>
        ///     Checks password of the specified user and validates this user. If valid, returns the user and logs him in.
        /// </summary>
        /// <param name="password">The cleartext password.</param>
        /// <param name="logonName">The users logon name.</param>
        /// <param name="user">The authenticated user, or <see langword="null" /> if the authentication failed.</param>
        /// <returns>If the user was successfully authenticated or not.</returns>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the specified user does not exist.</exception>
        public AuthenticationResult AuthenticateUser(string logonName, string password, out User user)
        {
            user = ServerSite.UserAdapter.GetUser(logonName);
            if (user == null)
            {
                PELVOVANContainer.CurrentLog.Info($"User '{logonName}' was not found: no login.");

                return AuthenticationResult.UserNotFound;
            }

            var authenticationResult = user.VerifyPassword(password);

            switch (authenticationResult)
            {
                case AuthenticationResult.Authenticated:
                    PELVOVANContainer.CurrentLog.Info($"User '{logonName}' is authenticated.");

                    return authenticationResult;
                default:
                    PELVOVANContainer.CurrentLog.Info($"User '{logonName}' did not logged in, password did not match.");
                    user = null;

                    return authenticationResult;
            }
        }

        /// <summary>
        ///     Changes the user password to the specified password. The changes will be saved to the database.
        /// </summary>
        /// <param name="logonName">The users logon name.</param>
        /// <param name="newClearTextPassword">The new cleartext password</param>
        /// <exception cref="PELVOVANInternalErrorException">Thrown when the database update failed.</exception>
        public void ChangePassword(string logonName, string newClearTextPassword)
        {
            if (ServerSite.UserAdapter.ChangePassword(logonName, newClearTextPassword) == 0)
            {
                throw new PELVOVANInternalErrorException("Update failed.");
            }
        }

        /// <summary>
        ///     Gets a user bound to this instance of the datasite by logon name.
        /// </summary>
        /// <param name="logonName">The logon name of the user to locate</param>
        /// <returns>Bound <see cref="User" />.</returns>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the user does not exist.</exception>
        public User GetUser(string logonName)
        {
            var user = ServerSite.UserAdapter.GetUser(logonName);

            if (user == null)
            {
                throw new PELVOVANUserNotFoundException(logonName, Level.Info);
            }

            return user;
        }

        /// <summary>
        ///     Checks if a user exists with the specified logon name.
        /// </summary>
        /// <param name="logonName">The logon name of the user.</param>
        /// <returns>True if the specified user exists, false otherwise.</returns>
        public bool UserExists(string logonName) { return ServerSite.UserAdapter.UserExists(logonName); }

        /// <summary>
        ///     Updates the existing user. The user ID is automatically read from the supplied user.
        ///     Note that the login name and gender can not be modified.
        /// </summary>
        /// <param name="user">The installed <see cref="User" /> whose data is about to be updated.</param>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the user could not be queried.</exception>
        /// <exception cref="ArgumentException">Thrown when user is not installed in database.</exception>
        /// <exception cref="PELVOVANDatabaseException">Thrown when database operations fail.</exception>
        /// <exception cref="PELVOVANInternalErrorException">Thrown when internal inconsistencies are detected.</exception>
        /// <exception cref="ArgumentNullException">Thrown when updated user is null.</exception>
        /// <exception cref="PELVOVANGenderChangeIsNotPossibleException">Thrown when doing a gender change.</exception>
        /// <remarks>Only users marked as <see cref="User.IsAuthor"/> can set users to author status.</remarks>
        /// <seealso cref="User.VerifyPassword" />
        /// <seealso cref="ChangePassword" />
        public void UpdateUser(User user)
        {
            var msg = $"Updating user ID: {user.Id.ToString()}";

            using (ServerSite.CreateConnection(msg))
            {
                var dbUser = ServerSite.UserAdapter.GetObject(user.Id);

                if (dbUser == null)
                {
                    throw new PELVOVANUserNotFoundException(user.Id, true);
                }

                var changeAuthorFlag = false;

                if (!dbUser.IsAuthor && user.IsAuthor)
                {
                    changeAuthorFlag = true;
                }

                PELVOVANContainer.Activation.ActivationInternalIsAllowedUserCreation(changeAuthorFlag);

                if (user.Gender != dbUser.Gender)
                {
                    throw new PELVOVANGenderChangeIsNotPossibleException();
                }

                user.IncrementVersion();
                ServerSite.UserAdapter.UpdateObject(user);
            }
        }

        /// <summary>
        ///     Assigns an acoustic model to a user. Requires the corresponding base language pack to be installed
        ///     on server because the complete profile is copied to prevent race conditions.
        /// </summary>
        /// <param name="logonName">The logon name.</param>
        /// <param name="language">The language of the acoustic model.</param>
        /// <param name="deviceType">The device type of the acoustic model.</param>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the user with the specified logon name was not found.</exception>
        /// <exception cref="PELVOVANAcousticProfileAlreadyAssignedException">Thrown when an acoustic model is already present for the specified language and device type.</exception>
        /// <exception cref="PELVOVANInternalErrorException">There is no corresponding base language pack for the specified language.</exception>
        /// <exception cref="PELVOVANDatabaseException">Thrown when an internal error occurs.</exception>
        public void AssignAcousticModel(string logonName, SRLanguage language, InputDeviceType deviceType)
        {
            var msg = $"Assigning {nameof(AcousticProfile)} for {nameof(User)} {logonName}, {nameof(AcousticProfile.Language)}: {language}, {nameof(AcousticProfile.DeviceType)}: {deviceType}.";

            using (ServerSite.CreateConnection(msg))
            {
                var user = ServerSite.UserAdapter.GetUser(logonName);

                if (user == null)
                {
                    throw new PELVOVANUserNotFoundException(logonName, true);
                }

                AssignAcousticModel(user, language, deviceType);

                PELVOVANContainer.CurrentLog.Info($"Assigned {nameof(AcousticProfile)} for {nameof(User)} {logonName}, language: {language}, device: {deviceType}.");
            }
        }

        /// <summary>
        ///     Revokes an acoustic model from a user. Removes all locks and decodegroup configuration.
        /// </summary>
        /// <param name="logonName">The logon name.</param>
        /// <param name="language">The language of the acoustic model.</param>
        /// <param name="deviceType">The device type of the acoustic model.</param>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the user with the specified logon name was not found.</exception>
        /// <exception cref="PELVOVANAcousticProfileNotAssignedException">Thrown when the requested user does not have the specified acoustic model assigned.</exception>
        /// <exception cref="PELVOVANDatabaseException">Thrown when an internal error occurs.</exception>
        public void UnassignAcousticModel(string logonName, SRLanguage language, InputDeviceType deviceType)
        {
            var msg = $"Unassigning AcousticModel for User {logonName}";

            using (ServerSite.CreateConnection(msg))
            {
                PELVOVANContainer.CurrentLog.Info(msg);
                var user = ServerSite.UserAdapter.GetUser(logonName);

                if (user == null)
                {
                    throw new PELVOVANUserNotFoundException(logonName);
                }

                UnassignAcousticModel(user, language, deviceType, null);
                PELVOVANContainer.CurrentLog.Info($"Unassigned AcousticModel for User {logonName}");
            }
        }

        /// <summary>
        ///     Returns a list of acoustic models assigned to the specified user.
        /// </summary>
        /// <param name="logonName">The logon name for the user.</param>
        /// <returns>List of <see cref="AcousticProfile" /></returns>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the specified user does not exists.</exception>
        public AcousticProfileCollection GetAcousticModelAssignmentsForUser(string logonName)
        {
            var msg = $"Getting AM assignments for User {logonName}";

            using (ServerSite.CreateConnection(msg))
            {
                var user = ServerSite.UserAdapter.GetUser(logonName);

                if (user == null)
                {
                    throw new PELVOVANUserNotFoundException(logonName, true);
                }

                return ServerSite.AcousticProfileAdapter.GetUserProfiles(user);
            }
        }

        /// <summary>
        ///     Exports an acoustic model to a file or stream.
        /// </summary>
        /// <param name="outputStream">The file or stream to export to.</param>
        /// <param name="user">The user the acoustic model is assigned to.</param>
        /// <param name="profile">The acoustic profile which should be exported.</param>
        /// <exception cref="ArgumentNullException">user, profile or outputStream were null</exception>
        /// <exception cref="ArgumentException">Thrown when profile and user do not match.</exception>
        /// <exception cref="SerializationException">Thrown when any serialization failed</exception>
        /// <exception cref="PELVOVANDatabaseException">Thrown when error occurred.</exception>
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Impossible to fix. Mainly because ZipStream is writing only in Close/Dispose.")]
        public void ExportAcousticModel(Stream outputStream, User user, AcousticProfile profile)
        {
            var initMessage = $"exporting acoustic model from user {user.ToShortDescriptionString()} and profile {profile.ToShortDescriptionStringWithoutUserId()}";
            PELVOVANContainer.CurrentLog.Info($"Started {initMessage}");

            // just for comfortable updates. it's fast.
            outputStream.Write(acousticModelFileStreamType, 0, acousticModelFileStreamType.Length);

            // we need to write 4 bytes to the stream - remember their position to write the CRC afterwards.
            var crcPosition = outputStream.Position;
            outputStream.WriteUint(0);

            // all following streams are wrapped by the newly calculated stream.
            var tempFile = new TemporaryFile("tempConfigFile", KnownTemporaryDirectories.Misc.ToString());

            using (tempFile)
            {
                var tempConfigfile = new IniFile(tempFile.FullName, false);
                tempConfigfile.Set("User", "LogonName", user.LogonName);
                tempConfigfile.Set("User", "Language", profile.Language.ToString());

                // initialize config with all the required files (works with a NoLockDecodeGroup)
                var installer = new SapiConfiguration(ServerSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(user, null, profile), null, SpeechEngineUsage.Recognition, null);

                using (var crcStream = new CrcStream(outputStream))
                {
                    using (var zipOutputStream = new ZipOutputStream(crcStream, true))
                    {
                        var serializer = new DataContractSerializer(typeof(AcousticModelExportImportMetadata), typeof(AcousticModelExportImportMetadata).Name, "http://vendor.example/recserver/datamanagementapi/persistencecontracts");
                        zipOutputStream.PutNextEntry("metadata");

                        // always start with writing the metadata for validation
                        serializer.WriteObject(zipOutputStream, new AcousticModelExportImportMetadata(user, profile));
                        var fileCount = 0;

                        var fileSet = new FileSet(msg: initMessage);

                        foreach (var currentSapiFile in installer.InstallerDictionary.Values)
                        {
                            if (!currentSapiFile.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile))
                            {
                                continue;
                            }

                            if (!ServerSite.FileExists(currentSapiFile.DatabasePath))
                            {
                                if (!currentSapiFile.IsOptional)
                                {
                                    var errMsg = $"A mandatory file was not found on the server: '{currentSapiFile.DatabasePath}'!";
                                    PELVOVANContainer.CurrentLog.Error(errMsg);
                                    throw new FileNotFoundException(errMsg);
                                }

                                continue;
                            }

                            // we need to iterate over the file set a second time because use of streams inside the FileSet Action wasn't working
                            var generatedServerPath = $"tr8an3d_{fileCount}";
                            fileCount++;
                            tempConfigfile.Set("FileList", generatedServerPath, currentSapiFile.Key);
                            fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo {SourceServerPath = currentSapiFile.DatabasePath, FileDescription = currentSapiFile.DatabasePath, DestinationServerPath = generatedServerPath});
                        }

                        // FileSet is created, so lets do the export
                        PullFileResult result = PullFileResult.Failure;
                        try
                        {
                            result = ServerSite.PullFileSet(ref fileSet, true);

                            if (result == PullFileResult.Success)
                            {
                                var exportMsg = File.ReadAllBytes(tempConfigfile.Filename);
                                zipOutputStream.PutNextEntry("FileList");
                                zipOutputStream.Write(exportMsg, 0, exportMsg.Length);

                                // iterate over filetransferinfos
                                foreach (var fileTransInfo in fileSet.FileTransferInfos)
                                {
                                    var fileCopyArray = File.ReadAllBytes(fileTransInfo.SourceFileSystemPath);
                                    zipOutputStream.PutNextEntry(fileTransInfo.DestinationServerPath);
                                    zipOutputStream.Write(fileCopyArray, 0, fileCopyArray.Length);
                                }
                            }
                        }
                        finally
                        {
                            foreach (var fileTransInfo in fileSet.FileTransferInfos)
                            {
                                File.Delete(fileTransInfo.SourceFileSystemPath);
                            }

                            // clean up
                            Directory.Delete(TemporaryFileSystemInfo.GetFolder("PELVOVAN_FileSet_" + fileSet.FileSetId.ToString()));

                            if (result != PullFileResult.Success)
                            {
                                throw new PELVOVANInternalErrorException($"There was an error exporting {fileSet}: '{result}'.");
                            }
                        }
                    }

                    // write CRC
                    var crc = crcStream.WriteCrc;
                    outputStream.Seek(crcPosition, SeekOrigin.Begin);
                    outputStream.WriteUint(crc);
                }
            }

            PELVOVANContainer.CurrentLog.Info(initMessage + " finished.");
        }

        /// <summary>
        ///     Queries the exported acoustic model from the specified file. Returns the profile and user information.
        /// </summary>
        /// <param name="inputStream">The stream containing the acoustic model.</param>
        /// <param name="user">A reference to a user object where the user from the acoustic model will be bound to (may be <see langword="null" />).</param>
        /// <param name="profile">A reference to a acousticmodel object where the acoustic model from the acoustic model will be bound to (may be <see langword="null" />).</param>
        /// <exception cref="ArgumentNullException">inputStream was null.</exception>
        /// <exception cref="SerializationException">Thrown when the inputstream does not contain the needed CRC. When the CRC was bad or when the acoustic model was corrupt.</exception>
        public void QueryExportedAcousticModel(Stream inputStream, out User user, out AcousticProfile profile)
        {
            PELVOVANContainer.CurrentLog.Info("Started UserAdministration.QueryExportedAcousticModel.");

            if (inputStream == null)
            {
                PELVOVANContainer.CurrentLog.Error("QueryExportedAcousticModel: stream was null.");
                throw new ArgumentNullException(nameof(inputStream), @"Supplied query stream was null.");
            }

            ImportExportAcousticModel(inputStream, null, out user, out profile, false);

            PELVOVANContainer.CurrentLog.Info("Finished UserAdministration.QueryExportedAcousticModel.");
        }

        /// <summary>
        ///     Imports the exported AcousticModel into the specified user. If the user specified another logon name than
        ///     the one which is contained in the acoustic model file, the specified user will be used instead of the original one.
        ///     The imported acoustic model will
        ///     over write any existing acoustic model for the concretely same
        ///     language and device type which is assigned to the user.
        /// </summary>
        /// <remarks>The user has to have the same <see cref="User.Gender" /> like the exported one.</remarks>
        /// <param name="logonName">The logon name of the destination user.</param>
        /// <param name="inputStream">The stream containing the acoustic model.</param>
        /// <exception cref="ArgumentNullException">inputStream was null.</exception>
        /// <exception cref="SerializationException">Thrown when the inputstream does not contain the needed CRC. When the CRC was bad or when the acoustic model was corrupt.</exception>
        /// <exception cref="PELVOVANUserNotFoundException">user in inputStream did not exist</exception>
        /// <exception cref="PELVOVANInternalErrorException">gender of the user to be installed did not match the one in inputStream</exception>
        /// <exception cref="PELVOVANAcousticProfileNotAssignedException">user has no assigned acoustic profile for the check (base-)language of an input file with acoustic checkpoints to keep</exception>
        /// <exception cref="PELVOVANDatabaseException">Thrown when an internal error occurs.</exception>
        public void ImportAcousticModel(string logonName, Stream inputStream)
        {
            PELVOVANContainer.CurrentLog.Info("Started UserAdministration.ImportAcousticModel.");

            if (inputStream == null)
            {
                PELVOVANContainer.CurrentLog.Error("ImportAcousticModel: stream was null.");
                throw new ArgumentNullException(nameof(inputStream), @"Supplied query stream was null.");
            }

            User user = null;
            AcousticProfile profile = null;

            ImportExportAcousticModel(inputStream, logonName, out user, out profile, true);

            PELVOVANContainer.CurrentLog.Info("Finished UserAdministration.ImportAcousticModel.");
        }

        /// <summary>
        ///     Reads the file list of the provided acoustic model file and returns the entry name of the audio blob.
        /// </summary>
        /// <param name="zis">The zip stream of the exported acoustic model.</param>
        /// <returns>The entry name of the audio blob.</returns>
        private static string GetAudioBlobFileName(ZipInputStream zis)
        {
            var prevStreamPosition = zis.Position;
            zis.Position = 0;
            var iniFileName = string.Empty;

            using (var tempDir = new TemporaryDirectory("AMAudioIni", KnownTemporaryDirectories.AcousticModelIni.ToString()))
            {
                ZipEntry entry;

                // search for the file list in the zip folder
                do
                {
                    entry = zis.GetNextEntry();
                } while (entry != null && !entry.FileName.Equals("FileList"));

                if (entry == null || !entry.FileName.Equals("FileList"))
                {
                    throw new SerializationException("Did not find 'FileList'");
                }

                var index = 1;

                do
                {
                    iniFileName = Path.Combine(tempDir.FullName, $"FileList_{index.ToString()}.ini");
                    index++;
                } while (File.Exists(iniFileName));

                const int bufferLength = 2048;
                var buffer = new byte[bufferLength];

                using (var fileStream = File.Create(iniFileName))
                {
                    var entryBytesToCopy = entry.UncompressedSize;
                    var actualBytesCopied = 0;

                    while (entryBytesToCopy > 0)
                    {
                        actualBytesCopied = zis.Read(buffer, 0, (int)Math.Min(entryBytesToCopy, bufferLength));
                        entryBytesToCopy -= actualBytesCopied;
                        fileStream.Write(buffer, 0, actualBytesCopied);
                    }
                }

                var fileConfig = new IniFile(iniFileName, false);
                var entryNames = fileConfig.GetKeyNames("FileList");

                foreach (var entryName in entryNames)
                {
                    if (fileConfig.GetString("FileList", entryName, null).Equals("AMAudio.blob"))
                    {
                        zis.Position = prevStreamPosition;

                        return entryName;
                    }
                }
            }

            zis.Position = prevStreamPosition;

            throw new SerializationException("Did not find the audio blob in 'FileList'");
        }

        /// <summary>
        ///     Combines the folder with the relative entry name and ensures the result stays inside the folder.
        /// </summary>
        /// <param name="baseFolder">The folder the entry belongs to.</param>
        /// <param name="relativePath">The entry name.</param>
        /// <returns>The full path of the entry inside the folder.</returns>
        private static string GetPathInsideFolder(string baseFolder, string relativePath)
        {
            var fullBase = Path.GetFullPath(baseFolder);

            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullBase += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(fullBase, relativePath));

            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new SerializationException($"Invalid entry name '{relativePath}' in acoustic model file.");
            }

            return fullPath;
        }

        /// <summary>
        ///     Calculates the audio duration in seconds of the provided acoustic model file.
        /// </summary>
        /// <param name="zis">The zip stream of the exported acoustic model.</param>
        /// <returns>Duration of the audio in seconds.</returns>
        private static long GetAcousticModelAudioDuration(ZipInputStream zis)
        {
            var prevStreamPosition = zis.Position;
            zis.Position = 0;

            // get the AMAudio.blob name from the metadata
            var blobControlFileName = GetAudioBlobFileName(zis);

            ZipEntry entry;

            // search for the file in the zip folder
            do
            {
                entry = zis.GetNextEntry();
            } while (entry != null && !entry.FileName.Equals(blobControlFileName));

            long length = 0;

            if ((entry != null) && entry.FileName.Equals(blobControlFileName))
            {
                var amAudio = new AM(zis);
                length = amAudio.GetAcousticAdaptMaterialSeconds();
            }

            // restore the previous stream position
            zis.Position = prevStreamPosition;

            return length;
        }

        /// <summary>
        ///     Assigns an acoustic model to a user. It is required that the corresponding base language pack
        ///     has been installed to the server.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="language">The language of the acoustic model.</param>
        /// <param name="deviceType">The device type of the acoustic model.</param>
        /// <exception cref="PELVOVANAcousticProfileAlreadyAssignedException">Thrown when an acoustic model is already present for the specified language and device type.</exception>
        private void AssignAcousticModel(User user, SRLanguage language, InputDeviceType deviceType)
        {
            var msg = $"Assigning {nameof(AcousticProfile)} for {nameof(User)} {user}, {nameof(AcousticProfile.Language)}: {language}, {nameof(AcousticProfile.DeviceType)}: {deviceType}.";

            using (ServerSite.CreateConnection(msg))
            {
                var prof = GetAcousticModelAssignmentsForUser(user.LogonName);

                if (prof.Contains(language, deviceType))
                {
                    throw new PELVOVANAcousticProfileAlreadyAssignedException(user.LogonName, prof.First<AcousticProfile>(fak => (fak.Language == language) && (fak.DeviceType == deviceType)));
                }

                // main assign code
                var clonedProfile = new AcousticProfile(user, language, deviceType, 0, 0);
                clonedProfile.PrepareForInsert();

                try
                {
                    var basePack = ServerSite.SRPackageAdapter.GetPackageByLanguage(clonedProfile.Language);

                    if (basePack == null)
                    {
                        throw new PELVOVANInternalErrorException($"Unable to assign acoustic model of language '{clonedProfile.Language}' for user '{user}': No corresponding Base Language Pack was found on the server.");
                    }

                    clonedProfile.IsValid = false;
                    ServerSite.AcousticProfileAdapter.InsertObject(clonedProfile);
                    
                    var installer = new SapiConfiguration(ServerSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(user, null, clonedProfile), null, SpeechEngineUsage.Recognition, basePack);
                    var fileSet = new FileSet($"Copy standard files for assigning {nameof(AcousticProfile)} for {nameof(User)} {user.ToShortDescriptionString()}, {clonedProfile.ToShortDescriptionStringWithoutUserId()}.");
                    fileSet.Action = () =>
                                     {
                                         ServerSite.AcousticProfileAdapter.ValidateObject(clonedProfile);

                                         return true;
                                     };

                    foreach (var currentSapiFile in installer.InstallerDictionary.Values)
                    {
                        if (!currentSapiFile.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile))
                        {
                            continue;
                        }

                        if (!currentSapiFile.IsInstallable)
                        {
                            continue;
                        } // ignore missing files.

                        // get source file from base language pack.
                        var modelSapiFile = installer.InstallerDictionary[currentSapiFile.CopyOf];

                        // copy file from base language pack to new instance of AcousticProfile.
                        var fileTransferInfo = new FileSet.FileTransferInfo();
                        fileTransferInfo.SourceServerPath = modelSapiFile.DatabasePath;
                        fileTransferInfo.DestinationServerPath = currentSapiFile.DatabasePath;
                        fileTransferInfo.FileDescription = $"{user.LogonName}, language: {clonedProfile.Language}, device: {clonedProfile.DeviceType}.";
                        fileSet.AddFileTransferInfo(fileTransferInfo);
                    }

                    ServerSite.CopyFileSet(fileSet);
                }
                catch (Exception e)
                {
                    var exMsg = $"Unable to assign AcousticModel to {nameof(User)} {user.LogonName}";
                    throw new PELVOVANInternalErrorException(exMsg, e, true);
                }
            }
        }

        /// <summary>
        ///     Revokes an acoustic model from a user.
        /// </summary>
        /// <param name="user">The logon name.</param>
        /// <param name="language">The language of the acoustic model.</param>
        /// <param name="deviceType">The device type of the acoustic model.</param>
        /// <param name="profile">A pregenerated AcousticProfile object. Only used when this function was called inside another function. Useful to speed up performance of the overall operation.</param>
        /// <exception cref="PELVOVANUserNotFoundException">Thrown when the user with the specified logon name was not found.</exception>
        /// <exception cref="PELVOVANAcousticProfileNotAssignedException">Thrown when the requested user does not have the specified acoustic model assigned.</exception>
        /// <exception cref="PELVOVANDatabaseException">Thrown when an internal error occurs.</exception>
        private void UnassignAcousticModel(User user, SRLanguage language, InputDeviceType deviceType, AcousticProfile profile)
        {
            PELVOVANContainer.CurrentLog.Info($"Unassigning {nameof(AcousticProfile)} for {nameof(User)} {user.LogonName}.");

            try
            {
                if (profile == null)
                {
                    profile = ServerSite.AcousticProfileAdapter.GetUserProfile(user, language, deviceType);

                    if (profile == null)
                    {
                        throw new PELVOVANAcousticProfileNotAssignedException(user.LogonName, language, deviceType);
                    }
                }

                var installer = new SapiConfiguration(ServerSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(user, null, profile), null, SpeechEngineUsage.Recognition, null);
                var filesToBeRemoved = new List<FileInfoData>();

                using (ServerSite.CreateTransaction("GetFileInfos on delete"))
                {
                    foreach (var currentSapiFile in installer.InstallerDictionary.Values)
                    {
                        FileMetaInfo info = null;
                        FileInfoBase fileInfo = null;

                        if (currentSapiFile.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile) == false)
                        {
                            continue;
                        }

                        if (ServerSite.GetFileInfo(currentSapiFile.DatabasePath, out info, out fileInfo))
                        {
                            filesToBeRemoved.Add(new FileInfoData(info, fileInfo));
                            continue;
                        }

                        if (currentSapiFile.IsOptional)
                        {
                            continue;
                        }

                        var errMsg = $"Unable to query file '{currentSapiFile.DatabasePath}': file was not found on the server.";

                        throw new PELVOVANInternalErrorException(errMsg);
                    }
                }

                // abort async jobs blocking removal
                AbortJobs(User.NotInitializedId, user.Id, profile.Id);

                try
                {
                    ServerSite.AcousticProfileAdapter.RemoveObject(profile);
                }
                catch (Exception e)
                {
                    PELVOVANContainer.CurrentLog.Warn($"Unable to remove object {profile}.", e);
                    throw;
                }

                ServerSite.RemoveFileCollection(filesToBeRemoved);
            }
            catch (PELVOVANAcousticProfileNotAssignedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new PELVOVANInternalErrorException($"Unable to unassign AcousticModel from user '{user.LogonName}'.", e, true);
            }
        }

        /// <summary>
        ///     Validates an exported acoustic model stream and reads its user and profile. On import, installs the contained files for the specified user.
        /// </summary>
        private void ImportExportAcousticModel(Stream inputStream, string paramLogonName, out User user, out AcousticProfile profile, bool operationImport)
        {
            const int bufferSize = 1024;
            PELVOVANContainer.CurrentLog.Info("Started UserAdministration.ImportExportAcousticModel.");

            // well, then let's just check if there is an acoustic model version
            var fileCheckLanguage = new byte[acousticModelFileStreamType.Length];

            if (inputStream.Read(fileCheckLanguage, 0, fileCheckLanguage.Length) < 4) // 'A'=65=0x41; 'M'=77=0x4d
            {
                PELVOVANContainer.CurrentLog.Error("Received inputStream could not be matched. is it really an AcousticModel stream?");
                throw new SerializationException("Supplied stream is not an exported acoustic or language model file.");
            }

            // check the file type and the format version
            for (var i = 0; i < fileCheckLanguage.Length; i++)
            {
                if (fileCheckLanguage[i] == acousticModelFileStreamType[i])
                {
                    continue;
                }

                if (i < 2)
                {
                    PELVOVANContainer.CurrentLog.Error("Received inputStream could not be matched. is it really an AcousticModel stream?");
                    throw new SerializationException("Supplied stream is not an exported acoustic or language model file.");
                }

                var currentFormatVersion = $"{acousticModelFileStreamType[2]}.{acousticModelFileStreamType[3]}";
                var streamFormatVersion = $"{fileCheckLanguage[2]}.{fileCheckLanguage[3]}";

                PELVOVANContainer.CurrentLog.Error($"Unable to load {nameof(AcousticProfile)} from supplied stream: unsupported version (is {streamFormatVersion} should be {currentFormatVersion}).");
                throw new PELVOVANUnsupportedVersionException(currentFormatVersion, streamFormatVersion);
            }

            var expectedCrc = inputStream.ReadUint();
            var startAMStream = inputStream.Position;

            // to check now if the crc is valid, open a CrcStream and check if its the same as we previously read
            using (var crcStream = new CrcStream(inputStream))
            {
                var randomBuffer = new byte[bufferSize];

                do
                {
                } while (crcStream.Read(randomBuffer, 0, randomBuffer.Length) == randomBuffer.Length);

                if (crcStream.ReadCrc != expectedCrc)
                {
                    PELVOVANContainer.CurrentLog.Error($"Bad crc in {nameof(AcousticProfile)}.");
                    throw new SerializationException("Failed to check crc on given file");
                }
            }

            try
            {
                profile = null;

                // preset user to null to indicate the caller if they exist or not! 
                user = null;

                // declare the entry as global field since after the unsuccessfull metadata deserialization we want to proceed reading the streams
                ZipEntry entry;

                // now try to deserialize the Metadata. If this fails, we take the binary way
                var metaDataRead = false;

                try
                {
                    inputStream.Seek(startAMStream, SeekOrigin.Begin);

                    using (var zipStream = new ZipInputStream(inputStream, true))
                    {
                        entry = zipStream.GetNextEntry();

                        if (entry.FileName.Equals("metadata"))
                        {
                            var inputBuffer = new byte[entry.UncompressedSize];
                            zipStream.Read(inputBuffer, 0, (int)entry.UncompressedSize);

                            using (var reader = XmlDictionaryReader.CreateTextReader(inputBuffer, new XmlDictionaryReaderQuotas()))
                            {
                                var serializer = new DataContractSerializer(typeof(AcousticModelExportImportMetadata), typeof(AcousticModelExportImportMetadata).Name, "http://vendor.example/recserver/datamanagementapi/persistencecontracts");
                                var aModel = (AcousticModelExportImportMetadata)serializer.ReadObject(reader);

                                if (aModel.AcousticProfileUserId.Equals(Guid.Empty))
                                {
                                    throw new SerializationException("Did not find ticket head 'AcousticProfile'");
                                }

                                if (aModel.UserId.Equals(Guid.Empty) || string.IsNullOrEmpty(aModel.LogonName))
                                {
                                    throw new SerializationException("Did not find ticket head 'User'");
                                }

                                // do not validate the user because this only Queries the data
                                // fill output with data
                                user = aModel.GetUserFromData();
                                profile = aModel.GetAcousticProfileFromData();
                            }
                        }
                        else
                        {
                            throw new SerializationException("Did not find ticket head 'AcousticProfile'");
                        }
                    }
                }
                catch
                {
                    metaDataRead = true;
                }

                // the metadata could not be read, so read the binary serialized data instead
                if (metaDataRead)
                {
                    inputStream.Seek(startAMStream, SeekOrigin.Begin);

                    using (var zipStream = new ZipInputStream(inputStream, true))
                    {
                        var binFormatter = (IFormatter)new BinaryFormatter();
                        ((BinaryFormatter)binFormatter).Binder = new SerializationTypeConverter();

                        // get User binary serialized info
                        entry = zipStream.GetNextEntry();

                        if (entry.FileName.Equals("User"))
                        {
                            user = (User)binFormatter.Deserialize(zipStream);
                        }
                        else
                        {
                            throw new SerializationException("Did not find ticket head 'User'");
                        }

                        if (user.Guid.Equals(Guid.Empty) || string.IsNullOrEmpty(user.LogonName))
                        {
                            throw new SerializationException("Did not find ticket head 'User'");
                        }

                        // get acousticprofile binary serialized info
                        entry = zipStream.GetNextEntry();

                        if (entry.FileName.Equals("AcousticProfile"))
                        {
                            profile = (AcousticProfile)binFormatter.Deserialize(zipStream);
                        }
                        else
                        {
                            throw new SerializationException("Did not find ticket head 'AcousticProfile'");
                        }
                    }
                }

                using (var interestStream = new ZipInputStream(inputStream, true))
                {
                    // get AM duration and set it as material used for adaptation seconds.
                    profile.MaterialUsedForAdaptationSeconds = GetAcousticModelAudioDuration(interestStream);

                    // if this is an import, check if the language and user information is present in the server
                    if (operationImport)
                    {
                        // copy the supplied login name to a new variable for simplicity
                        var logonNameToImportTo = paramLogonName;

                        // search for EXISTING user by login name
                        var userToAssign = GetUser(logonNameToImportTo);

                        if (userToAssign == null)
                        {
                            throw new PELVOVANUserNotFoundException(logonNameToImportTo, true);
                        }

                        if (userToAssign.Gender != user.Gender)
                        {
                            throw new PELVOVANInternalErrorException($"Gender of given user '{logonNameToImportTo}' was '{userToAssign.Gender}' when importing, but '{user.Gender}' was specified in inputStream. Aborting installation of acoustic model.");
                        }

                        // check if the user already has an AcousticModel assigned
                        var assignedAcousticModels = GetAcousticModelAssignmentsForUser(logonNameToImportTo);

                        // select same language and device type from user
                        var langToAssign = profile.Language;
                        var deviceToAssign = profile.DeviceType;

                        // search for an equivalent profile
                        var equivalentChildProfile = assignedAcousticModels.Find(fak => (fak.Language == langToAssign) && (fak.DeviceType == deviceToAssign));

                        if (equivalentChildProfile == null)
                        {
                            throw new PELVOVANAcousticProfileNotAssignedException(logonNameToImportTo, profile.Language, profile.DeviceType);
                        }

                        // since we want to overwrite the AcousticModelFiles with the ones which are to be installed, change the users AcousticProfile references
                        equivalentChildProfile.MaterialUsedForAdaptationSeconds = profile.MaterialUsedForAdaptationSeconds;
                        equivalentChildProfile.Version++;

                        // we need to extract all other StreamData as Files into the AcousticProfile VersionFolder before installing
                        var tempDir = new TemporaryDirectory("ExtractedAMStream", KnownTemporaryDirectories.Misc.ToString());

                        using (tempDir)
                        {
                            // extract the remaining entries into the temporary directory
                            entry = interestStream.GetNextEntry();

                            const int bufferLength = 65536;
                            var buffer2 = new byte[bufferLength];

                            while (entry != null)
                            {
                                using (var fileStream = File.Create(GetPathInsideFolder(tempDir.FullName, entry.FileName)))
                                {
                                    var entryBytesToCopy = entry.UncompressedSize;
                                    var actualBytesCopied = 0;

                                    while (entryBytesToCopy > 0)
                                    {
                                        actualBytesCopied = interestStream.Read(buffer2, 0, (int)Math.Min(entryBytesToCopy, bufferLength));
                                        entryBytesToCopy -= actualBytesCopied;
                                        fileStream.Write(buffer2, 0, actualBytesCopied);
                                    }
                                }

                                entry = interestStream.GetNextEntry();
                            }

                            // get our config file constructed with filesystem language/checkpointfile data so that we dont need to query the file data from our instances
                            var configFilename = Path.Combine(tempDir.FullName, "FileList");

                            if (!File.Exists(configFilename))
                            {
                                throw new SerializationException("Did not find 'Filelist'");
                            }

                            var fileConfig = new IniFile(configFilename, false);
                            var entryNames = fileConfig.GetKeyNames("FileList");

                            var fileList = new Dictionary<string, string>();

                            foreach (var entryName in entryNames)
                            {
                                var temporaryKeyName = fileConfig.GetString("FileList", entryName, null);

                                if (string.IsNullOrWhiteSpace(temporaryKeyName))
                                {
                                    continue;
                                }

                                var TemporarySerializedFilePath = GetPathInsideFolder(tempDir.FullName, entryName);

                                if (!File.Exists(TemporarySerializedFilePath))
                                {
                                    throw new SerializationException($"Unable to install language file: did find file '{entryName}' but without content.");
                                }

                                fileList.Add(temporaryKeyName, entryName);
                            }
                            

                            // verify if all required files were extracted
                            var installer = new SapiConfiguration(ServerSite, Guid.Empty, new Tuple<User, ReportingGroup, AcousticProfile>(userToAssign, null, equivalentChildProfile), null, SpeechEngineUsage.Recognition, null);
                            foreach (var currentSapiFile in installer.InstallerDictionary)
                            {
                                if (!currentSapiFile.Value.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile) || (fileList.ContainsKey(currentSapiFile.Key)) || currentSapiFile.Value.IsOptional)
                                {
                                    continue;
                                }

                                throw new SerializationException(string.Format("Unable to deserialize language file: mandatory file '{0}' was not int the original assigned SAPI folder", currentSapiFile.Key));
                            }

                            // build up the fileset to install to the server
                            var fileSetMsgOut = $"{nameof(User)} {userToAssign.LogonName}, {nameof(AcousticProfile)} {equivalentChildProfile.Language}/{equivalentChildProfile.DeviceType}";
                            var fileSetAudioPath = new FileSet(fileSetMsgOut, true);
                            var fileListToWipeOnOverwrite = new List<FileInfoData>();

                            using (ServerSite.CreateTransaction("Extraction of previous installed AM"))
                            {
                                foreach (var currentSapiFile in installer.InstallerDictionary)
                                {
                                    var filename = currentSapiFile.Key;
                                    var coreFile = currentSapiFile.Value;

                                    if (!coreFile.HasFlag(FilePropertyFlags.PelvovanAcousticModelFile))
                                    {
                                        continue;
                                    }

                                    FileMetaInfo info = null;
                                    FileInfoBase fileInfo = null;

                                    // check mandatory files exist on package server
                                    if (!ServerSite.GetFileInfo(coreFile.DatabasePath, out info, out fileInfo))
                                    {
                                        if (!coreFile.IsOptional)
                                        {
                                            throw new PELVOVANInternalErrorException($"Unable to query file metadata for '{coreFile.DatabasePath}': file was not found on the server.");
                                        }
                                    }

                                    if (fileList.ContainsKey(filename))
                                    {
                                        var extractedFile = Path.Combine(tempDir.FullName, fileList[filename]);
                                        fileSetAudioPath.AddFileTransferInfo(new FileSet.FileTransferInfo {SourceFileSystemPath = extractedFile, DestinationServerPath = coreFile.DatabasePath, FileDescription = fileSetMsgOut});

                                        continue;
                                    }

                                    if (!ServerSite.FileExists(coreFile.DatabasePath))
                                    {
                                        continue;
                                    }

                                    fileListToWipeOnOverwrite.Add(new FileInfoData(info, fileInfo));
                                }
                            }

                            // copy prepared filelist to server
                            fileSetAudioPath.Action = () =>
                                                      {
                                                          ServerSite.RemoveFileCollection(fileListToWipeOnOverwrite);
                                                          ServerSite.AcousticProfileAdapter.UpdateObject(equivalentChildProfile);

                                                          return true;
                                                      };

                            ServerSite.PushFileSet(ref fileSetAudioPath);
                        }
                    }

                    PELVOVANContainer.CurrentLog.Info("Finished UserAdministration.ImportExportAcousticModel.");
                }
            }
            catch (PELVOVANExceptionBase)
            {
                throw;
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Unable to import/export AcousticModel.", e);
                throw new SerializationException("Invalid stream format and/or corrupted stream.", e);
            }

            PELVOVANContainer.CurrentLog.Info($"Successfully processed exported {nameof(AcousticProfile)}.");
        }
    }
}
