using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
	internal abstract partial class PELVOVANDataSite : IDisposable, IRSDKDataSite
	{
		// Files whose last access time is older than this get their access time refreshed when they are read.
		private static readonly TimeSpan fileTouchInterval = TimeSpan.FromDays(1);

		// This can be set individually for test purposes.
		private static int tooOldFileAgeInMinutes = 120;

		/// <summary>
		/// These are static and shared by every site in the process.
		/// </summary>
		private static TimeSpan cleanupInterval = TimeSpan.FromMinutes(60);
		private static DateTime lastCleanupTime = DateTime.MinValue;

		// Marker of the session folders within the paths of the session files (followed by the session GUID).
		private const string SessionFolderMarker = "\\SessionDataFiles\\";

		/// <summary>
		/// The top entry is the innermost open connection or transaction. All entries belong to one
		/// thread, because other threads wait until the stack is empty. Compound peek-and-push or
		/// peek-and-pop steps lock on the stack itself.
		/// </summary>
		protected readonly ConcurrentStack<IDatabaseConnection> ConnectionStack = new ConcurrentStack<IDatabaseConnection>();
		private readonly OpenConnectionAdapter openConnectionTable;
		private readonly string processDescription;
		/// <summary>
		/// Also the lock object of AcquireConnection.
		/// </summary>
		private readonly Random random = new Random();

		private DbConnectionInfo dbConnectionInfo;
		private AcousticAdaptationAdapter acousticAdaptationAdapter;
		private AcousticProfileAdapter acousticProfileAdapter;
		private BackendNodeAdapter backendNodeAdapter;
		private DataCollectionAdapter dataCollectionAdapter;
		private DeferredRecognitionAdapter deferredRecognitionAdapter;
		private OpenConnectionAdapter openConnectionAdapter;
		private ReportingGroupAdapter reportingGroupAdapter;
		private ReportingGroupAdaptationAdapter reportingGroupAdaptationAdapter;
		private ReportingGroupAssignmentAdapter reportingGroupAssignmentAdapter;
		private SRPackageAdapter srPackageAdapter;
		private SystemSettingsAdapter systemSettingsAdapter;
		private TextBlockAdapter textBlockAdapter;
		private TopicPackageAdapter topicPackageAdapter;
		private UnknownWordAdapter unknownWordAdapter;
		private UnknownWordOccurrenceAdapter unknownWordOccurrenceAdapter;
		private UserAdapter userAdapter;
		private SystemInformationAdapter systemInformationAdapter;
		private FileMetaInfoAdapter fileMetaInfoAdapter;
		private FileInfoBaseAdapter fileInfoAdapter;
		private IFileManager fileManager;

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Closing connection is needed in case of failure.")]
		protected PELVOVANDataSite(DbConnectionInfo connectionInfo)
		{
			// Any failure disposes the partly built site, which also calls the abstract Close of
			// the derived class, and then rethrows.
			try
			{
				dbConnectionInfo = connectionInfo;
				acousticAdaptationAdapter = new AcousticAdaptationAdapter(this);
				acousticProfileAdapter = new AcousticProfileAdapter(this);
				backendNodeAdapter = new BackendNodeAdapter(this);
				dataCollectionAdapter = new DataCollectionAdapter(this);
				deferredRecognitionAdapter = new DeferredRecognitionAdapter(this);
				fileMetaInfoAdapter = new FileMetaInfoAdapter(this);
				fileInfoAdapter = new FileInfoBaseAdapter(this);
				openConnectionAdapter = new OpenConnectionAdapter(this);
				reportingGroupAdapter = new ReportingGroupAdapter(this);
				reportingGroupAdaptationAdapter = new ReportingGroupAdaptationAdapter(this);
				reportingGroupAssignmentAdapter = new ReportingGroupAssignmentAdapter(this);
				srPackageAdapter = new SRPackageAdapter(this);
				systemSettingsAdapter = new SystemSettingsAdapter(this);
				textBlockAdapter = new TextBlockAdapter(this);
				topicPackageAdapter = new TopicPackageAdapter(this);
				unknownWordAdapter = new UnknownWordAdapter(this);
				unknownWordOccurrenceAdapter = new UnknownWordOccurrenceAdapter(this);
				userAdapter = new UserAdapter(this);
				systemInformationAdapter = new SystemInformationAdapter(this);
				// The value is static, so every construction resets it to 120 minutes for all
				// sites in the process, including a value set earlier for tests.
				TooOldFileAgeInMinutes = 120;
				processDescription = ProcessHelper.GetProcessDescription(PELVOVANContainer.ProcessInfo);
				openConnectionTable = new OpenConnectionAdapter(this);
			}
			catch (Exception exception)
			{
				Dispose();
				PELVOVANConstructorFailedException.NotifyConstructorFailed(this, exception);
				throw;
			}
		}

		public DbConnectionInfo ConnectionInfo
		{
			get
			{
				return dbConnectionInfo;
			}
		}

		/// <summary>
		///     Connection can be null, if the derived class was not able to establish a connection.
		/// </summary>
		public bool IsAvailable
		{
			get
			{
				return !(DataBaseConnection == null);
			}
		}

		public int FileMetaInfoDescriptionMaxLength
		{
			get
			{
				return FileMetaInfoAdapter.FileMetaInfoDescriptionMaxLength;
			}
		}

		public int FileMetaInfoFileURIMaxLength
		{
			get
			{
				return FileMetaInfoAdapter.FileMetaInfoFileURIMaxLength;
			}
		}

		public int FileInfoFileFullPathMaxLength
		{
			get
			{
				return FileInfoAdapter.FileInfoFileFullPathMaxLength;
			}
		}

		internal static int TooOldFileAgeInMinutes
		{
			get
			{
				return tooOldFileAgeInMinutes;
			}

			set
			{
				tooOldFileAgeInMinutes = value;
			}
		}

		internal string SiteName
		{
			get
			{
				// This falls back to the type name when no connection was established.
				return string.Format(CultureInfo.InvariantCulture, "Datasite {0}", (DataBaseConnection == null) ? GetType().Name : DataBaseConnection.Database);
			}
		}

		internal AcousticAdaptationAdapter AcousticAdaptationAdapter
		{
			get
			{
				return acousticAdaptationAdapter;
			}
		}

		internal AcousticProfileAdapter AcousticProfileAdapter
		{
			get
			{
				return acousticProfileAdapter;
			}
		}

		internal BackendNodeAdapter BackendNodeAdapter
		{
			get
			{
				return backendNodeAdapter;
			}
		}

		internal DataCollectionAdapter DataCollectionAdapter
		{
			get
			{
				return dataCollectionAdapter;
			}
		}

		internal DeferredRecognitionAdapter DeferredRecognitionAdapter
		{
			get
			{
				return deferredRecognitionAdapter;
			}
		}

		internal OpenConnectionAdapter OpenConnectionAdapter
		{
			get
			{
				return openConnectionAdapter;
			}
		}

		internal ReportingGroupAdapter ReportingGroupAdapter
		{
			get
			{
				return reportingGroupAdapter;
			}
		}

		internal ReportingGroupAdaptationAdapter ReportingGroupAdaptationAdapter
		{
			get
			{
				return reportingGroupAdaptationAdapter;
			}
		}

		internal ReportingGroupAssignmentAdapter ReportingGroupAssignmentAdapter
		{
			get
			{
				return reportingGroupAssignmentAdapter;
			}
		}

		internal SRPackageAdapter SRPackageAdapter
		{
			get
			{
				return srPackageAdapter;
			}
		}

		internal SystemSettingsAdapter SystemSettingsAdapter
		{
			get
			{
				return systemSettingsAdapter;
			}
		}

		internal TextBlockAdapter TextBlockAdapter
		{
			get
			{
				return textBlockAdapter;
			}
		}

		internal TopicPackageAdapter TopicPackageAdapter
		{
			get
			{
				return topicPackageAdapter;
			}
		}

		internal UnknownWordAdapter UnknownWordAdapter
		{
			get
			{
				return unknownWordAdapter;
			}
		}

		internal UnknownWordOccurrenceAdapter UnknownWordOccurrenceAdapter
		{
			get
			{
				return unknownWordOccurrenceAdapter;
			}
		}

		internal UserAdapter UserAdapter
		{
			get
			{
				return userAdapter;
			}
		}

		internal SystemInformationAdapter SystemInformationAdapter
		{
			get
			{
				return systemInformationAdapter;
			}
		}

		internal virtual bool SqlKeywordOutputCanBeUsed
		{
			get
			{
				return true;
			}
		}

		protected internal FileMetaInfoAdapter FileMetaInfoAdapter
		{
			get
			{
				return fileMetaInfoAdapter;
			}
		}

		protected internal FileInfoBaseAdapter FileInfoAdapter
		{
			get
			{
				return fileInfoAdapter;
			}
		}

		protected IFileManager FileManager
		{
			set
			{
				fileManager = value;
			}
		}

		/// <summary>
		///     Gets the underlying database connection, null if the derived class was not able to establish it.
		/// </summary>
		protected abstract IDbConnection DataBaseConnection { get; }

		/// <summary>
		///     True if the datasite registers its connections in the open connections table.
		/// </summary>
		protected virtual bool UseConnectionTable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		///     Get the active transaction from the connection stack. This property returns null if there is no transaction on
		///     the connection stack.
		/// </summary>
		protected IDbTransaction Transaction
		{
			get
			{
				// This locks on the same object as WaitAndAcquireLock and ReleaseLock, so the
				// snapshot is never taken between their peek and their push or pop.
				lock (ConnectionStack)
				{
					// ToArray lists a ConcurrentStack from the top down, so the innermost open
					// transaction wins. Plain connections stacked above it are skipped.
					foreach (var item in ConnectionStack.ToArray())
					{
						var transaction = item as IDatabaseTransaction;
						if (transaction != null && transaction.DbTransaction != null)
						{
							return transaction.DbTransaction;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		///     Creates a connection to the database.
		/// </summary>
		/// <param name="connectionReason">The reason for connecting.</param>
		/// <param name="exclusive">True, if exclusive connection is requested.</param>
		/// <returns>Connection object if the connection could be established.</returns>
		public abstract IDatabaseConnection CreateConnection(string connectionReason, bool? exclusive);

		/// <summary>
		///     Closes the datasite.
		/// </summary>
		public abstract void Close();

		/// <summary>
		///     Performs the maintenance of the datasite.
		/// </summary>
		public abstract bool Maintain(bool shrink, bool repair, bool verify);

		/// <summary>
		///     Resolves the database parameter name and the placeholder used in the command text for a parameter.
		/// </summary>
		protected abstract void GetParameterNames(string name, out string parameterName, out string placeholder);

		/// <summary>
		///     Method to read and check the header from the database.
		///     This returns the single header row from the SystemInformation table with checks and throws exceptions if
		///     something is wrong.
		/// </summary>
		/// <returns>The database header.</returns>
		public DatasiteHeader GetHeader()
		{
			// Any other version, older or newer, is rejected.
			const int ExpectedSchemaVersion = 56;

			// Read the header, it must be one record as the creation enforces its uniqueness
			DatasiteHeader header = SystemInformationAdapter.GetFirstRecord();

			// The header must be there
			if (null == header)
			{
				const string Exception = "Invalid database header";
				PELVOVANContainer.CurrentLog.Error(Exception);
				throw new PELVOVANInternalErrorException(Exception);
			}

			// Check the version compatibility
			if (header.Version != ExpectedSchemaVersion)
			{
				string exceptionText = string.Format(CultureInfo.InvariantCulture, "The database version ({0}) is not compatible with the expected version ({1})", header.Version, ExpectedSchemaVersion);
				PELVOVANContainer.CurrentLog.Error(exceptionText);
				throw new PELVOVANInternalErrorException(exceptionText);
			}

			// The database format is up to date
			return header;
		}

		/// <summary>
		///     String representation for the debugger and the messages.
		/// </summary>
		/// <returns>Name of the datasite</returns>
		public override string ToString()
		{
			return SiteName;
		}

		/// <summary>
		///     Gets the information about the files in the datasite without their contents.
		/// </summary>
		/// <returns>The information about the files.</returns>
		public List<FileMetaInfo> GetFileMetaInfo()
		{
			return FileMetaInfoAdapter.GetObjects();
		}

		/// <summary>
		///     Gets the entire information about the files in the datasite.
		/// </summary>
		/// <returns>The information about the files.</returns>
		public List<FileInfoData> GetFileInfoData()
		{
			// The resulting list
			List<FileInfoData> fileInfoData = new List<FileInfoData>();

			// Get the meta info about the files, so we can get the file infos as well
			List<FileMetaInfo> fileMetaInfo = GetFileMetaInfo();

			// Then go over the file meta infos and create the result from it
			foreach (FileMetaInfo metaInfo in fileMetaInfo)
			{
				// Add the result file info
				fileInfoData.Add(new FileInfoData(metaInfo, GetFileInfo(metaInfo.FileInfoId)));
			}

			// Return the result
			return fileInfoData;
		}

		/// <summary>
		///     Gets the entire information about the files in the datasite with the given file URIs without
		///     touching.
		/// </summary>
		/// <param name="fileURIs">The list of URIs of the requested files.</param>
		/// <param name="chunkSizeForGetFileMetaInfo">To avoid hitting SQL's too many variable error.</param>
		/// <returns>The information about the files.</returns>
		public List<FileInfoData> GetFileInfoDataWithoutTouch(List<string> fileURIs, int chunkSizeForGetFileMetaInfo)
		{
			List<FileMetaInfo> fileMetaInfo = new List<FileMetaInfo>();
			List<FileInfoBase> fileInfos = new List<FileInfoBase>();
			// Each chunk makes two queries: meta info by URI, then file info by the ids found.
			foreach (var fileURIsChunk in fileURIs.Batch(chunkSizeForGetFileMetaInfo))
			{
				var fileMetaInfoChunk = FileMetaInfoAdapter.GetObjectsByFileUris(fileURIsChunk);

				// File infos are read by id and not through GetFileInfo(Guid), so access times are
				// not refreshed.
				var fileInfosChunk = FileInfoAdapter.GetObjectsByIds(fileMetaInfoChunk.Select(f => f.FileInfoId).ToList());

				// The join below is an inner join on the file info id. Meta info rows whose file
				// info was not found, and URIs with no meta info, are left out.
				fileMetaInfo.AddRange(fileMetaInfoChunk);
				fileInfos.AddRange(fileInfosChunk);
			}

			// Then go over the file meta infos and create the result from it
			return fileMetaInfo.Join(
					fileInfos, 
					f => f.FileInfoId,
					fi => fi.Id,
					(d, di) => new FileInfoData(d, di))
				.ToList();
		}

		/// <summary>
		///     Gets the list of file names in the datasite.
		/// </summary>
		/// <returns>The file names.</returns>
		public List<string> GetFileURIs()
		{
			return FileMetaInfoAdapter.GetFileURIs();
		}

		/// <summary>
		///     Checks if the specified file is present in the datasite.
		/// </summary>
		/// <param name="fileURI">The path and name of the file to check.</param>
		/// <returns>True if the file exists in the datasite, false if not.</returns>
		public bool FileExists(string fileURI)
		{
			return FileMetaInfoAdapter.FileExists(fileURI);
		}

		/// <summary>
		///     Change the description of a file registered in this datasite.
		/// </summary>
		/// <param name="fileURI">The path and name of the file to change.</param>
		/// <param name="description">The new description of the file.</param>
		/// <returns>True if the file exists in the datasite, false if not.</returns>
		public bool ChangeFileDescription(string fileURI, string description)
		{
			return FileMetaInfoAdapter.ChangeFileDescription(fileURI, description);
		}

		/// <summary>
		///     Gets a file from the datasite.
		/// </summary>
		/// <param name="fileURI">The path and name of the file within the datasite.</param>
		/// <returns>The file contents, or null, if the file doesn't exist.</returns>
		public byte[] PullFile(string fileURI)
		{
			string commandText = string.Format(CultureInfo.InvariantCulture, "The datasite connection in Datasite.PullFile('{0}', byte[])", fileURI);

			// With this outer connection open, the lookup transaction and the file manager's
			// connection nest on it and do not reopen the database connection.
			using (CreateConnection(commandText))
			{
				FileMetaInfo metaInfo;
				FileInfoBase fileInfo;
				if (GetFileInfo(fileURI, out metaInfo, out fileInfo))
				{
					return fileManager.PullFile(fileInfo);
				}
			}

			// This is reached when the URI has no meta info or its file info is missing.
			return null;
		}

		/// <summary>
		///     Gets a bunch of files from the datasite.
		/// </summary>
		/// <param name="fileURIsWithOffsets">The list of file URIs and file offsets to get the files from.</param>
		/// <returns>The collection of aggregated file tuples.</returns>
		public List<Tuple<string, byte[]>> PullFiles(Dictionary<string, long> fileURIsWithOffsets)
		{
			// Create the result
			List<Tuple<string, byte[]>> result = new List<Tuple<string, byte[]>>();

			using (CreateConnection("The datasite connection in Datasite.PullFile"))
			{
				// Iterate through the input files
				foreach (var fileURIWithOffset in fileURIsWithOffsets)
				{
					// The file
					byte[] file = null;

					// FileNotFoundException is translated; the offset appears only in the message.
					try
					{
						// Pull it
						file = PullFile(fileURIWithOffset.Key);
					}
					catch (FileNotFoundException ex)
					{
						// Translate it for the application
						throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "(Nonexistant TS log file at offset {0})", fileURIWithOffset.Value), ex, true);
					}

					// Add the file to the final result
					result.Add(new Tuple<string, byte[]>(fileURIWithOffset.Key, file));
				}
			}

			return result;
		}

		/// <summary>
		///     Pulls the file from the datasite and saves it under the path specified (directories are created on the file system).
		/// </summary>
		/// <param name="fileFullPath">The full path of the target file</param>
		/// <param name="fileURI">The path of the file to pull, the key.</param>
		/// <param name="fileIdentity">Specifies the previously retrieved file info that will be validated before pulling. Can be null.</param>
		/// <returns>The result of the pull file operation</returns>
		public PullFileResult PullFile(string fileFullPath, string fileURI, FileInfoBase fileIdentity = null)
		{
			// The target directory is created before the transaction opens. An empty directory
			// part, as for a bare file name, means the current directory, and nothing is created.
			string path = Path.GetDirectoryName(fileFullPath);
			if (!string.IsNullOrWhiteSpace(path))
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}

			string commandText = string.Format(CultureInfo.InvariantCulture, "The datasite connection in Datasite.PullFile('{0}', '{1}')", fileURI, fileFullPath);

			using (IDatabaseTransaction transaction = CreateTransaction(commandText, true))
			{
				FileMetaInfo metaInfo = null;
				FileInfoBase fileInfo = null;
				if (GetFileInfo(fileURI, out metaInfo, out fileInfo))
				{
					// fileIdentity is an optional input parameter
					// If it does not equal null, we want to compare it with the fileInfo we just queried which reflects the current database content
					if (fileIdentity != null && !fileInfo.ContentEquals(fileIdentity))
					{
						PELVOVANContainer.CurrentLog.Info(string.Format((IFormatProvider)null, "fileIdentity and fileInfo do not match:\r\n{0}\r\n\r\n{1}", fileIdentity, fileInfo));
						// The caller can retry on this result; PullFileSet retries up to five
						// times.
						return PullFileResult.FailureFileContentChanged;
					}

					// The file info read above is passed to the copy inside the same transaction,
					// so this exact version is written.
					fileManager.PullFile(fileInfo, fileFullPath);
					return PullFileResult.Success;
				}
			}

			return PullFileResult.FailureMissingFile;
		}

		/// <summary>
		///     Used to pull the files into the local storage. This method handles both the optional and mandatory cases,
		///     and even non-existent and directory target paths.
		/// </summary>
		/// <param name="pullFileSet">The set files to pull from the datasite to the server (destination).</param>
		/// <param name="manualSynchronization">
		///     If true, the files are always copied even if the file manager supports direct file access.
		/// </param>
		/// <param name="displayErrorMessage">Show the error message or not</param>
		/// <param name="remoteFileAccessFailureIdentifier">Used to identify the cause of the failure</param>
		/// <returns>The result of the pull</returns>
		public PullFileResult PullFileSet(ref FileSet pullFileSet, bool manualSynchronization, bool displayErrorMessage = true, string remoteFileAccessFailureIdentifier = "")
		{
			// How many times do we want to try if the checksums mismatch
			const int RetryCountIfChecksumMismatch = 5;

			// result starts as FailureFileContentChanged only so the loop is entered. A further
			// pass runs only when a pull reported changed content, with at most five passes in
			// all.
			int retriesCount = 0;

			PullFileResult result = PullFileResult.FailureFileContentChanged;

			while (PullFileResult.FailureFileContentChanged == result && retriesCount < RetryCountIfChecksumMismatch)
			{
				retriesCount++;

				// Suppose success
				result = PullFileResult.Success;

				// This is rebuilt on every pass, so identities read on an earlier pass are never
				// reused.
				Dictionary<FileSet.FileTransferInfo, FileInfoBase> fileInfos = new Dictionary<FileSet.FileTransferInfo, FileInfoBase>();

				// First, we need to iterate through the specified collection of files and see if all of them are present.

				using (var transaction = CreateTransaction("Checking datasite for existence of all the source files", true))
				{
					// check if all the mandatory source files exist
					foreach (FileSet.FileTransferInfo pullFile in pullFileSet.FileTransferInfos)
					{
						FileMetaInfo metaInfo = null;
						FileInfoBase identity = null;
						// A missing optional file is still added, with a null identity, so the
						// second loop finds it in the dictionary. A missing mandatory file ends
						// the whole call without retry.
						if (GetFileInfo(pullFile.SourceServerPath, out metaInfo, out identity))
						{
							// get its information
							fileInfos.Add(pullFile, identity);
						}
						else if (pullFile.IsOptionalForPull)
						{
							// it can be missing - use null as its identity
							fileInfos.Add(pullFile, identity);
						}
						else
						{
							// if its missing and is mandatory, we have to fail
							string message = string.Format((IFormatProvider)null, "Specified pull source file doesn't exist, pull failed:\r\n{0}\r\nFor the query:\r\n{1}\r\n", pullFile, remoteFileAccessFailureIdentifier);

							if (displayErrorMessage)
							{
								PELVOVANContainer.CurrentLog.Error(message);
							}

							return PullFileResult.FailureMissingFile;
						}
					}
				}

				// no transaction necessary for this part because it does not touch the datasite in any way
				List<string> temporaryDirectoryFiles = new List<string>();

				// Each file is first marked as pulled. The failure paths below clear the flag of
				// the failing mandatory file and delete every destination still flagged.
				foreach (FileSet.FileTransferInfo pullFile in pullFileSet.FileTransferInfos)
				{
					// we assume success on each file
					pullFile.Pulled = true;

					// check if the calling service provided a destination (otherwise we will pull to temporary directory)
					if (string.IsNullOrWhiteSpace(pullFile.DestinationFileSystemPath))
					{
						string temporaryFullPath = null;

						try
						{
							if (fileInfos.ContainsKey(pullFile) && fileInfos[pullFile] != null)
							{
								FileInfoBase fileIdentity = fileInfos[pullFile];

								// With direct access, the source path points at the file in the
								// datasite storage itself. IsTemporaryFileSourceFileSystemPath
								// stays false, so the cleanup in SynchronizeFileSet never deletes
								// that file.
								if (!manualSynchronization && fileManager.SupportsDirectFileAccessOnFileSystem)
								{
									// we don't need to copy anything, the file can be accessed directly
									pullFile.SourceFileSystemPath = fileIdentity.FileFullPath;
									result = PullFileResult.Success;
									continue;
								}

								// normal mode of operation is to pull the file into the temp directory
								temporaryFullPath = TemporaryFileSystemInfo.GenerateFullFilePathName(null, "FileSetId\\" + pullFileSet.FileSetId, null);

								// Pull the datasite file to the target
								PullFileResult individualPullResult = PullFile(temporaryFullPath, pullFile.SourceServerPath, fileIdentity);
								// The temporary file lives under the FileSetId\<set id> folder,
								// the same folder SynchronizeFileSet removes afterwards. Passing
								// fileIdentity makes PullFile report FailureFileContentChanged if
								// the content changed since the first loop.
								if (individualPullResult == PullFileResult.Success)
								{
									// temporary place for the individual file
									temporaryDirectoryFiles.Add(temporaryFullPath);

									// the source is accessed through the temporary file
									pullFile.SourceFileSystemPath = temporaryFullPath;
									pullFile.IsTemporaryFileSourceFileSystemPath = true;
									result = PullFileResult.Success;
									continue;
								}

								if (individualPullResult == PullFileResult.FailureFileContentChanged)
								{
									// retry the whole procedure
									result = individualPullResult;
									// This leaves the foreach; the while loop then starts a new
									// pass over all files and re-reads their identities.
									break;
								}

								// An optional file that failed for a reason other than changed
								// content is skipped. A mandatory one returns that result without
								// retry.
								if (pullFile.IsOptionalForPull)
								{
									// it's optional so we can skip it without pulling and go further
									result = PullFileResult.Success;
									continue;
								}

								// if it's mandatory we have to fail
								return individualPullResult;
							}

							if (pullFile.IsOptionalForPull)
							{
								// it's optional so we can skip it without pulling and go further
								result = PullFileResult.Success;
								continue;
							}

							// if it's mandatory we have to fail
							return PullFileResult.FailureMissingFile;
						}
						finally
						{
							// Cleanup on the destination storage if the pull has to be retried
							if (result != PullFileResult.Success)
							{
								// This block runs on every exit from the try, including continue,
								// break and return. It deletes only when result is not Success at
								// that moment, and only for a mandatory file.
								if (!pullFile.IsOptionalForPull)
								{
									pullFile.Pulled = false;

									// remove the individual files pulled separately
									foreach (string file in temporaryDirectoryFiles)
									{
										File.Delete(file);
									}

									// remove the last file if something happened before pulling
									if (null != temporaryFullPath)
									{
										File.Delete(temporaryFullPath);
									}

									// clean up all pulled destination files
									foreach (FileSet.FileTransferInfo errorPullFile in pullFileSet.FileTransferInfos)
									{
										if (errorPullFile.Pulled)
										{
											if (!string.IsNullOrWhiteSpace(errorPullFile.DestinationFileSystemPath))
											{
												File.Delete(errorPullFile.DestinationFileSystemPath);
											}
										}
									}
								}
							}
						}
					}
					else
					{
						// This is the case where the caller assigned the destination - we have to pull on that exact path
						PullFileResult individualPullResult = PullFile(pullFile.DestinationFileSystemPath, pullFile.SourceServerPath);
						// A missing optional file counts as success here. Its destination path is
						// recorded as the source even though nothing was written there.
						if (individualPullResult == PullFileResult.Success
							|| (individualPullResult == PullFileResult.FailureMissingFile && pullFile.IsOptionalForPull))
						{
							// the source is accessed through the destination file
							pullFile.SourceFileSystemPath = pullFile.DestinationFileSystemPath;
							result = PullFileResult.Success;
						}
						else
						{
							// in this case we have already changed the destination files (even in case of optional files)
							pullFile.Pulled = false;

							// remove the individual files pulled separately
							foreach (string file in temporaryDirectoryFiles)
							{
								File.Delete(file);
							}

							// clean up all pulled destination files
							foreach (FileSet.FileTransferInfo errorPullFile in pullFileSet.FileTransferInfos)
							{
								// Only files still flagged as pulled and having a caller-given
								// destination are deleted; the failing file was unflagged just
								// above.
								if (errorPullFile.Pulled)
								{
									if (!string.IsNullOrWhiteSpace(errorPullFile.DestinationFileSystemPath))
									{
										File.Delete(errorPullFile.DestinationFileSystemPath);
									}
								}
							}

							if (individualPullResult == PullFileResult.FailureFileContentChanged)
							{
								// retry the whole procedure
								result = individualPullResult;
								// Changed content restarts the whole procedure, even for an
								// optional file.
								break;
							}

							// Any other failure ends the call, even for an optional file.
							return individualPullResult;
						}
					}
				}
			}

			// This indicates if all succeeded (also during retries)
			return result;
		}

		/// <summary>
		///     Gets a collection of files from the local storage and saves them to the datasite as a whole. It handles the
		///     optional flags and possible existence or non-existence of the destination files.
		/// </summary>
		/// <param name="pushFileSet">The set files to write to the datasite.</param>
		/// <param name="controlledMode">If true, a warning is logged when an optional source file is missing.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Method is not so complex, switch statements inside confuse tool.")]
		public void PushFileSet(ref FileSet pushFileSet, bool controlledMode = true)
		{
			// This flag is set only after the meta info transaction has been marked to commit. The
			// finally block uses it to choose between removing the replaced file infos and rolling
			// back the pushed content.
			bool succeeded = false;

			string commandText = "The datasite connection in Datasite.PushFileSet: " + pushFileSet;

			using (CreateConnection(commandText))
			{
				// toRemove holds destinations that are kept and relinked to new content. The two
				// lists of NeedsDelete entries are filled in the first loop. insertedMetaInfo
				// collects the replaced file infos to drop after the commit.
				Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>> toRemove = new Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>>();
				Dictionary<FileSet.FileTransferInfo, FileInfoBase> filesToPush = new Dictionary<FileSet.FileTransferInfo, FileInfoBase>();
				List<Tuple<FileInfoBase, FileMetaInfo>> insertedMetaInfo = new List<Tuple<FileInfoBase, FileMetaInfo>>();
				List<FileMetaInfo> metaInfosToDelete = new List<FileMetaInfo>();
				try
				{
					TimeTracker.AddItem("PushFileSet: Check the datasite file meta info and collect existing files for deletion");
					List<FileInfoBase> fileInfoObjectsToRemove = new List<FileInfoBase>();

					List<FileInfoBase> metaInfoFileInfosToRemove = new List<FileInfoBase>();
					using (IDatabaseTransaction transaction = CreateTransaction(commandText + " (check meta info existence)", true))
					{
						foreach (FileSet.FileTransferInfo destinationFile in pushFileSet.FileTransferInfos)
						{
							FileMetaInfo meta = null;
							FileInfoBase fileInfo = null;
							bool existed = GetFileInfo(destinationFile.DestinationServerPath, out meta, out fileInfo);
							if (existed)
							{
								// if the file overwrite is not allowed, we need to fail immediately
								if (!pushFileSet.OverwriteDestination)
								{
									// The call fails before anything has been written.
									var exception = string.Format((IFormatProvider)null, "The filesystem target already exists and path overwrite is {0}", pushFileSet.OverwriteDestination);
									throw new PELVOVANInternalErrorException(exception);
								}

								// if we need to remove the file info, it is okay
								if (destinationFile.NeedsDelete)
								{
									// For NeedsDelete, the existing meta info is removed in the
									// write transaction, and its file info and content are removed
									// after the commit.
									metaInfosToDelete.Add(meta);
									fileInfoObjectsToRemove.Add(fileInfo);
								}
								else
								{
									// Otherwise the meta info is kept and relinked to the new file
									// info, and the old file info goes after the commit.
									metaInfoFileInfosToRemove.Add(fileInfo);
									toRemove.Add(destinationFile, new Tuple<FileMetaInfo, FileInfoBase>(meta, fileInfo));
								}
							}
						}
					}

					TimeTracker.AddItem("PushFileSet: (Remove old version files) Check FileInfo catalogue database");
					// The file infos about to be replaced get their access time refreshed first,
					// and with database storage their content rows too.
					foreach (FileInfoBase fileInfo in metaInfoFileInfosToRemove)
					{
						TouchAccessTimeInSeconds(fileInfo);
					}

					TimeTracker.AddItem("PushFileSet: Get the updated source contents on the server");

					// read the source files to the local process memory
					foreach (FileSet.FileTransferInfo sourceFile in pushFileSet.FileTransferInfos)
					{
						// they have to exist either in the memory or on the server's local file system - otherwise a file is missing
						if (sourceFile.SourceFileSystemPath == null && sourceFile.SourceFileContent == null)
						{
							// A source needs a file system path or in-memory content. A missing
							// mandatory source rolls back whatever content was pushed for earlier
							// files and throws.
							if (!sourceFile.IsOptionalForPull)
							{
								// ROLL BACK!
								RollbackSuccessfullyInsertedFiles(filesToPush, pushFileSet.FileSetId);
								throw new PELVOVANInternalErrorException(string.Format(CultureInfo.InvariantCulture, "Unable to read the local non-optional file {0}", sourceFile));
							}

							if (controlledMode)
							{
								PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Unable to read the local optional file {0}", sourceFile));
							}

							continue;
						}

						// a gate to prevent reading the calibration files while they are updated
						CustomMutex readMutex = null;

						// get the full file content into the memory or get it from memory if it is already given
						byte[] fileContent;
						try
						{
							// The destination path decides: only paths ending in .calibration take
							// the named mutex while their source is read, and the finally disposes
							// it whatever happens.
							if (sourceFile.DestinationServerPath.EndsWith(".calibration"))
							{
								readMutex = new CustomMutex("CustomMutexes", "StateGlobalCalibration", 60000);
								readMutex.OpenAndLock();
							}

							try
							{
								// In-memory content is used only when no path is given; with both
								// set, the file is read from disk.
								if (sourceFile.SourceFileSystemPath == null && sourceFile.SourceFileContent != null)
								{
									fileContent = sourceFile.SourceFileContent;
								}
								else
								{
									fileContent = ReadFileFromFileSystem(sourceFile.SourceFileSystemPath);
								}
							}
							catch (Exception ex)
							{
								PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Unable to read the local file {0}", sourceFile), ex);
								throw;
							}
						}
						finally
						{
							// Make sure we release the mutex whatever happens
							if (readMutex != null)
							{
								readMutex.Dispose();
								readMutex = null;
							}
						}

						// prepare a FileInfo for the datasite
						FileInfoBase newFileInfo = new FileInfoBase(sourceFile.DestinationServerPath);
						newFileInfo.FileSetId = pushFileSet.FileSetId;

						// and push it to the datasite
						try
						{
							// Hash and size are computed up front only for replaced files, to
							// compare against the old content. For new files, the file manager
							// computes them while pushing.
							if (toRemove.ContainsKey(sourceFile))
							{
								// get the hash of the local file content
								newFileInfo.Hash = Cryptography.ComputeHash(fileContent);
								newFileInfo.Size = fileContent.Length;

								FileInfoBase previousFileInfo = toRemove[sourceFile].Item2;

								// skip the file if exactly the same content (hash and size) is assigned to exactly the same path
								if (previousFileInfo.ContentEquals(newFileInfo))
								{
									// Skipped files are not added to filesToPush. Their meta info
									// is left untouched, and the existing file info stays linked
									// and is not removed.
									continue;
								}
							}

							// The file info is passed by ref. The file system manager may fill in
							// FileFullPath, and the database manager sets a new FileContentId.
							fileManager.PushFile(ref newFileInfo, fileContent);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Unable to push the local file to the datasite {0}:in {1}", newFileInfo, sourceFile.DestinationServerPath), ex);
							throw;
						}

						// Only pushed files are recorded, and they are what the rollback and the
						// later steps iterate over.
						filesToPush.Add(sourceFile, newFileInfo);
					}

					TimeTracker.AddItem("PushFileSet: Add the new file content to the new FileInfo in the catalogue database");

					// File info rows are inserted outside any transaction opened here, so they
					// persist even if the meta info transaction below rolls back. The rollback
					// removes them explicitly, guided by AlreadyInserted.
					foreach (FileSet.FileTransferInfo destinationFile in pushFileSet.FileTransferInfos)
					{
						if (filesToPush.ContainsKey(destinationFile))
						{
							try
							{
								FileInfoAdapter.InsertObject(filesToPush[destinationFile], false);

								// This is necessary to follow file inserts as they happen regardless of the transactions
								filesToPush[destinationFile].AlreadyInserted = true;
							}
							catch
							{
								// ROLL BACK!
								RollbackSuccessfullyInsertedFiles(filesToPush, pushFileSet.FileSetId);
								throw;
							}
						}
					}

					TimeTracker.AddItem("PushFileSet: Add meta info with new file info id");
					// Meta info updates and inserts, NeedsDelete removals and the custom action
					// commit or roll back together. Without Succeed, the dispose rolls them all
					// back.
					using (IDatabaseTransaction transaction = CreateTransaction(commandText + " (update and insert meta info)", false))
					{
						foreach (FileSet.FileTransferInfo destinationFile in pushFileSet.FileTransferInfos)
						{
							if (filesToPush.ContainsKey(destinationFile))
							{
								FileMetaInfo meta;
								if (toRemove.ContainsKey(destinationFile))
								{
									// Here, we update the existing meta info
									meta = toRemove[destinationFile].Item1;

									// remember the replaced file info, it is removed after the successful update
									insertedMetaInfo.Add(new Tuple<FileInfoBase, FileMetaInfo>(toRemove[destinationFile].Item2, meta));

									// link the new file id
									meta.FileInfoId = filesToPush[destinationFile].Id;

									// The replaced file info is only queued here and removed after
									// the commit. If the transaction rolls back, the meta info
									// keeps pointing at an existing row.
									FileMetaInfoAdapter.UpdateObject(meta);
								}
								else
								{
									// Here, we have to create a new meta info with the file id link and insert it
									var newMeta = new FileMetaInfo(destinationFile.DestinationServerPath, destinationFile.FileDescription);
									newMeta.FileInfoId = filesToPush[destinationFile].Id;
									meta = newMeta;
									try
									{
										FileMetaInfoAdapter.InsertObject(meta, false);
									}
									catch (Exception ex)
									{
										PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Unable to insert the file meta info element {0}", meta), ex);
										throw;
									}
								}
							}
						}

						foreach (FileMetaInfo meta in metaInfosToDelete)
						{
							FileMetaInfoAdapter.RemoveObject(meta);
						}

						// Database work the action does on this datasite from this thread nests on
						// the stack, and CreateCommand attaches the open transaction to it. That
						// work therefore commits or rolls back together with the meta info
						// changes.
						if (pushFileSet.Action != null)
						{
							try
							{
								TimeTracker.AddItem("PushFileSet: Perform action");

								// and invoke the custom action
								pushFileSet.Action();

								TimeTracker.AddItem("PushFileSet: Entered datasite definitions");
							}
							catch (Exception exception)
							{
								PELVOVANContainer.CurrentLog.Error("Unhandled exception invoking site update action", exception);
								throw;
							}
						}

						transaction.Succeed();
						succeeded = true;
					}

					TimeTracker.AddItem("PushFileSet: Remove old version files");

					// This runs after the commit. A failing row removal is only logged; the
					// content is still removed.
					foreach (FileInfoBase metaInfoFileInfoToRemove in fileInfoObjectsToRemove)
					{
						try
						{
							// Failure to remove a no-longer-needed file info is not an error
							FileInfoAdapter.RemoveObject(metaInfoFileInfoToRemove);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Exception on deleting the FileInfo object {0}", metaInfoFileInfoToRemove), ex);
						}

						fileManager.RemoveFile(metaInfoFileInfoToRemove);
					}
				}
				finally
				{
					// On failure, every pushed content and every inserted file info row is
					// removed. Meta info changes have already been rolled back by the transaction
					// dispose.
					if (succeeded)
					{
						// the replaced file infos are no longer referenced, remove them
						foreach (Tuple<FileInfoBase, FileMetaInfo> fileMetaInfoPair in insertedMetaInfo)
						{
							try
							{
								// A false result means the row was already gone. It is logged and
								// does not stop removal of the content.
								bool removed = FileInfoAdapter.RemoveObject(fileMetaInfoPair.Item1.Id);
								if (!removed)
								{
									PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "The object to be removed has not been uninserted {0}, server path {1}", fileMetaInfoPair.Item1, fileMetaInfoPair.Item2));
								}
							}
							catch (Exception ex)
							{
								string exceptionMessage = string.Format((IFormatProvider)null, "Exception on removing the stale FileInfo object {0}, server path {1}", fileMetaInfoPair.Item1, fileMetaInfoPair.Item2);
								PELVOVANContainer.CurrentLog.Error(exceptionMessage, ex);
							}

							try
							{
								fileManager.RemoveFile(fileMetaInfoPair.Item1);
							}
							catch (Exception ex)
							{
								string exceptionMessage = string.Format((IFormatProvider)null, "Exception on deleting the unlinked stale FileInfo object {0}, server path {1}", fileMetaInfoPair.Item1, fileMetaInfoPair.Item2);
								PELVOVANContainer.CurrentLog.Error(exceptionMessage, ex);
							}
						}
					}
					else
					{
						PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Pushing file set to datasite {0} failed - rolling back", commandText));
						RollbackSuccessfullyInsertedFiles(filesToPush, pushFileSet.FileSetId);
					}
				}

				TimeTracker.AddItem("PushFileSet: Connection disposed");
			}
		}

		/// <summary>
		///     Removes a collection of files from the datasite.
		/// </summary>
		/// <param name="fileURIs">List of file URIs to be removed from the datasite.</param>
		public void RemoveFileCollection(List<string> fileURIs)
		{
			using (CreateConnection("The datasite connection in Datasite.RemoveFileCollection"))
			{
				List<FileInfoBase> fileInfos = new List<FileInfoBase>();
				List<FileMetaInfo> fileMetaInfos = new List<FileMetaInfo>();
				// This is a writable transaction. Every URI must resolve before anything is
				// removed, and one unknown URI throws before any removal.
				using (IDatabaseTransaction transaction = CreateTransaction("Check meta info existence for file deletion", false))
				{
					foreach (string uri in fileURIs)
					{
						FileMetaInfo fileMetaInfo = null;
						FileInfoBase fileInfo = null;
						if (GetFileInfo(uri, out fileMetaInfo, out fileInfo))
						{
							// the file exists, collect it and remove the file meta info element
							fileMetaInfos.Add(fileMetaInfo);
							fileInfos.Add(fileInfo);
						}
						else
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "FileInfo object doesn't exist: {0}", uri));
						}
					}

					// Update the catalogue's file meta info
					foreach (FileMetaInfo fileMetaInfo in fileMetaInfos)
					{
						try
						{
							FileMetaInfoAdapter.RemoveObject(fileMetaInfo);
						}
						catch (PELVOVANExceptionBase)
						{
							// PELVOVAN exceptions pass through unchanged; any other exception is
							// wrapped with the meta info in the message.
							throw;
						}
						catch (Exception exception)
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Unable to remove the file meta info element {0}", fileMetaInfo), exception, true);
						}
					}

					transaction.Succeed();
				}

				// then go and delete the files on the content base for real
				foreach (FileInfoBase fileInfo in fileInfos)
				{
					// Remove the info object and then the storage behind it
					bool removed = FileInfoAdapter.RemoveObject(fileInfo.Id);

					// Storage is removed only when the file info row was removed here; a row that
					// was already gone is logged and its storage left alone. These steps run after
					// the commit and outside a transaction.
					if (removed)
					{
						try
						{
							// the file removal occurs outside a transaction
							fileManager.RemoveFile(fileInfo);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Unable to delete the file system file FileInfo object {0}", fileInfo), ex);
							throw;
						}
					}
					else
					{
						PELVOVANContainer.CurrentLog.Info(string.Format((IFormatProvider)null, "FileInfo object doesn't exist - unable to remove: {0}", fileInfo));
					}
				}
			}
		}

		/// <summary>
		///     Removes a collection of files from the datasite.
		/// </summary>
		/// <param name="fileInfoData">The meta info and file info objects of the files to remove.</param>
		public void RemoveFileCollection(List<FileInfoData> fileInfoData)
		{
			using (CreateConnection("The datasite connection in Datasite.RemoveFileCollection"))
			{
				using (IDatabaseTransaction transaction = CreateTransaction("Update meta info", false))
				{
					foreach (FileInfoData fileData in fileInfoData)
					{
						// The access time is refreshed before each removal. A false result throws
						// and rolls back every meta info removal of this call.
						TouchAccessTimeInSeconds(fileData.FileInfo);
						if (!FileMetaInfoAdapter.RemoveFileMetaInfo(fileData.FileMetaInfo))
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Unable to remove the file meta info element for: {0}", fileData));
						}
					}

					transaction.Succeed();
				}

				// then go and delete the files on the content base for real
				foreach (FileInfoData fileData in fileInfoData)
				{
					// Remove the info object and then the storage behind it
					bool removed = FileInfoAdapter.RemoveObject(fileData.FileInfo.Id);

					if (removed)
					{
						try
						{
							// the file removal occurs outside a transaction
							fileManager.RemoveFile(fileData.FileInfo);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Unable to delete the file from datasite FileInfo object {0}", fileData.FileInfo), ex);
							throw;
						}
					}
					else
					{
						PELVOVANContainer.CurrentLog.Info(string.Format((IFormatProvider)null, "FileInfo object doesn't exist - unable to remove: {0}", fileData.FileInfo));
					}
				}
			}
		}

		/// <summary>
		///     Renames a file in the datasite.
		///     The file contents stay exactly as they are, the URI of the original file is replaced by the new one.
		/// </summary>
		/// <param name="fileURI">URI of the file as stored in the datasite now.</param>
		/// <param name="renamedFileURI">New URI of the file.</param>
		/// <returns>True if the rename operation happened successfully.</returns>
		public bool RenameFile(string fileURI, string renamedFileURI)
		{
			string message = string.Format((IFormatProvider)null, "Transaction on {0} for rename of original file {1} as {2}", SiteName, fileURI, renamedFileURI);
			using (IDatabaseTransaction transaction = CreateTransaction(message, false))
			{
				// The transaction commits only on a true result; otherwise the dispose rolls it
				// back.
				if (FileMetaInfoAdapter.RenameFile(fileURI, renamedFileURI))
				{
					transaction.Succeed();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		///     Copies a collection of files within the datasite under the new paths.
		///     If the destination path exists in the datasite, the files are either overwritten or
		///     the entire operation fails, depending on the overwrite setting of the file set.
		/// </summary>
		/// <param name="sourceFileSet">The collection of files in a file set to be copied within the site.</param>
		public void CopyFileSet(FileSet sourceFileSet)
		{
			string message = string.Format((IFormatProvider)null, "The datasite connection in Datasite.CopyFileSet: {0}", sourceFileSet);
			using (CreateConnection(message))
			{
				// All destinations are checked before anything is copied, so a refused overwrite
				// leaves the datasite unchanged.
				foreach (FileSet.FileTransferInfo sourceFile in sourceFileSet.FileTransferInfos)
				{
					FileMetaInfo destMeta;
					FileInfoBase destFileInfo;
					bool destinationFileExists = GetFileInfo(sourceFile.DestinationServerPath, out destMeta, out destFileInfo);

					// if the file overwrite is not allowed, we need to fail immediately
					if (destinationFileExists && !sourceFileSet.OverwriteDestination)
					{
						throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Failing copy operation with the overwrite set to false for {0}", sourceFile));
					}
				}

				Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase, FileInfoBase>> toPush = new Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase, FileInfoBase>>(sourceFileSet.FileCount);

				// prepare the source file identities
				using (CreateTransaction(message + " (preparing the source files for copying)", true))
				{
					foreach (FileSet.FileTransferInfo destination in sourceFileSet.FileTransferInfos)
					{
						FileMetaInfo sourceMeta;
						FileInfoBase sourceFileInfo;
						// A missing source throws while only reads have been done.
						if (!GetFileInfo(destination.SourceServerPath, out sourceMeta, out sourceFileInfo))
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "The source file doesn't exist under the path {0}", destination));
						}

						var tempFileInfo = new FileInfoBase(destination.DestinationServerPath);
						tempFileInfo.FileSetId = sourceFileSet.FileSetId;
						toPush.Add(destination, new Tuple<FileMetaInfo, FileInfoBase, FileInfoBase>(sourceMeta, sourceFileInfo, tempFileInfo));
					}
				}

				// copy the file contents
				foreach (FileSet.FileTransferInfo sourceFile in sourceFileSet.FileTransferInfos)
				{
					// Contents are copied and file info rows inserted outside any transaction
					// opened here; only the meta info step below is transactional.
					fileManager.CopyFile(toPush[sourceFile].Item2, toPush[sourceFile].Item3);
				}

				// insert the new file info objects
				foreach (FileSet.FileTransferInfo sourceFile in sourceFileSet.FileTransferInfos)
				{
					FileInfoAdapter.InsertObject(toPush[sourceFile].Item3, false);
				}

				using (IDatabaseTransaction transaction = CreateTransaction(message + " (preparing the metainfo)", false))
				{
					foreach (FileSet.FileTransferInfo sourceFile in sourceFileSet.FileTransferInfos)
					{
						FileMetaInfo destMeta;
						FileInfoBase destFileInfo;
						bool destinationFileExists = GetFileInfo(sourceFile.DestinationServerPath, out destMeta, out destFileInfo);

						// Existence is read again inside the write transaction. An existing
						// destination's meta info is relinked; otherwise a new one is inserted.
						if (destinationFileExists)
						{
							// if the file overwrite is not allowed, we need to fail immediately
							if (!sourceFileSet.OverwriteDestination)
							{
								throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "The filesystem target already exists and path overwrite is no, but that is checked on the beginning and shouldn't happen now: {0}", sourceFile));
							}

							destMeta.FileInfoId = toPush[sourceFile].Item3.Id;
							FileMetaInfoAdapter.UpdateObject(destMeta);
						}
						else
						{
							FileMetaInfoAdapter metaInfoAdapter = FileMetaInfoAdapter;
							var fileMetaInfo = new FileMetaInfo(sourceFile.DestinationServerPath, sourceFile.FileDescription);
							fileMetaInfo.FileInfoId = toPush[sourceFile].Item3.Id;
							metaInfoAdapter.InsertObject(fileMetaInfo, false);
						}
					}

					// run the pending user action
					if (sourceFileSet.Action != null)
					{
						try
						{
							sourceFileSet.Action();
						}
						catch (PELVOVANExceptionBase)
						{
							// PELVOVAN and validation exceptions pass through unchanged; any other
							// exception is wrapped.
							throw;
						}
						catch (ValidationException)
						{
							throw;
						}
						catch (Exception exception)
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Unhandled exception found running a site update task {0}", sourceFileSet.Action), exception, true);
						}
					}

					transaction.Succeed();
				}
			}
		}

		/// <summary>
		///     Used to synchronize a collection of files from one datasite to the other.
		/// </summary>
		/// <param name="fileSet">The set of files to transfer from one datasite to the other.</param>
		/// <param name="destination">The target datasite of the transfer.</param>
		public void SynchronizeFileSet(ref FileSet fileSet, IRSDKDataSite destination)
		{
			if (destination == this)
			{
				throw new InvalidOperationException("Cannot synchronize datasite with itself");
			}

			PullFileResult pullResult = PullFileResult.Failure;

			// manualSynchronization is false here. With a file system file manager, the pulled
			// entries point into this site's storage and nothing is copied.
			try
			{
				// pull the FileSet to the local storage
				pullResult = PullFileSet(ref fileSet, false, true, string.Empty);
				if (PullFileResult.Success == pullResult)
				{
					// and push the FileSet to the other datasite
					try
					{
						destination.PushFileSet(ref fileSet, false);
					}
					catch (PELVOVANExceptionBase)
					{
						throw;
					}
					catch (Exception exception)
					{
						string message = string.Format((IFormatProvider)null, "Could not push fileset {0}", fileSet);
						PELVOVANContainer.CurrentLog.Warn(message, exception);
						throw new PELVOVANInternalErrorException(message, exception, false);
					}
				}
			}
			finally
			{
				// remove the temporary pull files
				FileSet pulledFileSet = fileSet;
				// A ref parameter cannot be captured by a lambda, hence the local copy above. The
				// cleanup runs on a background task whose exceptions are not observed here. It
				// deletes only temporary pull files, and Directory.Delete without recursion
				// removes the folder only when it is empty.
				Task.Factory.StartNew(delegate
				{
					foreach (FileSet.FileTransferInfo fileTransferInfo in pulledFileSet.FileTransferInfos)
					{
						if (!string.IsNullOrWhiteSpace(fileTransferInfo.SourceFileSystemPath))
						{
							if (fileTransferInfo.IsTemporaryFileSourceFileSystemPath)
							{
								File.Delete(fileTransferInfo.SourceFileSystemPath);
							}
						}
					}

					string temporaryFilesDirectory = TemporaryFileSystemInfo.GetFolder("FileSetId\\" + pulledFileSet.FileSetId.ToString());
					if (System.IO.Directory.Exists(temporaryFilesDirectory))
					{
						System.IO.Directory.Delete(temporaryFilesDirectory);
					}
				});

				// A failed pull is reported from the finally, after the cleanup has been
				// scheduled. When a push fails, pullResult is already Success, so the push
				// exception propagates unchanged.
				if (pullResult != PullFileResult.Success)
				{
					throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Synchronizing to datasite {0} failed", fileSet));
				}
			}
		}

		/// <summary>
		///     Gets the file system path of a file in the datasite.
		/// </summary>
		/// <param name="fileURI">The URI of the file object.</param>
		/// <param name="strict">Passed to the exception thrown when the file is not found.</param>
		/// <returns>The full path of the file.</returns>
		public string GetFileSystemPath(string fileURI, bool strict)
		{
			FileMetaInfo fileMetaInfo;
			FileInfoBase fileInfo;
			if (GetFileInfo(fileURI, out fileMetaInfo, out fileInfo))
			{
				return fileInfo.FileFullPath;
			}

			var exception = string.Format((IFormatProvider)null, "Unable to locate the datasite file {0}", fileURI);
			throw new PELVOVANInternalErrorException(exception, null, strict);
		}

		/// <summary>
		///     Removes the datasite files that are no longer referenced.
		///     The cleanup runs at most once within the cleanup interval.
		/// </summary>
		/// <returns>True, if tried to delete any files.</returns>
		public bool CleanupFiles()
		{
			var result = false;

			var now = DateTime.UtcNow;
			// lastCleanupTime is static, so the one-hour gate is shared by all sites in the
			// process. The first call always passes, because the field starts at
			// DateTime.MinValue.
			if ((lastCleanupTime + cleanupInterval) < now)
			{
				// The time is stamped before the work, so a failing cleanup is not retried until
				// the interval has passed again.
				lastCleanupTime = now;
				using (CreateConnection("Datasite connection for postponed-deletion of file-sets"))
				{
					result = FileInfoAdapter.CleanupUnreferencedItems();
					// The || short-circuits. The file manager cleanup runs only when the file info
					// cleanup returned false.
					result = result || fileManager.CleanupUnreferencedItems();
				}
			}

			return result;
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value, that can be used in the code.
		/// </summary>
		/// <typeparam name="T">Requested object type.</typeparam>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted data in the required format.</returns>
		public T DatabaseToManaged<T>(object databaseValue)
		{
			return (T)DatabaseToManaged(databaseValue, typeof(T));
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value, that can be used in the code.
		/// </summary>
		/// <param name="databaseValue">The datasite value to be converted.</param>
		/// <param name="managedType">Requested data type.</param>
		/// <returns>The object read from the datasite in the required format.</returns>
		public object DatabaseToManaged(object databaseValue, Type managedType)
		{
			// string is tested first. DatabaseToString turns DBNull.Value into an empty string,
			// since DBNull.ToString returns one.
			if (managedType == typeof(string))
			{
				return DatabaseToString(databaseValue);
			}

			// Enums come back as a boxed int, not as the enum type; the cast in the generic
			// overload unboxes it for int-based enums.
			if (managedType.IsEnum)
			{
				return DatabaseToInt(databaseValue);
			}

			if (managedType == typeof(bool))
			{
				return DatabaseToBool(databaseValue);
			}

			if (managedType == typeof(byte[]))
			{
				return DatabaseToBinary(databaseValue);
			}

			if (managedType == typeof(Guid))
			{
				return DatabaseToGuid(databaseValue);
			}

			if (managedType == typeof(int))
			{
				return DatabaseToInt(databaseValue);
			}

			if (managedType == typeof(long))
			{
				return DatabaseToLong(databaseValue);
			}

			if (managedType == typeof(DateTime))
			{
				return DatabaseToDateTime(databaseValue);
			}

			if (managedType == typeof(SecurityIdentifier))
			{
				return DatabaseToSecurityIdentifier(databaseValue);
			}

			if (managedType == typeof(Version))
			{
				return DatabaseToVersion(databaseValue);
			}

			if (managedType.IsAssignableFrom(databaseValue.GetType()))
			{
				return databaseValue;
			}

			return databaseValue;
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted boolean.</returns>
		public virtual bool DatabaseToBool(object databaseValue)
		{
			// Any non-zero number is true, for example 2 or -1, and 0 or 0.0 is false. Other
			// types, such as string or DBNull, throw InvalidCastException.
			if (databaseValue is bool)
			{
				return (bool)databaseValue;
			}

			if (databaseValue is int)
			{
				return ((int)databaseValue != 0);
			}

			if (databaseValue is long)
			{
				return ((long)databaseValue != 0);
			}

			if (databaseValue is short)
			{
				return ((short)databaseValue != 0);
			}

			if (databaseValue is decimal)
			{
				return (decimal)databaseValue != 0;
			}

			if (databaseValue is float)
			{
				return (float)databaseValue != 0;
			}

			if (databaseValue is double)
			{
				return (double)databaseValue != 0;
			}

			var error = string.Format((IFormatProvider)null, "Attempting convert unsupported database value to bool: {0}", databaseValue.GetType());
			PELVOVANContainer.CurrentLog.Error(error);
			throw new InvalidCastException(error);
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted DateTime.</returns>
		public virtual DateTime DatabaseToDateTime(object databaseValue)
		{
			if (databaseValue is DateTime)
			{
				// The ticks are kept and only the kind is set to UTC; no time zone conversion
				// happens.
				return new DateTime(((DateTime)databaseValue).Ticks, DateTimeKind.Utc);
			}

			// Any other value is taken as a tick count with unspecified kind; 0 gives
			// DateTime.MinValue.
			return new DateTime(DatabaseToLong(databaseValue));
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted GUID.</returns>
		public virtual Guid DatabaseToGuid(object databaseValue)
		{
			if (databaseValue is Guid)
			{
				return (Guid)databaseValue;
			}

			if (databaseValue is byte[])
			{
				// The Guid byte constructor needs exactly 16 bytes and throws otherwise.
				return new Guid((byte[])databaseValue);
			}

			return new Guid(databaseValue.ToString());
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted integer.</returns>
		public virtual int DatabaseToInt(object databaseValue)
		{
			if (databaseValue is int)
			{
				return (int)databaseValue;
			}

			if (databaseValue is long)
			{
				// The long is narrowed in an unchecked context, keeping the low 32 bits:
				// 4294967297 becomes 1.
				return (int)(long)databaseValue;
			}

			if (databaseValue is short)
			{
				return (short)databaseValue;
			}

			if (databaseValue is decimal)
			{
				// Decimal to int truncates toward zero, so 2.9 gives 2 and -2.9 gives -2. It
				// throws OverflowException outside the int range.
				return (int)(decimal)databaseValue;
			}

			if (databaseValue is float)
			{
				// Float and double are truncated toward zero as well.
				return (int)(float)databaseValue;
			}

			if (databaseValue is double)
			{
				return (int)(double)databaseValue;
			}

			var error = string.Format((IFormatProvider)null, "Attempting convert unsupported database value to int: {0}", databaseValue.GetType());
			PELVOVANContainer.CurrentLog.Error(error);
			throw new InvalidCastException(error);
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted long.</returns>
		public virtual long DatabaseToLong(object databaseValue)
		{
			if (databaseValue is long)
			{
				return (long)databaseValue;
			}

			if (databaseValue is int)
			{
				return (int)databaseValue;
			}

			if (databaseValue is short)
			{
				return (short)databaseValue;
			}

			if (databaseValue is decimal)
			{
				// Decimal, float and double are truncated toward zero, as in DatabaseToInt.
				return (long)(decimal)databaseValue;
			}

			if (databaseValue is float)
			{
				return (long)(float)databaseValue;
			}

			if (databaseValue is double)
			{
				return (long)(double)databaseValue;
			}

			var error = string.Format((IFormatProvider)null, "Attempting convert unsupported database value to long: {0}", databaseValue.GetType());
			PELVOVANContainer.CurrentLog.Error(error);
			throw new InvalidCastException(error);
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted byte array.</returns>
		public virtual byte[] DatabaseToBinary(object databaseValue)
		{
			return (byte[])databaseValue;
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>The SecurityIdentifier.</returns>
		public virtual SecurityIdentifier DatabaseToSecurityIdentifier(object databaseValue)
		{
			if (databaseValue is SecurityIdentifier)
			{
				return (SecurityIdentifier)databaseValue;
			}

			// The binary form is read from offset 0; any other value is parsed as the S-1-...
			// string form.
			if (databaseValue is byte[])
			{
				// binary form of the security identifier
				return new SecurityIdentifier((byte[])databaseValue, 0);
			}

			// string form of the security identifier
			return new SecurityIdentifier(databaseValue.ToString());
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>The Version.</returns>
		public virtual Version DatabaseToVersion(object databaseValue)
		{
			if (databaseValue is Version)
			{
				return (Version)databaseValue;
			}

			return new Version(databaseValue.ToString());
		}

		/// <summary>
		///     Converts the database value just read from the datasite to the managed value.
		/// </summary>
		/// <param name="databaseValue">The database value to be converted.</param>
		/// <returns>Converted string.</returns>
		public virtual string DatabaseToString(object databaseValue)
		{
			return databaseValue.ToString();
		}

		/// <summary>
		///     Converts the managed value to the value written to the datasite.
		///     The type specific conversions are virtual, so derived datasites can customize them.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted object ready to be written to the datasite.</returns>
		public object ManagedToDatabase(object managedValue)
		{
			// ADO.NET parameters take DBNull.Value, not null, for SQL NULL.
			if (managedValue == null)
			{
				return DBNull.Value;
			}

			// Each type goes to its virtual overload, so a derived site can change the stored form
			// per type.
			if (managedValue is bool)
			{
				return ManagedToDatabase((bool)managedValue);
			}

			if (managedValue is byte[])
			{
				return ManagedToDatabase((byte[])managedValue);
			}

			if (managedValue is DateTime)
			{
				return ManagedToDatabase((DateTime)managedValue);
			}

			if (managedValue is Guid)
			{
				return ManagedToDatabase((Guid)managedValue);
			}

			if (managedValue is int)
			{
				return ManagedToDatabase((int)managedValue);
			}

			if (managedValue is long)
			{
				return ManagedToDatabase((long)managedValue);
			}

			if (managedValue is SecurityIdentifier)
			{
				return ManagedToDatabase((SecurityIdentifier)managedValue);
			}

			if (managedValue is Version)
			{
				return ManagedToDatabase((Version)managedValue);
			}

			if (managedValue is string)
			{
				return ManagedToDatabase((string)managedValue);
			}

			// The cast unboxes the enum as int, which requires an int underlying type. Enums based
			// on other types throw InvalidCastException.
			if (managedValue.GetType().IsEnum)
			{
				return (int)managedValue;
			}

			// Any other type is passed to the driver as it is.
			return managedValue;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted boolean.</returns>
		public virtual object ManagedToDatabase(bool managedValue)
		{
			// The value is stored as 1 or 0, and DatabaseToBool reads the int back as non-zero.
			return managedValue ? 1 : 0;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted byte array.</returns>
		public virtual object ManagedToDatabase(byte[] managedValue)
		{
			return managedValue;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted DateTime.</returns>
		public virtual object ManagedToDatabase(DateTime managedValue)
		{
			return managedValue;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted GUID.</returns>
		public virtual object ManagedToDatabase(Guid managedValue)
		{
			return managedValue;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted integer.</returns>
		public virtual object ManagedToDatabase(int managedValue)
		{
			return managedValue;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted long.</returns>
		public virtual object ManagedToDatabase(long managedValue)
		{
			return managedValue;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted serialized security identifier.</returns>
		public virtual object ManagedToDatabase(SecurityIdentifier managedValue)
		{
			// The binary form is BinaryLength bytes long, and DatabaseToSecurityIdentifier reads
			// it back from offset 0.
			byte[] data = new byte[managedValue.BinaryLength];
			managedValue.GetBinaryForm(data, 0);
			return data;
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted version string.</returns>
		public virtual object ManagedToDatabase(Version managedValue)
		{
			// ToString generates a result that DatabaseToVersion can parse correctly.
			return managedValue.ToString();
		}

		/// <summary>
		///     Converts the managed value to the datasite format.
		/// </summary>
		/// <param name="managedValue">The managed value to be converted to datasite format.</param>
		/// <returns>The converted string.</returns>
		public virtual object ManagedToDatabase(string managedValue)
		{
			return managedValue;
		}

		/// <summary>
		///     Creates a non-exclusive connection to the database.
		/// </summary>
		/// <param name="connectionReason">The reason for connecting.</param>
		/// <returns>Connection object if the connection could be established.</returns>
		public virtual IDatabaseConnection CreateConnection(string connectionReason)
		{
			// false asks for shared access when the datasite registers its connections in the open
			// connections table.
			var dbConnection = new DatabaseConnection<PELVOVANDataSite>(this, connectionReason, false);
			try
			{
				dbConnection.Open();
				return dbConnection;
			}
			catch (Exception)
			{
				// Disposing releases what Open acquired before the failure; the exception is
				// rethrown unchanged.
				dbConnection.Dispose();
				dbConnection = null;
				throw;
			}
		}

		/// <summary>
		///     Creates a transaction to the database.
		/// </summary>
		/// <param name="reason">The reason for connecting.</param>
		/// <param name="readOnly">True if the calling code will only read from the datasite.</param>
		/// <returns>Transaction object if the connection was successful.</returns>
		public virtual IDatabaseTransaction CreateTransaction(string reason, bool readOnly = false)
		{
			// The null exclusive flag means transactions never register in the open connections
			// table themselves.
			var dbTransaction = new DatabaseTransaction<PELVOVANDataSite>(this, reason, readOnly, null);
			try
			{
				dbTransaction.Open();
				return dbTransaction;
			}
			catch (Exception exception)
			{
				// The log call is wrapped so a failing logger cannot replace the original
				// exception.
				try
				{
					PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Exception on creating a transaction for {0}, readonly: {1}", reason, readOnly), exception);
				}
				catch
				{
				}

				dbTransaction.Dispose();
				dbTransaction = null;
				throw;
			}
		}

		/// <summary>
		///     Creates a data base command for inserting a record into the data site.
		/// </summary>
		/// <param name="tableeName">Name of the table.</param>
		/// <param name="parameters">Command parameters.</param>
		/// <param name="outputResult">True if the newly created id is to be returned and false, if nothing is to be returned.</param>
		/// <returns>The data base command.</returns>
		public virtual IDbCommand CreateInsertCommand(string tableeName, CommandParameter[] parameters, bool outputResult = false)
		{
			// The first text returns the new row id through OUTPUT Inserted.id and is used when
			// outputResult is true. Both texts end with a SQL comment naming the caller.
			return CreateInsertCommandPrivate(tableeName, parameters, outputResult, "INSERT INTO {0} ({1}) OUTPUT Inserted.id VALUES ({2}); -- PELVOVANDataSite.CreateInsertCommand", "INSERT INTO {0} ({1}) VALUES ({2}); -- PELVOVANDataSite.CreateInsertCommand");
		}

		/// <summary>
		///     Creates a database command for counting the records in the data site.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="identityColumnName">Name of the identity column.</param>
		/// <param name="parameters">Command parameters.</param>
		/// <returns>The data base command.</returns>
		public virtual IDbCommand CreateCountCommand(string tableName, string identityColumnName, CommandParameter[] parameters)
		{
			var commandText = new StringBuilder();
			commandText.AppendFormat(CultureInfo.InvariantCulture, "SELECT COUNT([{0}]) FROM {1}", identityColumnName, tableName);

			CommandParameter[] finalParameters = null;
			if ((parameters != null) && (parameters.Length > 0))
			{
				finalParameters = new CommandParameter[parameters.Length];
				StringBuilder builder = null;
				for (var i = 0; i < parameters.Length; i++)
				{
					finalParameters[i] = new CommandParameter(parameters[i].Name, parameters[i].Value, parameters[i].Condition);
					if (builder == null)
					{
						builder = new StringBuilder(string.Format((IFormatProvider)null, " WHERE {0} {1} {{{2}}}", parameters[i].Name, parameters[i].ConditionString, i));
					}
					else
					{
						builder.AppendFormat(" AND {0} {1} {{{2}}}", parameters[i].Name, parameters[i].ConditionString, i);
					}
				}

				commandText.Append(builder.ToString());
			}

			return CreateCommand(commandText.ToString(), finalParameters);
		}

		/// <summary>
		///     Creates a database command for selecting records from the data site.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnNames">Column names to read; null or empty reads all of the columns.</param>
		/// <param name="parameters">Command parameters.</param>
		/// <param name="orderBy">Columns to sort by. To sort descending, add - before the name, + or nothing sorts ascending.</param>
		/// <param name="topCount">Reads the first n records from the datasite. If 0, records are not limited.</param>
		/// <returns>The data base command.</returns>
		public virtual IDbCommand CreateSelectCommand(string tableName, string[] columnNames, CommandParameter[] parameters, string[] orderBy, int topCount)
		{
			// Create a select template
			var commandText = new StringBuilder("SET NOCOUNT ON -- PELVOVANDataSite.CreateSelectCommand() > CommandTimeout = 60 (commandTimeout unspecified in the call to CreateSelectCommand) \r\n ");
			if (topCount > 0)
			{
				commandText.AppendFormat(CultureInfo.InvariantCulture, "SELECT TOP {0} {1} FROM {2}", topCount, GetColumnList(columnNames), tableName);
			}
			else
			{
				commandText.AppendFormat(CultureInfo.InvariantCulture, "SELECT {0} FROM {1}", GetColumnList(columnNames), tableName);
			}

			CommandParameter[] finalParameters = null;
			if ((parameters != null) && (parameters.Length > 0))
			{
				finalParameters = new CommandParameter[parameters.Length];
				StringBuilder builder = null;
				for (var i = 0; i < parameters.Length; i++)
				{
					finalParameters[i] = new CommandParameter(parameters[i].Name, parameters[i].Value, parameters[i].Condition);
					if (builder == null)
					{
						builder = new StringBuilder(string.Format((IFormatProvider)null, " WHERE {0} {1} {{{2}}}", parameters[i].Name, parameters[i].ConditionString, i));
					}
					else
					{
						builder.AppendFormat(" AND {0} {1} {{{2}}}", parameters[i].Name, parameters[i].ConditionString, i);
					}
				}

				commandText.Append(builder.ToString());
			}

			// Flush the sort string as an order list to the query
			if ((orderBy != null) && (orderBy.Length > 0))
			{
				var builder = new StringBuilder(" ORDER BY ");
				for (var i = 0; i < orderBy.Length; i++)
				{
					if (i > 0)
					{
						builder.Append(", ");
					}

					string column;
					string order;
					// A + prefix or no prefix sorts ascending, and a - prefix sorts descending:
					// {"-created", "name"} becomes "created DESC, name ASC".
					if (orderBy[i].StartsWith("+"))
					{
						column = orderBy[i].Substring(1);
						order = "ASC";
					}
					else if (orderBy[i].StartsWith("-"))
					{
						column = orderBy[i].Substring(1);
						order = "DESC";
					}
					else
					{
						column = orderBy[i];
						order = "ASC";
					}

					builder.AppendFormat(CultureInfo.InvariantCulture, "{0} {1}", column, order);
				}

				commandText.Append(builder.ToString());
			}

			return CreateCommand(commandText.ToString(), finalParameters);
		}

		/// <summary>
		///     Creates a database command for deleting records from the data site.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="parameters">Command parameters.</param>
		/// <returns>The data base command.</returns>
		public virtual IDbCommand CreateDeleteCommand(string tableName, params CommandParameter[] parameters)
		{
			var commandText = string.Format(CultureInfo.InvariantCulture, "DELETE FROM {0} -- PELVOVANDataSite.CreateDeleteCommand", tableName);

			CommandParameter[] finalParameters = null;
			if ((parameters != null) && (parameters.Length > 0))
			{
				finalParameters = new CommandParameter[parameters.Length];
				StringBuilder builder = null;
				for (var i = 0; i < parameters.Length; i++)
				{
					finalParameters[i] = new CommandParameter(parameters[i].Name, parameters[i].Value, CommandParameterCondition.Equal);
					if (builder == null)
					{
						builder = new StringBuilder(string.Format((IFormatProvider)null, "\r\nWHERE {0} = {{{1}}}", parameters[i].Name, i));
					}
					else
					{
						builder.AppendFormat(" AND {0} = {{{1}}}", parameters[i].Name, i);
					}
				}

				commandText += builder.ToString();
			}

			return CreateCommand(commandText, finalParameters);
		}

		/// <summary>
		///     Creates a command for updating records in the data site.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="setParameters">Command parameters for the SET part.</param>
		/// <param name="whereParameters">Command parameters for the WHERE clause.</param>
		/// <returns>The data base command.</returns>
		public virtual IDbCommand CreateUpdateCommand(string tableName, CommandParameter[] setParameters, CommandParameter[] whereParameters)
		{
			StringBuilder sqlKeyValuePairs = null;
			var parameters = new List<CommandParameter>();
			// setParameters must not be null. whereParameters may be null or empty for an update
			// without a WHERE part.
			for (var i = 0; i < setParameters.Length; i++)
			{
				// The parameter name has to contain the index, because the columns can appear more then once in this command
				var parameterIndex = parameters.Count.ToString(CultureInfo.InvariantCulture);
				parameters.Add(new CommandParameter(string.Format((IFormatProvider)null, "{0}_KEY_{1}", parameterIndex, setParameters[i].Name), setParameters[i].Value, CommandParameterCondition.Equal));

				if (sqlKeyValuePairs == null)
				{
					// For SET name and WHERE id, the parameters are named 0_KEY_name and 1_SET_id,
					// and the SET text reads "name = @0_KEY_name".
					sqlKeyValuePairs = new StringBuilder(string.Format(CultureInfo.InvariantCulture, "{0} = @{1}_KEY_{0}", setParameters[i].Name, parameterIndex));
				}
				else
				{
					sqlKeyValuePairs.AppendFormat(CultureInfo.InvariantCulture, ", {0} = @{1}_KEY_{0}", setParameters[i].Name, parameterIndex);
				}
			}

			var commandText = string.Format((IFormatProvider)null, "UPDATE {0} SET {1}", tableName, sqlKeyValuePairs);

			// Add the where clause
			if ((whereParameters != null) && (whereParameters.Length > 0))
			{
				StringBuilder whereStatement = null;
				for (var i = 0; i < whereParameters.Length; i++)
				{
					var parameterIndex = parameters.Count.ToString(CultureInfo.InvariantCulture);
					parameters.Add(new CommandParameter(string.Format((IFormatProvider)null, "{0}_SET_{1}", parameterIndex, whereParameters[i].Name), whereParameters[i].Value, CommandParameterCondition.Equal));

					if (whereStatement == null)
					{
						whereStatement = new StringBuilder(string.Format(CultureInfo.InvariantCulture, " WHERE {0} = {{{1}}}", whereParameters[i].Name, parameterIndex));
					}
					else
					{
						whereStatement.AppendFormat(CultureInfo.InvariantCulture, " AND {0} = {{{1}}}", whereParameters[i].Name, parameterIndex);
					}
				}

				commandText += whereStatement.ToString();
			}

			return CreateCommand(commandText, parameters.ToArray());
		}

		/// <summary>
		///     Counts the records in the datasite table.
		/// </summary>
		/// <param name="tableName">Name of the table in the database.</param>
		/// <returns>The row count.</returns>
		public virtual int CountRecords(string tableName)
		{
			var result = -1;
			using (CreateConnection("Datasite connection for counting the rows."))
			{
				using (IDbCommand commands = CreateCommand("SELECT COUNT(*) FROM " + tableName))
				{
					result = (int)DatabaseHelper.ExecuteScalar(commands);
				}
			}

			return result;
		}

		/// <summary>
		///     Execute an SQL command handwritten in the code.
		/// </summary>
		/// <param name="commandText">Text of the SQL command, the responsibility for the content is on the caller.</param>
		/// <returns>Lines affected by the command.</returns>
		public virtual int ExecuteCustomSqlCommand(string commandText)
		{
			var result = -1;
			using (CreateConnection("Datasite connection for custom queries."))
			{
				var command = CreateCommand(commandText);
				using (command)
				{
					result = DatabaseHelper.ExecuteNonQuery(command);
				}
			}

			return result;
		}

		/// <summary>
		///     Close the data site.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		///     Gets the meta info and the file info for the specified file.
		/// </summary>
		/// <param name="fileURI">URI of the file to look for.</param>
		/// <param name="metaInfo">The meta info.</param>
		/// <param name="fileInfo">The file info.</param>
		/// <returns>True, if file info exists.</returns>
		public bool GetFileInfo(string fileURI, out FileMetaInfo metaInfo, out FileInfoBase fileInfo)
		{
			metaInfo = null;
			fileInfo = null;
			var subject = string.Format((IFormatProvider)null, "Transaction to get file {0} from the site", fileURI);
			// The access time refresh in GetFileInfo(Guid) is a write. It is committed because
			// read-only transactions commit on dispose.
			using (CreateTransaction(subject, true))
			{
				// read the file meta
				metaInfo = FileMetaInfoAdapter.GetFileMetaInfo(fileURI, false);
				if (metaInfo != null)
				{
					fileInfo = GetFileInfo(metaInfo.FileInfoId);
					if (fileInfo == null)
					{
						PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "{0}: Not found file {1} - there is no such file in the datasite\r\n{2}", this, fileURI, new StackTrace()));
					}
				}
			}

			// A meta info whose file info is missing is logged with a stack trace and reported as
			// not found, yet metaInfo is still returned filled.
			return (fileInfo != null);
		}

		/// <summary>
		///     Checks the open connections table for outdated entries. If there are any, the entries of terminated
		///     processes are removed and an exception is thrown.
		/// </summary>
		public void HandleOutdatedConnectionTableEntries()
		{
			using (CreateConnection("Datasite connection for checking the outdated open connection entries"))
			{
				int oldEntryCount = 0;
				try
				{
					// A failed read counts as no outdated entries.
					oldEntryCount = openConnectionTable.GetOldEntryCount();
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Warn("Unable to read the outdated entries of the open connections table", ex);
				}

				// When outdated entries are found, the method throws even after removing the
				// entries of terminated processes.
				if (oldEntryCount > 0)
				{
					string message = string.Format((IFormatProvider)null, "{0} outdated entries found in the open connections table", oldEntryCount);
					PELVOVANContainer.CurrentLog.Warn(message);
					try
					{
						RemoveConnectionsOfTerminatedProcesses();
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Warn("Unable to remove the open connections of terminated processes", ex);
					}

					throw new PELVOVANInternalErrorException(message);
				}
			}
		}

		/// <summary>
		///     Performs a fast synchronization of a file set between datasites.
		/// </summary>
		/// <param name="fileSet">The collection of the file references.</param>
		/// <param name="destination">The target datasite.</param>
		/// <exception cref="InvalidOperationException">Thrown if the source and the target datasite are the same.</exception>
		internal void FastSynchronizeFileSet(ref FileSet fileSet, PELVOVANDataSite destination)
		{
			if (destination == this)
			{
				throw new InvalidOperationException("Cannot synchronize datasite with itself");
			}

			// Files to transfer with their source and destination information.
			Dictionary<FileSet.FileTransferInfo, SourceDestinationFileData> transferTable = new Dictionary<FileSet.FileTransferInfo, SourceDestinationFileData>();

			// Files to remove on the destination.
			Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>> removeTable = new Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>>();

			FileMetaInfo sourceFileMetaInfo = null;
			FileInfoBase sourceFileInfo = null;
			FileMetaInfo destFileMetaInfo = null;
			FileInfoBase destFileInfo = null;

			try
			{
				// Each site has its own connection stack, so both read-only transactions are
				// opened on this thread, and both commit on dispose.
				using (IDatabaseTransaction transaction1 = CreateTransaction("Preparing the copy fileset", true))
				{
					using (IDatabaseTransaction transaction2 = destination.CreateTransaction("Transferring the datasite data", true))
					{
						foreach (FileSet.FileTransferInfo file in fileSet.FileTransferInfos)
						{
							sourceFileMetaInfo = null;
							sourceFileInfo = null;
							destFileMetaInfo = null;
							destFileInfo = null;

							// first get the info which has to be removed on the destination datasite
							if (file.NeedsDelete && destination.GetFileInfo(file.DestinationServerPath, out destFileMetaInfo, out destFileInfo))
							{
								removeTable.Add(file, new Tuple<FileMetaInfo, FileInfoBase>(destFileMetaInfo, destFileInfo));
							}

							// get the source info
							if (GetFileInfo(file.SourceServerPath, out sourceFileMetaInfo, out sourceFileInfo))
							{
								destination.GetFileInfo(file.DestinationServerPath, out destFileMetaInfo, out destFileInfo);
								// A file is transferred when the destination is missing, or when
								// overwrite is allowed and the content differs. Equal content with
								// overwrite allowed is skipped; an existing destination without
								// overwrite throws. The content is read into memory now, while the
								// source transaction is open.
								if (null == destFileInfo || (fileSet.OverwriteDestination && !sourceFileInfo.ContentEquals(destFileInfo)))
								{
									// prepare the data for the source and destination
									transferTable.Add(file, new SourceDestinationFileData(sourceFileMetaInfo, sourceFileInfo, destFileMetaInfo, destFileInfo));

									// and save the source file content for the destination file
									file.SourceFileContent = fileManager.PullFile(sourceFileInfo);
								}
								else if ((null != destFileInfo) && !fileSet.OverwriteDestination)
								{
									// if the file overwrite is not allowed, we need to fail immediately
									throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Failing copy operation with the overwrite set to false for file {0}", destFileMetaInfo.ToString()));
								}
							}
							else if (!file.IsOptionalForPull)
							{
								// A missing optional source is skipped without a message.
								throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Failed to get the required FileInfo for all of the following mandatory file transfer informations:\r\n{0}", file));
							}
						}

						// Pulled contents are returned as copies made by ToArray, so the shared
						// pull stream can be emptied here.
						if (fileManager is FileManagerForDatabase)
						{
							((FileManagerForDatabase)fileManager).ResetStreams();
						}
					}
				}

				// The push runs after both read transactions are disposed. Any failure, including
				// one from the push, is wrapped with the file set in the message.
				destination.FastPushFileSet(fileSet, transferTable, removeTable);
			}
			catch (Exception exception)
			{
				throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Failed to copy file set {0}", fileSet), exception, true);
			}
		}

		/// <summary>
		///     Pushes the file contents collected by FastSynchronizeFileSet to this datasite.
		/// </summary>
		/// <param name="destinationFileSet">The file set to be pushed.</param>
		/// <param name="contentTableToTransfer">The source destination data tables.</param>
		/// <param name="contentTableToRemove">The content table to remove.</param>
		internal void FastPushFileSet(FileSet destinationFileSet, Dictionary<FileSet.FileTransferInfo, SourceDestinationFileData> contentTableToTransfer,
			Dictionary<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>> contentTableToRemove)
		{
			FileMetaInfo info = null;

			// create the target file info objects and push the file contents
			foreach (KeyValuePair<FileSet.FileTransferInfo, SourceDestinationFileData> item in contentTableToTransfer)
			{
				FileInfoBase destinationFileInfo = new FileInfoBase(item.Key.DestinationServerPath);
				destinationFileInfo.FileSetId = destinationFileSet.FileSetId;
				destinationFileInfo.Hash = item.Value.SourceFileInfo.Hash;
				destinationFileInfo.Size = item.Value.SourceFileInfo.Size;

				if (item.Value.DestFileMetaInfo != null)
				{
					// The existing meta info is relinked to the new file info id before the row
					// exists; the update is saved in the transaction below.
					item.Value.DestFileMetaInfo.FileInfoId = destinationFileInfo.Id;
				}

				item.Value.DestFileInfo = destinationFileInfo;

				// push the collected content
				fileManager.PushFile(ref destinationFileInfo, item.Key.SourceFileContent);

				// File info rows are inserted outside the transaction below, so they stay if it
				// rolls back.
				FileInfoAdapter.InsertObject(destinationFileInfo, false);
			}

			using (IDatabaseTransaction transaction = CreateTransaction("Preparing the copy fileset", false))
			{
				// add missing metainfo records and update the rest
				foreach (KeyValuePair<FileSet.FileTransferInfo, SourceDestinationFileData> item in contentTableToTransfer)
				{
					if (item.Value.DestFileMetaInfo != null)
					{
						try
						{
							FileMetaInfoAdapter.UpdateObject(item.Value.DestFileMetaInfo);
						}
						catch (Exception exception)
						{
							// A failed update is only logged and does not stop the other files.
							PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Unable to update the file meta info element {0}", item.Value.DestFileMetaInfo), exception);
						}
					}
					else
					{
						FileMetaInfo fileMetaInfo = new FileMetaInfo(item.Key.DestinationServerPath, item.Key.FileDescription);
						fileMetaInfo.FileInfoId = item.Value.DestFileInfo.Id;
						info = fileMetaInfo;
						
						FileMetaInfoAdapter.InsertObject(info, false);
					}
				}

				// remove the overwritten metainfo records
				foreach (KeyValuePair<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>> removePair in contentTableToRemove)
				{
					// This removes the meta info of destinations flagged NeedsDelete, in the same
					// transaction as the relinks.
					FileMetaInfoAdapter.RemoveObject(removePair.Value.Item1);
				}

				transaction.Succeed();
			}

			// After the transaction to swap out the file meta infos, remove the file infos and the content
			foreach (KeyValuePair<FileSet.FileTransferInfo, Tuple<FileMetaInfo, FileInfoBase>> transferInfo in contentTableToRemove)
			{
				// This runs after the commit, and failures of either removal are ignored.
				try
				{
					FileInfoAdapter.RemoveObject(transferInfo.Value.Item2);
				}
				catch
				{
					// Failing to remove a stale file info must not break the synchronization
				}

				try
				{
					fileManager.RemoveFile(transferInfo.Value.Item2);
				}
				catch
				{
					// Failing to remove a stale file must not break the synchronization
				}
			}
		}

		/// <summary>
		///     Create the command to be passed to the database driver client. This function automatically
		///     associates the current transaction.
		/// </summary>
		/// <param name="commandText">The SQL command text.</param>
		/// <returns>The command.</returns>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The SQL string can contain user input in SQL CE lister application. Other code paths seems to be safe.")]
		internal virtual IDbCommand CreateCommand(string commandText)
		{
			IDbCommand dbCommand = DataBaseConnection.CreateCommand();

			// The caller can add additional parameters, if needed
			dbCommand.CommandText = commandText;
			// The command must carry the pending transaction of the connection. ADO.NET providers
			// such as SqlClient refuse to execute a command without it while a local transaction
			// is open.
			dbCommand.CommandType = CommandType.Text;

			// This applies the current transaction to the just created command.
			dbCommand.Transaction = Transaction;

			return dbCommand;
		}

		/// <summary>
		///     Create the command to be passed to the database driver client including the parameters.
		///     This function automatically associates the current transaction.
		/// </summary>
		/// <param name="commandText">The SQL command text.</param>
		/// <param name="parameters">The SQL command parameters.</param>
		internal IDbCommand CreateCommand(string commandText, params CommandParameter[] parameters)
		{
			// Without parameters, the text is used as it is and braces need no escaping.
			if (null == parameters)
			{
				return CreateCommand(commandText);
			}

			// The placeholders to be formatted into the command text
			List<string> parameterNamePlaceholders = new List<string>();

			// The parameter names and the database values to be added to the command
			Dictionary<string, object> filledDatabaseOrderedValues = new Dictionary<string, object>();

			// The position in parameters is the index used in the command text: {0} takes the
			// placeholder of the first parameter, {1} the second. Literal braces in the text must
			// be doubled because the text goes through string.Format. Duplicate parameter names
			// throw from Dictionary.Add.
			foreach (CommandParameter commandParameter in parameters)
			{
				string parameterName;
				string parameterValueString;

				// Resolve the parameter name and the placeholder
				GetParameterNames(commandParameter.Name, out parameterName, out parameterValueString);

				// Database value representation of obj
				object databaseObject = ManagedToDatabase(commandParameter.Value);

				if (commandParameter.Condition == CommandParameterCondition.Like)
				{
					var testPattern = new Regex(@".*\[.*\].*");
					// For LIKE, the placeholder becomes the value itself in square brackets
					// instead of a parameter name. The value must be empty or contain a [...]
					// group: "[a-c]%" passes, "abc%" throws.
					parameterValueString = string.Format(CultureInfo.InvariantCulture, "[{0}]", commandParameter.Value.ToString());

					if ((!string.IsNullOrEmpty(commandParameter.Value.ToString())) && (!testPattern.IsMatch(commandParameter.Value.ToString())))
					{
						throw new PELVOVANInternalErrorException("Potential SQL injection found");
					}
				}

				// Add the value to the name list
				parameterNamePlaceholders.Add(parameterValueString);

				// Add the database value for the parameter
				filledDatabaseOrderedValues.Add(parameterName, databaseObject);
			}

			// Format the expression with the parameter placeholders to have a completed query
			string format = string.Format((IFormatProvider)null, commandText, parameterNamePlaceholders.ToArray());

			// Create the database command
			IDbCommand dbCommand = CreateCommand(format);

			// Add the parameters to the command
			foreach (KeyValuePair<string, object> databaseOrderedValue in filledDatabaseOrderedValues)
			{
				IDbDataParameter parameter = dbCommand.CreateParameter();
				parameter.ParameterName = databaseOrderedValue.Key;
				parameter.Value = databaseOrderedValue.Value;

				dbCommand.Parameters.Add(parameter);
			}

			return dbCommand;
		}

		/// <summary>
		///     Create the insert command.
		/// </summary>
		/// <param name="tableName">The table name in the database.</param>
		/// <param name="parameters">The parameters which will be inserted.</param>
		/// <param name="outputResult">Determines if the created row will be output (true) or not (false).</param>
		/// <param name="outputResultCommandText">The format string of the command with output.</param>
		/// <param name="noOutputResultCommandText">The format string of the command without output.</param>
		/// <returns>The database command to be executed.</returns>
		protected IDbCommand CreateInsertCommandPrivate(string tableName, CommandParameter[] parameters, bool outputResult, string outputResultCommandText, string noOutputResultCommandText)
		{
			// parameters must contain at least one entry, since the values text is built from
			// them.
			var columns = new string[parameters.Length];
			StringBuilder values = null;

			// Iterate over the input parameters and create the command parameters and the values
			var finalParameters = new CommandParameter[parameters.Length];
			for (var i = 0; i < parameters.Length; i++)
			{
				// Column names are taken from the parameter names and bracketed by GetColumnList.
				finalParameters[i] = new CommandParameter(parameters[i].Name, parameters[i].Value, CommandParameterCondition.Equal);
				columns[i] = parameters[i].Name;

				if (values == null)
				{
					values = new StringBuilder(string.Format((IFormatProvider)null, "{{{0}}}", i));
				}
				else
				{
					values.AppendFormat(", {{{0}}}", i);
				}
			}

			var commandText = string.Format((IFormatProvider)null, outputResult ? outputResultCommandText : noOutputResultCommandText, tableName, GetColumnList(columns), values.ToString());

			var command = CreateCommand(commandText, finalParameters);
			return command;
		}

		/// <summary>
		///     Dispose the object.
		/// </summary>
		/// <param name="disposing">True if called from Dispose() method.</param>
		protected void Dispose(bool disposing)
		{
			// Dispose FileManager for Database, if it exists.
			if (fileManager is FileManagerForDatabase)
			{
				((FileManagerForDatabase)fileManager).Dispose();
			}

			// Close the connection.
			Close();
		}

		/// <summary>
		///     Gets the SQL column list.
		/// </summary>
		/// <param name="columnNames">The column names.</param>
		/// <returns>The SQL column list.</returns>
		protected string GetColumnList(string[] columnNames)
		{
			if ((columnNames == null) || (columnNames.Length == 0))
			{
				return "*";
			}

			// Each name is wrapped in brackets: {"id", "content"} gives "[id], [content]". Null or
			// empty selects every column.
			return string.Join(", ", columnNames.Select(c => "[" + c + "]"));
		}

		/// <summary>
		///     Wait and acquire the lock. This method waits while the connection stack is held by another thread
		///     and then pushes the connection onto the stack.
		/// </summary>
		/// <param name="conn">The database connection to wait for and acquire.</param>
		/// <returns>The connection on the top of the stack before, null if the stack was empty.</returns>
		protected IDatabaseConnection WaitAndAcquireLock(IDatabaseConnection conn)
		{
			// Can't continue, as the connection is not valid
			if (null == conn)
			{
				throw new ArgumentNullException("conn");
			}

			// The lock is reentrant per thread only. A connection nests when the entry on top of
			// the stack belongs to its own thread. A connection from any other thread waits until
			// the stack is empty.
			bool waiting = true;
			IDatabaseConnection ccon = null;
			Stopwatch tickWatch;
			Stopwatch watch = Stopwatch.StartNew();
			long maximumWaitMilliseconds = 300000; // 5 minutes

			while (waiting)
			{
				ccon = null;

				// Peeking and pushing happen under one lock, so another thread cannot push between
				// the check and the push.
				lock (ConnectionStack)
				{
					// If the connection stack is empty the wait is over.
					if (ConnectionStack.Count == 0)
					{
						waiting = false;
					}
					else
					{
						tickWatch = Stopwatch.StartNew();
						// TryPeek is given 50 ms on a non-empty stack before the failure is
						// treated as a programming error.
						while (!ConnectionStack.TryPeek(out ccon))
						{
							if (tickWatch.ElapsedMilliseconds > 50)
							{
								throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Programming error: failed to read the top of the not empty connection stack, acquiring the lock on {0}", conn.ConnectionReason));
							}

							Thread.Sleep(10);
						}

						tickWatch.Stop();

						// When the operation cannot complete within the time limit, we fail as well
						if (watch.ElapsedMilliseconds > maximumWaitMilliseconds)
						{
							// The five-minute limit counts from the first attempt, across all
							// sleeps.
							throw new PELVOVANInternalErrorException("Failed to acquire the datasite connection lock within the given limit, suspecting a forgotten dispose or test connection overlap");
						}

						// The stack can be used by the thread that holds it
						waiting = (ccon.ThreadId != conn.ThreadId);
					}

					if (!waiting)
					{
						// The previous top, or null for an empty stack, is returned as the parent
						// of the new connection.
						ConnectionStack.Push(conn);
						break;
					}
				}

				// otherwise we wait and check again
				Thread.Sleep(10);
			}

			return ccon;
		}

		/// <summary>
		///     Used to release a synchronization lock on the datasite. Throws if the connection is not on the top of the stack.
		/// </summary>
		/// <param name="conn">The database connection to release the lock on.</param>
		protected void ReleaseLock(IDatabaseConnection conn)
		{
			// Can't continue, as the connection is not valid
			if (null == conn)
			{
				throw new ArgumentNullException("conn");
			}

			string exception;

			lock (ConnectionStack)
			{
				if (ConnectionStack.Count == 0)
				{
					exception = string.Format((IFormatProvider)null, "Programming error: trying to release the transaction stack with no transactions on the top of the stack on datasite {0} for connection {1}", SiteName, conn.ConnectionReason);
					throw new PELVOVANInternalErrorException(exception);
				}

				IDatabaseConnection connectionCandidate;
				Stopwatch watch = Stopwatch.StartNew();
				while (!ConnectionStack.TryPeek(out connectionCandidate))
				{
					if (watch.ElapsedMilliseconds > 50)
					{
						throw new PELVOVANInternalErrorException("Programming error: unexpected failure to Peek on a non-empty stack");
					}

					Thread.Sleep(10);
				}

				watch.Stop();

				// Connections must be released in reverse order of opening, innermost first.
				// Releasing any other entry throws and leaves the stack unchanged.
				if (connectionCandidate != conn)
				{
					exception = string.Format((IFormatProvider)null, "Programming error: releasing a connection that was not top of the stack {1} instead of {3} on datasite {0}\r\nAre we in the right thread? {2} == {4}", SiteName, connectionCandidate.ConnectionReason, connectionCandidate.ThreadId, conn.ConnectionReason, conn.ThreadId);
					throw new PELVOVANInternalErrorException(exception);
				}

				watch = Stopwatch.StartNew();
				while (!ConnectionStack.TryPop(out connectionCandidate))
				{
					if (watch.ElapsedMilliseconds > 50)
					{
						throw new PELVOVANInternalErrorException("Programming error: unexpected failure to Pop on a non-empty stack");
					}

					Thread.Sleep(10);
				}

				watch.Stop();
			}
		}

		/// <summary>
		///     Follows the connection state machine to ensure that it is in the desired state. The call
		///     waits in any intermediate state (connecting, executing, fetching) for up to timeoutMilliseconds or until the operation
		///     completes.
		/// </summary>
		/// <param name="desiredState">
		///     The desired state; Connecting, Executing, Fetching and Broken cause ArgumentException to be thrown.
		/// </param>
		/// <param name="timeoutMilliseconds">The time to wait, before aborting the operation with an exception.</param>
		/// <param name="reason">The reason of this call.</param>
		/// <returns>
		///     Returns the current state of the connection.
		/// </returns>
		protected ConnectionState EnsureConnectionState(ConnectionState desiredState, int timeoutMilliseconds, string reason)
		{
			// Check for validity of desiredState value
			switch (desiredState)
			{
				// Only Open and Closed can be requested.
				case ConnectionState.Connecting:
				case ConnectionState.Executing:
				case ConnectionState.Fetching:
				case ConnectionState.Broken:
					{
						throw new ArgumentException(string.Format((IFormatProvider)null, "The desired state provided as the argument, {0} is not one of the valid states to check for.", desiredState), "desiredState");
					}
			}

			// Check to make sure that the database connection is not null; if it is, exit immediately
			if (null == DataBaseConnection)
			{
				PELVOVANContainer.CurrentLog.Warn("Attempting to call EnsureConnectionState when the database connection is null");
				return ConnectionState.Closed;
			}

			var watch = Stopwatch.StartNew();

			ConnectionState currentState = DataBaseConnection.State;
			ConnectionState initialState = currentState;
			// Each pass moves one step: an interim state waits 500 ms, Open is closed, Closed is
			// opened. Any other pair of state and target only re-reads the state.
			while (currentState != desiredState)
			{
				switch (currentState)
				{
					case ConnectionState.Connecting:
					case ConnectionState.Executing:
					case ConnectionState.Fetching:
						{
							PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "The database connection was in an interim state ({0}) while attempting to ensure a connected state", currentState));
							Thread.Sleep(500);
							break;
						}

					case ConnectionState.Open:
						{
							if (ConnectionState.Closed == desiredState)
							{
								try
								{
									DataBaseConnection.Close();
								}
								catch (System.Data.SqlClient.SqlException ex)
								{
									// Only a debug entry is added for this error code and message;
									// the exception is rethrown either way.
									if (ex.ErrorCode == -2146232060 && ex.Message.Contains("There is already an open DataReader associated with this Command which must be closed first."))
									{
										var error = string.Format((IFormatProvider)null, "Thrown SQL exception of {0}", ex.ErrorCode);
										PELVOVANContainer.CurrentLog.Debug(error, ex);
									}

									throw;
								}
							}

							break;
						}

					case ConnectionState.Closed:
						{
							if (ConnectionState.Open == desiredState)
							{
								try
								{
									DataBaseConnection.Open();
								}
								catch (System.Data.SqlClient.SqlException ex)
								{
									if (ex.ErrorCode == -2146232060 && ex.Message.Contains("There is already an open DataReader associated with this Command which must be closed first."))
									{
										var error = string.Format((IFormatProvider)null, "Thrown SQL exception of {0}", ex.ErrorCode);
										PELVOVANContainer.CurrentLog.Debug(error, ex);
									}

									throw;
								}
							}

							break;
						}

					// An unknown state, such as Broken, ends the call and returns that state
					// instead of waiting.
					default:
						{
							PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "EnsureConnectionState found an unknown state {1} on connection {0}", SiteName, currentState));
							return currentState;
						}
				}

				currentState = DataBaseConnection.State;

				// The timeout is checked after each step. Reaching the target late only logs a
				// warning; failing to reach it throws TimeoutException.
				if (watch.ElapsedMilliseconds > timeoutMilliseconds)
				{
					// The timeout has been hit before the connection reached the desired state.
					if (currentState != desiredState)
					{
						string exception = string.Format((IFormatProvider)null, "Failed to achieve connection state '{0}' by being (initially) in state '{1}', the operation ended in state '{2}'. Operation completed in {3} milliseconds.", desiredState, initialState, currentState, timeoutMilliseconds);
						throw new TimeoutException(exception);
					}

					// The desired state was reached, but only after the timeout
					string error = string.Format((IFormatProvider)null, "Failed to achieve connection state '{0}' by being (initially) in state '{1}', the operation ended in state '{2}'. Operation completed in {3} milliseconds.", desiredState, initialState, currentState, timeoutMilliseconds);
					PELVOVANContainer.CurrentLog.Warn(error);
				}
			}

			return currentState;
		}

		/// <summary>
		///     Registers the connection in the open connections table and waits until the requested access is granted.
		/// </summary>
		/// <param name="description">The description of the connection.</param>
		/// <param name="exclusive">True if exclusive access is requested.</param>
		/// <returns>The registered open connection entry.</returns>
		protected OpenConnectionInfo AcquireConnection(string description, bool exclusive)
		{
			// random also serves as the lock object, so registrations made through this site
			// instance run one at a time.
			lock (random)
			{
				OpenConnectionInfo connectionInfo = new OpenConnectionInfo();
				connectionInfo.Client = processDescription;
				connectionInfo.Description = description;
				connectionInfo.Exclusive = exclusive;

				// This connection nests on the one being opened, which this thread has already
				// pushed onto the stack. Its Open therefore returns early as a child and does not
				// register in the open connections table again.
				using (CreateConnection("Datasite connection for registering an open connection"))
				{
					try
					{
						if (exclusive)
						{
							AcquireExclusiveConnection(connectionInfo);
						}
						else
						{
							AcquireSharedConnection(connectionInfo);
						}
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Error("Unable to register the connection in the open connections table", ex);
						throw;
					}
				}

				return connectionInfo;
			}
		}

		/// <summary>
		///     Removes the connection entry from the open connections table, retrying for up to a minute.
		/// </summary>
		/// <param name="connectionInfo">The open connection entry to remove.</param>
		/// <param name="reason">The reason of the connection.</param>
		/// <returns>True if the entry has been removed.</returns>
		protected bool DisposeConnection(OpenConnectionInfo connectionInfo, string reason)
		{
			Stopwatch watch = new Stopwatch();
			try
			{
				watch.Start();
				while (true)
				{
					try
					{
						openConnectionTable.RemoveObject(connectionInfo);
						return true;
					}
					catch (Exception ex)
					{
						SqlCeException sqlCeException = ex as SqlCeException;
						// For this native SQL CE error, the removal is given up at once without
						// retry.
						if (sqlCeException != null && sqlCeException.NativeError == 25155)
						{
							string error = string.Format((IFormatProvider)null, "Unable to remove the open connection entry {0}", connectionInfo);
							PELVOVANContainer.CurrentLog.Error(error);
							return false;
						}

						// An entry that is already gone from the table ends the retries.
						if (openConnectionTable.GetObject(connectionInfo.Id) == null)
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "The open connection entry {0} no longer exists", connectionInfo));
							return false;
						}

						// The connection is reopened if needed before the next try. Retries sleep
						// a random time below one second until 60 seconds have elapsed.
						EnsureConnectionState(ConnectionState.Open, 30000, reason);
						long elapsedMilliseconds = watch.ElapsedMilliseconds;
						PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Failed to remove the open connection entry {0} after {1} milliseconds", connectionInfo, elapsedMilliseconds), ex);
						if (elapsedMilliseconds < 60000)
						{
							Thread.Sleep(random.Next(1000));
						}
						else
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Giving up removing the open connection entry {0}", connectionInfo));
							return false;
						}
					}
				}
			}
			finally
			{
				watch.Stop();
			}
		}

		private void RollbackSuccessfullyInsertedFiles(Dictionary<FileSet.FileTransferInfo, FileInfoBase> successfullyInsertedFiles, Guid fileSetId)
		{
			// Only rows flagged AlreadyInserted are removed from the file info table; the others
			// were never written there.
			foreach (var fileInfo in successfullyInsertedFiles.Values)
			{
				// if the file info has been inserted to the datasite, remove it directly
				if (fileInfo.AlreadyInserted)
				{
					try
					{
						FileInfoAdapter.RemoveObject(fileInfo.Id);
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Exception on rolling back partially completed fileset transaction {0}", fileInfo), ex);
					}
				}

				// if the content has been pushed, we need to remove it
				if (fileInfo.Size >= 0)
				{
					// A non-negative Size is read as content having been pushed. Both file
					// managers set Size when pushing, and PushFileSet sets it before pushing a
					// replacement. Failures are only logged, so every entry is visited.
					try
					{
						fileManager.RemoveFile(fileInfo);
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Unable to delete the file system file FileInfo object {0}", fileInfo), ex);
					}
				}
			}
		}

		private FileInfoBase GetFileInfo(Guid fileInfoId)
		{
			FileInfoBase fileInfo = FileInfoAdapter.GetObject(fileInfoId);

			// Refresh the access time if it is older than the touch interval
			if (fileInfo != null && (DateTime.UtcNow - fileInfo.LastAccessTime) > fileTouchInterval)
			{
				// The access time is refreshed at most about once a day per file: a file last read
				// 25 hours ago is touched, one read 23 hours ago is not. The LastAccessTime in
				// memory is left as it was read.
				FileInfoAdapter.TouchFile(fileInfo.Id);
			}

			return fileInfo;
		}

		private byte[] ReadFileFromFileSystem(string fullFilePath)
		{
			try
			{
				return File.ReadAllBytes(fullFilePath);
			}
			catch (IOException ex)
			{
				if (Handles.IsFileLocked(ex))
				{
					PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Locked source file detected while pushing fileset to datasite: {0}", fullFilePath));

					int markerIndex = fullFilePath.IndexOf(SessionFolderMarker);
					// The marker is 18 characters long, so the session GUID starts right after it
					// and takes 36 characters in its standard hyphenated form. Shorter paths skip
					// the dump.
					if (markerIndex >= 0 && fullFilePath.Length >= markerIndex + 18 + 36)
					{
						string sessionId = fullFilePath.Substring(markerIndex + 18, 36);
						SessionFilesCheckPoint.DumpActiveSessionDataUsages(SessionFolderMarker + sessionId, null, true);
					}
				}

				// The IOException is rethrown in every case; the dump only adds diagnostics.
				throw;
			}
		}

		private void TouchAccessTimeInSeconds(FileInfoBase fileInfo)
		{
			DateTime time = FileInfoAdapter.TouchFile(fileInfo.Id);
			// DateTime.MinValue from TouchFile means no new time was returned, so the value in
			// memory is kept.
			if (time != DateTime.MinValue)
			{
				fileInfo.LastAccessTime = time;
			}

			// Touch the content as well, if it is stored in the database
			if (fileManager is FileManagerForDatabase)
			{
				FileManagerForDatabase fileMgr = fileManager as FileManagerForDatabase;
				FileContentAdapter adapter = fileMgr.FileContentAdapter;
				adapter.TouchFile(fileInfo.FileContentId);
			}
		}

		private void RemoveOwnOutdatedConnections()
		{
			if (openConnectionTable.GetOldEntryCount() > 0)
			{
				List<OpenConnectionInfo> oldEntries = openConnectionTable.GetOldEntries();
				// Only entries with this same process description are removed here. Outdated
				// entries of other processes are left to RemoveConnectionsOfTerminatedProcesses.
				oldEntries.RemoveAll(c => c.Client != processDescription);
				int count = oldEntries.Count;
				if (count > 0)
				{
					PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Removing {0} outdated open connection entries of this process", count));
					foreach (OpenConnectionInfo entry in oldEntries.ToArray())
					{
						try
						{
							PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Removing outdated open connection entry {0}", entry));
							openConnectionTable.RemoveObject(entry.Id);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Unable to remove outdated open connection entry {0}", entry), ex);
						}
					}
				}
			}
		}

		private void AcquireExclusiveConnection(OpenConnectionInfo connectionInfo)
		{
			// Stale entries of this process are removed before inserting, so they cannot count
			// against the wait below.
			RemoveOwnOutdatedConnections();
			openConnectionTable.InsertObject(connectionInfo, false);
			RemoveConnectionsOfTerminatedProcesses();

			// The loop waits while GetCount(false) reports entries. After 60 s, entries of
			// terminated processes are purged on every pass; after 120 s, the wait fails.
			int count = openConnectionTable.GetCount(false);
			Stopwatch watch = Stopwatch.StartNew();
			try
			{
				while (count > 0)
				{
					if (watch.ElapsedMilliseconds > 60000)
					{
						RemoveConnectionsOfTerminatedProcesses();
						if (watch.ElapsedMilliseconds > 120000)
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Unable to acquire exclusive datasite access within {0} milliseconds", 120000));
						}
					}

					Thread.Sleep(10);
					count = openConnectionTable.GetCount(false);
				}
			}
			finally
			{
				watch.Stop();
			}

			// wait until our entry is the first one
			OpenConnectionInfo firstConnection = openConnectionTable.GetFirstConnection(true);
			// Then the method waits until this entry is first among the connections returned by
			// GetFirstConnection(true).
			while (firstConnection.Id != connectionInfo.Id)
			{
				Thread.Sleep(10);
				firstConnection = openConnectionTable.GetFirstConnection(true);
			}
		}

		private void AcquireSharedConnection(OpenConnectionInfo connectionInfo)
		{
			RemoveOwnOutdatedConnections();
			RemoveConnectionsOfTerminatedProcesses();

			Stopwatch watch = Stopwatch.StartNew();
			try
			{
				// Insertion is retried every 10 ms until the table accepts a shared entry, with
				// the same 60 s purge and 120 s failure limits as the exclusive case.
				while (!openConnectionTable.InsertNonExclusiveConnectionIfPossible(connectionInfo))
				{
					if (watch.ElapsedMilliseconds > 60000)
					{
						RemoveConnectionsOfTerminatedProcesses();
						if (watch.ElapsedMilliseconds > 120000)
						{
							throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Unable to acquire shared datasite access within {0} milliseconds", 120000));
						}
					}

					Thread.Sleep(10);
				}
			}
			finally
			{
				watch.Stop();
			}
		}

		private void RemoveConnectionsOfTerminatedProcesses()
		{
			List<OpenConnectionInfo> entries = openConnectionTable.GetObjects();
			foreach (OpenConnectionInfo entry in entries.ToArray())
			{
				// Entries of this process are never removed here. Another process's entry is
				// removed when ProcessHelper finds no such process. One older than 60 s whose
				// process is alive is only logged.
				if (processDescription != entry.Client)
				{
					if (!IsClientProcessAlive(entry))
					{
						RemoveConnectionEntry(entry);
					}
					else if (entry.Age.TotalMilliseconds > 60000)
					{
						PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Open connection entry {0} is held for a long time", entry));
					}
				}
			}
		}

		private bool IsClientProcessAlive(OpenConnectionInfo connectionInfo)
		{
			return ProcessHelper.LookupProcess(connectionInfo.Client);
		}

		private void RemoveConnectionEntry(OpenConnectionInfo connectionInfo)
		{
			PELVOVANContainer.CurrentLog.Info(string.Format((IFormatProvider)null, "Removing open connection entry {0} of a terminated process", connectionInfo));
			openConnectionTable.RemoveObject(connectionInfo.Id);
		}

		#region Sealed Structures & Classes
		/// <summary>
		///     Defines a connection to the database. The constructor only initializes the object, Open
		///     acquires the datasite lock and opens the underlying connection.
		/// </summary>
		/// <typeparam name="TSite">The type of the datasite.</typeparam>
		protected partial class DatabaseConnection<TSite> : IDisposable, IDatabaseConnection where TSite : PELVOVANDataSite
		{
			private ConnectionState dataBaseConnectionState;
			private DateTime exclusiveDatasiteAccessStartDate;
			private OpenConnectionInfo exclusiveDatasiteConnectionInfo;
			private bool isDisposed;
			private string reason;
			private int threadId;
			private Stopwatch timer;
			private TSite datasite;

			private bool? exclusive;

			/// <summary>
			///     Constructor of the connection class.
			/// </summary>
			/// <param name="dataSite">The datasite for which the connection is established.</param>
			/// <param name="reasonString">The reason string specified by the caller.</param>
			/// <param name="isExclusive">Specifies if the connection requests exclusive access to the datasite.</param>
			[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "closing connection is needed in case of failure")]
			public DatabaseConnection(TSite dataSite, string reasonString, bool? isExclusive)
			{
				try
				{
					timer = Stopwatch.StartNew();

					// Sanity check the database connection at the first place to fail faster.
					if (null == dataSite.DataBaseConnection)
					{
						// This fails before touching the stack when the site has no connection;
						// the catch disposes and rethrows.
						throw new InvalidOperationException("The datasite failed to open, connection is null");
					}

					// Lock this object for initialization
					lock (this)
					{
						reason = reasonString;
						datasite = dataSite;
						// The id of the creating thread decides nesting in WaitAndAcquireLock. A
						// connection must therefore be opened and disposed on the thread that
						// created it.
						threadId = Thread.CurrentThread.ManagedThreadId;
						exclusive = isExclusive;
					}
				}
				catch
				{
					Dispose();
					throw;
				}
			}

			/// <summary>
			///     Gets the reason for opening the connection.
			/// </summary>
			public string ConnectionReason
			{
				get
				{
					return reason;
				}
			}

			/// <summary>
			///     Get the parent connection, that was opened prior to this one. Can be null, if this is on the bottom of the
			///     connection stack.
			/// </summary>
			public IDatabaseConnection ParentConnection
			{
				get;
				private set;
			}

			/// <summary>
			///     Diagnostic-only value containing the connection stack.
			/// </summary>
			public string ConnectionStack
			{
				get
				{
					// When this is the bottom of the stack, we display the current reason
					if (ParentConnection == null)
					{
						// The bottom entry shows its own reason; nested ones read like
						// "outer->middle->inner".
						return ConnectionReason;
					}

					// Otherwise, we display a detailed stack.
					return ParentConnection.ConnectionStack + "->" + ConnectionReason;
				}
			}

			/// <summary>
			///     Gets the nesting level of the connection.
			/// </summary>
			public int NestingLevel
			{
				get
				{
					// The bottom entry is level 0, so the third nested connection is level 2.
					if (ParentConnection == null)
					{
						return 0;
					}

					return ParentConnection.NestingLevel + 1;
				}
			}

			/// <summary>
			///     Thread id, the thread that created this object.
			/// </summary>
			public int ThreadId
			{
				get
				{
					return threadId;
				}
			}

			/// <summary>
			///     Gets the stopwatch measuring the operation.
			/// </summary>
			protected Stopwatch Timer
			{
				get
				{
					return timer;
				}
			}

			/// <summary>
			///     Gets the reference to the datasite, that owns this connection.
			/// </summary>
			protected TSite Site
			{
				get
				{
					return datasite;
				}
			}

			/// <summary>
			///     Gets if this connection requests exclusive access to the datasite by means of the open connection table
			///     (if available).
			/// </summary>
			protected bool? Exclusive
			{
				get
				{
					return exclusive;
				}
			}

			/// <summary>
			///     Acquires the datasite lock and opens the database connection if this is the bottom of the connection stack.
			/// </summary>
			/// <returns>True, if the connection has been opened and false if a parent connection exists.</returns>
			public virtual bool Open()
			{
				try
				{
					// The timer restarts here, so it measures from Open and not from construction.
					timer = Stopwatch.StartNew();

					lock (this)
					{
						// Returns the top of the stack, which becomes the parent of this connection.
						ParentConnection = Site.WaitAndAcquireLock(this);
					}

					// The state recorded below, before any opening, is what RestoreDataSiteState
					// returns the connection to.
					if (Site.DataBaseConnection == null)
					{
						throw new PELVOVANInternalErrorException("The datasite is not initialized at the time with which the lock has been acquired, cannot continue");
					}

					// Save the current database connection state to restore it later
					dataBaseConnectionState = Site.DataBaseConnection.State;

					// The parent connection has already opened the connection.
					if (ParentConnection != null)
					{
						// A nested connection reuses the connection opened by the bottom one,
						// never registers, and returns false.
						return false;
					}

					// open the database connection and ensure it's done
					var state = Site.EnsureConnectionState(ConnectionState.Open, 30000, ConnectionReason);
					if (state != ConnectionState.Open)
					{
						var exception = string.Format((IFormatProvider)null, "Datasite {0} is unable to establish a connection ({1})", Site.SiteName, state);
						throw new PELVOVANInternalErrorException(exception);
					}

					// register the connection in the open connections table if the datasite uses it
					if (Site.UseConnectionTable && (ParentConnection == null))
					{
						// Only connections created with a non-null exclusive flag are registered.
						// CreateConnection(string) passes false and registers shared access;
						// transactions pass null and never register themselves.
						if (Exclusive.HasValue)
						{
							try
							{
								exclusiveDatasiteConnectionInfo = Site.AcquireConnection(ConnectionReason, Exclusive.Value);
								exclusiveDatasiteAccessStartDate = DateTime.UtcNow;
							}
							catch (Exception exception)
							{
								PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Exception on accessing the open connections table on datasite {0}", Site.SiteName), exception);
								throw;
							}
						}
					}
				}
				catch
				{
					// Any failure disposes this object and rethrows.
					Dispose();
					throw;
				}

				return true;
			}

			/// <summary>
			///     Close the object.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			///     Returns the object description.
			/// </summary>
			/// <returns>The object description.</returns>
			public override string ToString()
			{
				var s = string.Format((IFormatProvider)null, "Reason: {0}, Exclusive request {1}, Datasite id {2}, Parent connection {3}", ConnectionReason, Exclusive, Site, ParentConnection);
				return s;
			}

			/// <summary>
			///     Restore the datasite to the state in which it was before: removes the open connection entry and
			///     restores the original state of the database connection.
			/// </summary>
			protected virtual void RestoreDataSiteState()
			{
				// The open connection entry is removed first, while the connection is still in
				// use, and only then is the recorded state restored.
				if (exclusiveDatasiteConnectionInfo != null)
				{
					Site.DisposeConnection(exclusiveDatasiteConnectionInfo, ConnectionReason);
				}

				// Restore the state of the datasite database connection to the original state
				var originalConnectionState = Site.EnsureConnectionState(dataBaseConnectionState, 30000, ConnectionReason);
				// Failing to reach the recorded state throws after the entry has been removed.
				if (originalConnectionState != dataBaseConnectionState)
				{
					var exception = string.Format((IFormatProvider)null, "The datasite {0} cannot revert the connection state for {1} to {2} from {3} after the command has completed", Site.SiteName, ConnectionReason, dataBaseConnectionState, originalConnectionState);
					throw new PELVOVANInternalErrorException(exception);
				}
			}
		}

		/// <summary>
		///     Defines the datasite transactions wrapper object.
		/// </summary>
		protected class DatabaseTransaction<TSite> : DatabaseConnection<TSite>, IDisposable, IDatabaseConnection, IDatabaseTransaction
			where TSite : PELVOVANDataSite
		{
			private IDbTransaction dataBaseTransaction;
			private bool success;

			/// <summary>
			///     Initializes the new DatabaseTransaction instance.
			///     Make sure you Open() it to complete its initialization.
			/// </summary>
			/// <param name="dataSite">The datasite.</param>
			/// <param name="reasonString">The reason to perform this transaction.</param>
			/// <param name="readOnly">True if the transaction only reads; such transactions are committed by default.</param>
			/// <param name="isExclusive">Specifies if the connection requests exclusive access to the datasite.</param>
			public DatabaseTransaction(TSite dataSite, string reasonString, bool readOnly, bool? isExclusive)
				: base(dataSite, reasonString, isExclusive)
			{
				// Read-only transactions commit on dispose without Succeed. A writable one rolls
				// back unless Succeed was called, and a later Fail switches it back to rollback.
				success = readOnly;
			}

			/// <summary>
			///     Gets the transaction.
			/// </summary>
			IDbTransaction IDatabaseTransaction.DbTransaction
			{
				get
				{
					return DbTransaction;
				}
			}

			/// <summary>
			///     Gets the transaction.
			/// </summary>
			protected IDbTransaction DbTransaction
			{
				get
				{
					return dataBaseTransaction;
				}
			}

			/// <summary>
			///     Opens the connection as in the base class and begins the transaction.
			/// </summary>
			/// <returns>True if the transaction has been successfully created. Exceptions are thrown when it failed.</returns>
			public override bool Open()
			{
				try
				{
					base.Open();

					// Create a transaction to that object
					dataBaseTransaction = BeginTransaction();
				}
				catch (Exception exception)
				{
					Dispose();

					string error = string.Format((IFormatProvider)null, "Datasite {0} cannot begin a transaction for connection reason: {1}", Site.SiteName, ConnectionReason);
					PELVOVANContainer.CurrentLog.Error(error, exception);

					throw;
				}

				return true;
			}

			/// <summary>
			///     Used to inform the transaction to roll back the changes on the data site.
			/// </summary>
			void IDatabaseTransaction.Fail()
			{
				PELVOVANContainer.CurrentLog.Warn(string.Format((IFormatProvider)null, "Datasite {0} executed rollback on transaction for client reason: {1}", Site.SiteName, ConnectionReason));
				this.success = false;
			}

			/// <summary>
			///     Used to inform the transaction to commit the changes on the data site.
			/// </summary>
			void IDatabaseTransaction.Succeed()
			{
				this.success = true;
			}

			/// <summary>
			///     Begins the transaction.
			/// </summary>
			/// <returns>The database transaction.</returns>
			protected virtual IDbTransaction BeginTransaction()
			{
				return this.Site.DataBaseConnection.BeginTransaction();
			}

			/// <summary>
			///     Commits the transaction.
			/// </summary>
			protected virtual void CommitTransaction()
			{
				this.dataBaseTransaction.Commit();
			}

			/// <summary>
			///     Rolls back the transaction.
			/// </summary>
			protected virtual void RollbackTransaction()
			{
				this.dataBaseTransaction.Rollback();
			}

			/// <summary>
			///     Commits or rolls back the transaction, disposes it and then disposes the connection.
			///     Exceptions of the commit or the rollback are logged.
			/// </summary>
			/// <param name="disposing">True, if this function call comes from the Dispose function.</param>
			protected override void Dispose(bool disposing)
			{
				try
				{
					if (dataBaseTransaction != null)
					{
						// Commit and rollback errors are logged, not thrown, so the base dispose
						// in the outer finally always runs.
						try
						{
							if (success)
							{
								CommitTransaction();
							}
							else
							{
								RollbackTransaction();
							}
						}
						catch (Exception exception)
						{
							string error = string.Format(
								(IFormatProvider)null,
								"Transaction on datasite {0} failed to {1} operation for reason: {2} after {3} milliseconds",
								Site.SiteName,
								success ? "commit" : "rollback",
								ConnectionReason,
								Timer.ElapsedMilliseconds);
							PELVOVANContainer.CurrentLog.Error(error, exception);
						}
						finally
						{
							dataBaseTransaction.Dispose();
							dataBaseTransaction = null;
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		/// <summary>
		///     Helper class for reading and writing file content (using blobs) to/from the datasite.
		/// </summary>
		protected class FileManagerForDatabase : IDisposable, IFileManager
		{
			// The MemoryStream for pulling data from the datasite
			private MemoryStream contentMemoryStream;

			// The owning datasite
			private PELVOVANDataSite dataSite;

			// Content adapter for the file content
			private FileContentAdapter fileContentAdapter;

			// Writer of the content memory stream, reused for performance
			private BinaryWriter pushContentBinaryWriter;

			// Locking to prevent the same buffers being used twice
			private object pullSync = new object();

			// The name of the table containing the binary file contents
			private string tableName = "FileContent";

			// Buffer used to copy the BLOB from the database
			private byte[] tempContentStreamBuffer = new byte[514560];

			/// <summary>
			///     Constructor of the datasite-based file manager.
			/// </summary>
			/// <param name="dataSite">The datasite object.</param>
			public FileManagerForDatabase(PELVOVANDataSite dataSite)
			{
				// One memory stream and writer serve every pull. PullFileContentMemoryStream
				// returns a copy made by ToArray, so arrays handed to callers stay valid when the
				// stream is reset.
				contentMemoryStream = new MemoryStream();
				pushContentBinaryWriter = new BinaryWriter(contentMemoryStream);

				this.dataSite = dataSite;
				fileContentAdapter = new FileContentAdapter(this.dataSite);
			}

			/// <summary>
			///     Gets the table adapter for the file contents.
			/// </summary>
			public FileContentAdapter FileContentAdapter
			{
				get
				{
					return fileContentAdapter;
				}
			}

			/// <summary>
			///     Checks if the implementation supports direct access to the files on the file system.
			/// </summary>
			bool IFileManager.SupportsDirectFileAccessOnFileSystem
			{
				get
				{
					return false;
				}
			}

			/// <summary>
			///     Dispose the content streams.
			/// </summary>
			public void Dispose()
			{
				// Release buffered memory
				if (contentMemoryStream != null)
				{
					contentMemoryStream.Dispose();
				}

				if (pushContentBinaryWriter != null)
				{
					pushContentBinaryWriter.Dispose();
					pushContentBinaryWriter = null;
				}

				contentMemoryStream = null;
			}

			/// <summary>
			///     Reset the memory stream used to read the files from the datasite.
			/// </summary>
			public void ResetStreams()
			{
				// This sets the length to zero; the stream keeps its allocated capacity.
				pushContentBinaryWriter.BaseStream.SetLength(0);
			}

			/// <summary>
			///     Gets a file from the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <returns>The contents of the file.</returns>
			byte[] IFileManager.PullFile(FileInfoBase fileInfo)
			{
				return PullFileContentMemoryStream(fileInfo.FileContentId);
			}

			/// <summary>
			///     Gets a file from the datasite and saves it in the local file system at the given path and name.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <param name="fileFullPath">The full path to the destination file.</param>
			void IFileManager.PullFile(FileInfoBase fileInfo, string fileFullPath)
			{
				string fileDirectory = Path.GetDirectoryName(fileFullPath);

				// Check the file directory
				if (fileDirectory == null)
				{
					throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "Unable to pull the datasite file to the path {0}", fileFullPath));
				}

				Directory.CreateDirectory(fileDirectory);

				using (var recoveryStream = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
				{
					var content = PullFileContentMemoryStream(fileInfo.FileContentId);
					recoveryStream.Write(content, 0, content.Length);
				}
			}

			/// <summary>
			///     Pushes the file to the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <param name="fileContent">The contents of the file.</param>
			void IFileManager.PushFile(ref FileInfoBase fileInfo, byte[] fileContent)
			{
				int affected = 0;

				// If the caller did not compute the hash and length, do it here
				if (fileInfo.Size < 0)
				{
					// A negative Size means the caller has not computed size and hash. A Size set
					// by the caller is kept along with its Hash.
					fileInfo.Size = fileContent.Length;
					fileInfo.Hash = Cryptography.ComputeHash(fileContent);
				}

				// We update the access time to make it clear that this item has arrived recently
				fileInfo.LastAccessTime = DateTime.UtcNow;

				// Create a new file content ID
				fileInfo.FileContentId = Guid.NewGuid();

				// Create parameters
				var parameters = new CommandParameter[]
				{
					new CommandParameter("id", fileInfo.FileContentId),
					new CommandParameter("lastAccessTime", DateTime.UtcNow),
					new CommandParameter("content", fileContent)
				};

				// Every push inserts a new content row under a fresh FileContentId, so an older
				// row is never overwritten and must be removed separately.
				var commandText = string.Format((IFormatProvider)null, "The datasite connection in DatabaseFileManager.PushFile({0})", fileInfo);
				using (dataSite.CreateConnection(commandText))
				{
					// Do not output
					using (var command = dataSite.CreateInsertCommand(tableName, parameters, false))
					{
						affected = DatabaseHelper.ExecuteNonQuery(command);
					}
				}

				// Exactly one inserted row counts as success.
				if (affected != 1)
				{
					var exception = string.Format((IFormatProvider)null, "Unable to put the entire file contents on the datasite {0}", fileInfo);
					PELVOVANContainer.CurrentLog.Error(exception);
					throw new PELVOVANInternalErrorException(exception);
				}
			}

			/// <summary>
			///     Removes a file from the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			void IFileManager.RemoveFile(FileInfoBase fileInfo)
			{
				var commandText = string.Format((IFormatProvider)null, "The datasite connection in DatabaseFileManager.RemoveFile({0})", fileInfo);
				using (dataSite.CreateConnection(commandText))
				{
					using (var command = dataSite.CreateDeleteCommand(tableName, new CommandParameter[] { new CommandParameter("id", fileInfo.FileContentId) }))
					{
						DatabaseHelper.ExecuteNonQuery(command);
					}
				}
			}

			/// <summary>
			///     Copies a BLOB within a database from one record to the other.
			/// </summary>
			/// <param name="existingFileInfo">Existing file info reference.</param>
			/// <param name="newFileInfo">The target file info reference.</param>
			void IFileManager.CopyFile(FileInfoBase existingFileInfo, FileInfoBase newFileInfo)
			{
				var commandText = string.Format((IFormatProvider)null, "The datasite connection in DatabaseFileManager.CopyFile(source = {0}, target = {1})", existingFileInfo, newFileInfo);
				// The copy reads the whole content into memory and pushes it as a new row with its
				// own FileContentId.
				using (dataSite.CreateConnection(commandText))
				{
					// The content is read and written again
					byte[] data = ((IFileManager)this).PullFile(existingFileInfo);
					((IFileManager)this).PushFile(ref newFileInfo, data);
				}
			}

			/// <summary>
			///     Clean up the unreferenced file contents.
			/// </summary>
			/// <returns>The result of the cleanup of the file content table.</returns>
			bool IFileManager.CleanupUnreferencedItems()
			{
				return fileContentAdapter.CleanupUnreferencedItems();
			}

			/// <summary>
			///     Gets the file (BLOB) contents from the datasite by reading it sequentially in chunks.
			/// </summary>
			/// <param name="fileContentId">The unique file content ID.</param>
			/// <returns>The file contents.</returns>
			private byte[] PullFileContentMemoryStream(Guid fileContentId)
			{
				byte[] result = null;

				var commandText = string.Format((IFormatProvider)null, "The datasite connection in DatabaseFileManager.PullFileContent(id = {0})", fileContentId.ToString());
				using (dataSite.CreateConnection(commandText))
				{
					// Select only the file contents for a particular id.
					using (var selectCommand = dataSite.CreateSelectCommand(
							tableName,
							new[] { "content" },
							new[] { new CommandParameter("id", fileContentId) },
							null,
							1))
					{
						// The shared stream is emptied before each read.
						pushContentBinaryWriter.BaseStream.SetLength(0);
						using (IDataReader reader = DatabaseHelper.ExecuteReader(selectCommand, CommandBehavior.SequentialAccess))
						{
							reader.Read();

							// Sequential read the entire content to the memory stream
							long index = 0;
							int chunkSize = tempContentStreamBuffer.Length;

							lock (pullSync)
							{
								while (true)
								{
									// The blob is read in chunks the size of the buffer. A
									// 1,200,000-byte blob is read as 514560, 514560 and 170880
									// bytes.
									long bytesCopied = reader.GetBytes(0, index, tempContentStreamBuffer, 0, chunkSize);
									index += bytesCopied;
									pushContentBinaryWriter.Write(tempContentStreamBuffer, 0, (int)bytesCopied);
									pushContentBinaryWriter.Flush();

									// Reading stops at the first chunk shorter than the buffer. A
									// blob whose size is an exact multiple of the buffer ends with
									// an extra read returning 0 bytes.
									if (bytesCopied != chunkSize)
									{
										break;
									}
								}

								// Get the array, it now must contain all of the stream
								result = ((MemoryStream)pushContentBinaryWriter.BaseStream).ToArray();
							}
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		///     File manager storing the file contents on the file system.
		/// </summary>
		protected class FileManagerForFileSystem : IFileManager
		{
			// The canonical local file cache path, directories are never removed above it.
			private static string localFileCachePath = GetCanonicalPath(CommonConfiguration.LocalFileCachePath);

			// Full path of the directory containing the files.
			private readonly string designFileSystemPath;

			// The owning datasite, used to query the file info objects.
			private PELVOVANDataSite dataSite;

			/// <summary>
			///     Initializes a new instance of the FileManagerForFileSystem class.
			/// </summary>
			/// <param name="dataSitePath">The path on the file system to store the files in.</param>
			/// <param name="parentSite">The parent datasite object.</param>
			public FileManagerForFileSystem(string dataSitePath, PELVOVANDataSite parentSite)
			{
				dataSite = parentSite;
				if (dataSitePath == null)
				{
					throw new ArgumentNullException("dataSitePath");
				}

				// The root is stored as a full path and created if it is missing.
				designFileSystemPath = Path.GetFullPath(dataSitePath);
				if (!Directory.Exists(designFileSystemPath))
				{
					Directory.CreateDirectory(designFileSystemPath);
				}
			}

			/// <summary>
			///     Checks if the implementation supports direct access to the files on the file system.
			/// </summary>
			bool IFileManager.SupportsDirectFileAccessOnFileSystem
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			///     Checks whether the specified time is older than the too old file age.
			/// </summary>
			/// <param name="t">The time (UTC) to check.</param>
			/// <returns>True, if the time is considered too old for a file to be present.</returns>
			public static bool CompareToTooOldFileAge(DateTime t)
			{
				// The age must be strictly greater than TooOldFileAgeInMinutes. With 120, a file
				// created 121 minutes ago is too old, and one created 120 minutes ago is not.
				if ((DateTime.UtcNow - t).TotalMinutes > PELVOVANDataSite.TooOldFileAgeInMinutes)
				{
					return true;
				}

				return false;
			}

			/// <summary>
			///     Pulls a file from the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <returns>The contents of the file.</returns>
			byte[] IFileManager.PullFile(FileInfoBase fileInfo)
			{
				string fullFilePath = fileInfo.FileFullPath;
				try
				{
					// Locked files get their handle status logged, and the IOException is rethrown
					// either way.
					return ReadFileFromFileSystem(fullFilePath);
				}
				catch (IOException ex)
				{
					if (Handles.IsFileLocked(ex))
					{
						try
						{
							PELVOVANContainer.CurrentLog.LogFileStatusUsingHandleExe(fullFilePath, ex, false);
						}
						catch (Exception ex1)
						{
							PELVOVANContainer.CurrentLog.Error("Datasite shell exception handler failure on file pull", ex1);
						}
					}

					throw;
				}
			}

			/// <summary>
			///     Pulls a file from the datasite and saves it on the local storage.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <param name="fileFullPath">Full path to the destination.</param>
			void IFileManager.PullFile(FileInfoBase fileInfo, string fileFullPath)
			{
				string sourceFullPath = fileInfo.FileFullPath;
				// A missing source throws FileNotFoundException, which PullFiles turns into an
				// internal error.
				if (!File.Exists(sourceFullPath))
				{
					// We couldn't find the file which the file info object references.
					string exception = "Unable to locate the source file " + sourceFullPath;
					PELVOVANContainer.CurrentLog.Error(exception);
					throw new FileNotFoundException(exception, sourceFullPath);
				}

				try
				{
					// Pulling overwrites an existing destination file; CopyFile within the site
					// does not.
					CopyFileInFileSystem(sourceFullPath, fileFullPath, true);
				}
				catch (IOException ex)
				{
					if (Handles.IsFileLocked(ex))
					{
						try
						{
							PELVOVANContainer.CurrentLog.LogFileStatusUsingHandleExe(sourceFullPath, ex, false);
						}
						catch (Exception ex1)
						{
							PELVOVANContainer.CurrentLog.Error("Datasite shell exception handler failure on file pull", ex1);
						}
					}

					throw;
				}
			}

			/// <summary>
			///     Pushes a file to the datasite.
			/// </summary>
			/// <param name="fileInfo">File info object. If its FileFullPath is not assigned, a path in the folder <see cref="designFileSystemPath"/> is assigned.</param>
			/// <param name="fileContent">The binary content of the file to be pushed to the datasite.</param>
			void IFileManager.PushFile(ref FileInfoBase fileInfo, byte[] fileContent)
			{
				// verify the file info object
				PrepareFileInfoObject(ref fileInfo);

				// set the file size if unset
				if (fileInfo.Size < 0)
				{
					fileInfo.Size = fileContent.Length;
					fileInfo.Hash = Cryptography.ComputeHash(fileContent);
				}

				string destinationPath = fileInfo.FileFullPath;
				string directory = Path.GetDirectoryName(destinationPath);

				if (directory == null)
				{
					throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "The filesystem target directory doesn't exist for path {0}", destinationPath));
				}

				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				// write the file to the file system using the path in the info block
				WriteFileToFileSystem(destinationPath, fileContent);
			}

			/// <summary>
			///     Removes a file from the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			void IFileManager.RemoveFile(FileInfoBase fileInfo)
			{
				RemoveFileFromFileSystem(fileInfo.FileFullPath);
			}

			/// <summary>
			///     Copies a file in the datasite.
			/// </summary>
			/// <param name="existingFileInfo">Existing file info reference.</param>
			/// <param name="newFileInfo">The target file info reference.</param>
			void IFileManager.CopyFile(FileInfoBase existingFileInfo, FileInfoBase newFileInfo)
			{
				PrepareFileInfoObject(ref newFileInfo);

				string existingFullPath = existingFileInfo.FileFullPath;
				string newFullPath = newFileInfo.FileFullPath;
				string directory = Path.GetDirectoryName(newFullPath);

				if (directory == null)
				{
					throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "The filesystem target directory doesn't exist for path {0}", newFullPath));
				}

				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				try
				{
					// With overwrite false, copying onto an existing file throws IOException.
					CopyFileInFileSystem(existingFullPath, newFullPath, false);
				}
				catch (IOException ex)
				{
					if (Handles.IsFileLocked(ex))
					{
						try
						{
							PELVOVANContainer.CurrentLog.LogFileStatusUsingHandleExe(existingFullPath, ex, false);
						}
						catch (Exception ex1)
						{
							PELVOVANContainer.CurrentLog.Error("Datasite shell exception handler failure on file copy", ex1);
						}
					}

					throw;
				}
			}

			/// <summary>
			///     Removes the too old files that have no reference in the catalogue and the too old
			///     file set directories that have no file info.
			/// </summary>
			/// <returns>True, if any file removal was attempted.</returns>
			bool IFileManager.CleanupUnreferencedItems()
			{
				// prepare the result
				bool result = false;

				// Get the datasite FileInfo objects
				List<FileInfoBase> fileInfos = dataSite.FileInfoAdapter.GetObjects();

				// Make a list of files to delete
				List<string> filesToBeDeleted = new List<string>();

				// Get all the file set directories (one directory per guid)
				string[] dirs = Directory.GetDirectories(designFileSystemPath);

				// For the files we have to recurse down the directory structure
				CollectUnusedAndOldFiles(ref filesToBeDeleted, designFileSystemPath);

				// Keep the files without file info only
				IEnumerable<string> unusedFiles = filesToBeDeleted.Where(c => !fileInfos.Select(f => f.FileFullPath).Contains(c));

				// A too-old file is removed only when no file info has exactly this FileFullPath.
				// The comparison is ordinal and case-sensitive.
				foreach (string unlinkedFileInfo in unusedFiles)
				{
					try
					{
						result = true;
						RemoveFileFromFileSystem(unlinkedFileInfo);
						PELVOVANContainer.CurrentLog.Info(string.Format((IFormatProvider)null, "Removed old file {0}", unlinkedFileInfo));
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Error removing file {0} from datasite", unlinkedFileInfo), ex);
					}
				}

				// Now remove the orphan directories if any
				foreach (string dataSiteFileSetDir in dirs)
				{
					// Each top-level directory name is parsed as a file set GUID; a name that is
					// not a GUID throws and is only logged. The directory is pruned when no file
					// info has that set id and it is older than the limit. The list was read
					// before the file removals, hence the Exists check.
					try
					{
						// If this directory has no file info in the dataSite, and is too old
						if (Directory.Exists(dataSiteFileSetDir))
						{
							if ((fileInfos.Find(c => c.FileSetId == Guid.Parse(GetFileName(dataSiteFileSetDir))) == null) && CompareToTooOldFileAge(new DirectoryInfo(dataSiteFileSetDir).CreationTimeUtc))
							{
								// In this case we need to prune this directory entirely.
								PruneDirectory(dataSiteFileSetDir);
							}
						}
					}
					catch (Exception ex)
					{
						PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Error touching directory {0} in datasite", Path.Combine(designFileSystemPath, dataSiteFileSetDir)), ex);
					}
				}

				return result;
			}

			/// <summary>
			///     Gets the file name from the full file system path.
			/// </summary>
			/// <param name="fullpath">The full file system path.</param>
			/// <returns>The name of the file at the specified full file system path.</returns>
			private static string GetFileName(string fullpath)
			{
				// This returns the text after the last backslash: "a\b\c" gives "c". With no
				// backslash, the whole string is returned.
				var slashIndex = fullpath.LastIndexOf('\\');
				return fullpath.Substring(slashIndex + 1, fullpath.Length - slashIndex - 1);
			}

			/// <summary>
			///     Removes the directory tree if all of its files are too old.
			/// </summary>
			/// <param name="fullDirectory">The directory to prune.</param>
			/// <returns>False if a file is not too old or could not be removed, true otherwise.</returns>
			private static bool PruneDirectory(string fullDirectory)
			{
				// Perform an early return
				if (Directory.Exists(fullDirectory) == false)
				{
					// A missing or unreadable directory counts as pruned.
					return true;
				}

				string[] files;
				try
				{
					files = Directory.GetFiles(fullDirectory);
				}
				catch
				{
					// The directory cannot be read, nothing to do.
					return true;
				}

				// Pruning stops at the first file that is not too old or cannot be removed, and
				// the rest is left in place. Files removed before that stay removed.
				foreach (string fileName in files)
				{
					if (CompareToTooOldFileAge(new System.IO.FileInfo(fileName).CreationTimeUtc))
					{
						try
						{
							RemoveFileFromFileSystem(fileName);
						}
						catch (Exception ex)
						{
							PELVOVANContainer.CurrentLog.Error(string.Format((IFormatProvider)null, "Error removing tomb file {0} from the flat datasite", fileName), ex);
							return false;
						}
					}
					else
					{
						// In this case we cannot proceed.
						return false;
					}
				}

				// Now recurse...
				string[] directories;
				try
				{
					directories = Directory.GetDirectories(fullDirectory);
				}
				catch
				{
					// The directory cannot be read, nothing to do.
					return true;
				}

				foreach (string directory in directories)
				{
					if (PruneDirectory(directory) == false)
					{
						return false;
					}
				}

				try
				{
					// Removing the last file may already have deleted this directory through
					// RemoveDirectoryTreeIfEmpty, which is why DirectoryNotFoundException counts
					// as success.
					Directory.Delete(fullDirectory);
				}
				catch (System.IO.DirectoryNotFoundException)
				{
					return true;
				}
				return true;
			}

			/// <summary>
			///     Collects too old files on the datasite.
			/// </summary>
			/// <param name="files">The list into which the too old files are put.</param>
			/// <param name="directory">The directory to search recursively.</param>
			private static void CollectUnusedAndOldFiles(ref List<string> files, string directory)
			{
				// Perform an early return
				if (!Directory.Exists(directory))
				{
					return;
				}

				string[] directoryFiles;
				try
				{
					directoryFiles = Directory.GetFiles(directory);
				}
				catch
				{
					// The directory cannot be read, nothing to do.
					return;
				}

				// Every too-old file is collected, referenced or not; the caller filters out the
				// referenced ones.
				foreach (string doomedFileInfo in directoryFiles)
				{
					if (CompareToTooOldFileAge(new System.IO.FileInfo(doomedFileInfo).CreationTimeUtc))
					{
						files.Add(doomedFileInfo);
					}
				}

				// Further operate recursively
				string[] directories;
				try
				{
					directories = Directory.GetDirectories(directory);
				}
				catch
				{
					// The directory cannot be read, nothing to do.
					return;
				}

				foreach (string subDirectory in directories)
				{
					CollectUnusedAndOldFiles(ref files, subDirectory);
				}
			}

			/// <summary>
			///     Removes the file on the file system from the specified path.
			/// </summary>
			/// <param name="fullfileFullPath">The full filename and path on the file system to remove the file from.</param>
			private static void RemoveFileFromFileSystem(string fullfileFullPath)
			{
				var f = new System.IO.FileInfo(fullfileFullPath);
				// File.Delete can return while the file is still visible. The file is polled every
				// 50 ms for up to 2 seconds before the lock is reported.
				File.Delete(fullfileFullPath);
				DateTime time = DateTime.UtcNow;
				var waitTime = 2000; // 2 seconds maximum.
				f.Refresh();
				while (f.Exists)
				{
					if ((DateTime.UtcNow - time).TotalMilliseconds > waitTime)
					{
						throw new PELVOVANInternalErrorException(string.Format((IFormatProvider)null, "The datasite manager can't remove the file from the disk {0}, too long file lock detected. ({1}) ms", fullfileFullPath, waitTime));
					}

					Thread.Sleep(50);
					f.Refresh();
				}

				// Empty parent directories are then removed up to, but not including, the local
				// file cache folder.
				RemoveDirectoryTreeIfEmpty(fullfileFullPath);
			}

			/// <summary>
			///     Removes the empty directories on the path, stopping at the local file cache path.
			/// </summary>
			/// <param name="path">Path to the file.</param>
			private static void RemoveDirectoryTreeIfEmpty(string path)
			{
				string contentStorageFolder = Path.GetDirectoryName(path);
				// The comparison uses canonical forms, so a trailing separator or different letter
				// case still matches.
				if (0 == string.Compare(GetCanonicalPath(contentStorageFolder), localFileCachePath, StringComparison.InvariantCulture))
				{
					// The local file cache directory itself is never removed.
					return;
				}

				if (contentStorageFolder != null)
				{
					int numFiles = Directory.GetFiles(contentStorageFolder).Length;
					int numDirs = Directory.GetDirectories(contentStorageFolder).Length;
					bool isdirectoryEmpty = ((numFiles == 0) && (numDirs == 0));
					if (isdirectoryEmpty)
					{
						// The recursion climbs one level per empty directory and stops at the
						// first non-empty one or at the cache folder.
						Directory.Delete(contentStorageFolder);

						// Continue with the parent directory
						RemoveDirectoryTreeIfEmpty(contentStorageFolder);
					}
				}
			}

			/// <summary>
			///     Gets the canonical form of a path for comparisons.
			/// </summary>
			/// <param name="path">The full file system path.</param>
			/// <returns>The canonical path.</returns>
			private static string GetCanonicalPath(string path)
			{
				// new Uri needs an absolute path. The result is the full path without trailing
				// separators, in upper case.
				return Path.GetFullPath(new Uri(path).LocalPath)
					.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
					.ToUpperInvariant();
			}

			/// <summary>
			///     Copies a file in the local file system.
			/// </summary>
			/// <param name="sourceFileFullPath">The source file path.</param>
			/// <param name="destinationFileFullPath">The destination file path.</param>
			/// <param name="overwrite">
			///     True if overwriting is allowed or false if an exception is to be thrown when the destination
			///     file exists.
			/// </param>
			private static void CopyFileInFileSystem(string sourceFileFullPath, string destinationFileFullPath, bool overwrite)
			{
				// ensure that the target folder exists
				EnsureDestinationDirectoryExists(destinationFileFullPath);
				File.Copy(sourceFileFullPath, destinationFileFullPath, overwrite);
			}

			/// <summary>
			///     Writes the file using the specified name to the destination directory.
			/// </summary>
			/// <param name="destinationFileFullPath">The full path and name of the destination file to create.</param>
			/// <param name="fileContent">The content that should be written into the new file.</param>
			private static void WriteFileToFileSystem(string destinationFileFullPath, byte[] fileContent)
			{
				// ensure that the target folder exists
				EnsureDestinationDirectoryExists(destinationFileFullPath);

				// write the content to the target file, overwriting any existing file at the destination path
				File.WriteAllBytes(destinationFileFullPath, fileContent);
			}

			/// <summary>
			///     Read the file using the specified name.
			/// </summary>
			/// <param name="fullFilePath">The full path and name of the file to read.</param>
			/// <returns>The content of the file.</returns>
			private static byte[] ReadFileFromFileSystem(string fullFilePath)
			{
				return File.ReadAllBytes(fullFilePath);
			}

			/// <summary>
			///     Ensures that the destination folder (all the folders on the path specified in the full file name) exist. Creates
			///     them, if not.
			/// </summary>
			/// <param name="destinationFileFullPath">The full path of the destination file on the file system.</param>
			private static void EnsureDestinationDirectoryExists(string destinationFileFullPath)
			{
				// Create the directory if it doesn't exist
				string targetDirectory = Path.GetDirectoryName(destinationFileFullPath);

				if ((!string.IsNullOrWhiteSpace(targetDirectory)) && (!Directory.Exists(targetDirectory)))
				{
					Directory.CreateDirectory(targetDirectory);
				}
			}

			/// <summary>
			///     Checks for the FileFullPath property of the file info object and assigns a new value if the property is empty.
			/// </summary>
			/// <param name="fileInfo">The object to be checked and possibly modified.</param>
			private void PrepareFileInfoObject(ref FileInfoBase fileInfo)
			{
				if (string.IsNullOrWhiteSpace(fileInfo.FileFullPath))
				{
					// The path is <root>\<FileSetId>\<FileURI>; the URI models\a.bin gives
					// <root>\<set id>\models\a.bin. A rooted FileURI replaces the whole path,
					// because Path.Combine drops the earlier parts.
					fileInfo.FileFullPath = System.IO.Path.Combine(designFileSystemPath, fileInfo.FileSetId.ToString(), fileInfo.FileURI);
				}
			}
		}
		#endregion

		#region Sealed Structures & Classes
		/// <summary>
		///     A command parameter wrapper for hiding the exact implementation.
		/// </summary>
		internal struct CommandParameter
		{
			/// <summary>
			///     Name of the parameter.
			/// </summary>
			private string name;

			/// <summary>
			///     Value of the parameter.
			/// </summary>
			private object value;

			/// <summary>
			///     Condition of the parameter.
			/// </summary>
			private CommandParameterCondition condition;

			/// <summary>
			///     Initializes a new instance of the CommandParameter structure.
			/// </summary>
			/// <param name="name">Name of the parameter.</param>
			/// <param name="value">Value of the parameter.</param>
			/// <param name="condition">Condition of comparing.</param>
			public CommandParameter(string name, object value, CommandParameterCondition condition = CommandParameterCondition.Equal)
			{
				this.name = name;
				this.value = value;
				this.condition = condition;
			}

			/// <summary>
			///     Name of the parameter.
			/// </summary>
			public string Name
			{
				get
				{
					return name;
				}
			}

			/// <summary>
			///     Value of the parameter.
			/// </summary>
			public object Value
			{
				get
				{
					return value;
				}
			}

			/// <summary>
			///     Condition of the parameter.
			/// </summary>
			public CommandParameterCondition Condition
			{
				get
				{
					return condition;
				}
			}

			/// <summary>
			///     Gets the query condition string corresponding to the condition of the parameter.
			/// </summary>
			public string ConditionString
			{
				get
				{
					switch (condition)
					{
						case CommandParameterCondition.Equal:
							return "=";

						case CommandParameterCondition.Greater:
							return ">";

						case CommandParameterCondition.GreaterOrEqual:
							return ">=";

						case CommandParameterCondition.Less:
							return "<";

						case CommandParameterCondition.LessOrEqual:
							return "<=";

						case CommandParameterCondition.Like:
							return "like";
					}

					// An unknown condition yields an empty string.
					return string.Empty;
				}
			}
		}

		/// <summary>
		///     Internal interface for the database connection wrapper objects.
		/// </summary>
		internal interface IDatabaseConnection : IDisposable
		{
			/// <summary>
			///     The reason for opening the connection.
			/// </summary>
			string ConnectionReason { get; }

			/// <summary>
			///     Diagnostic-only value containing the stack of connection and transaction reasons.
			/// </summary>
			string ConnectionStack { get; }

			/// <summary>
			///     Gets the nesting level, 0 for the bottom of the connection stack.
			/// </summary>
			int NestingLevel { get; }

			/// <summary>
			///     Thread ID of the owner.
			/// </summary>
			int ThreadId { get; }

			/// <summary>
			///     Opens the connection; false if it nests in an already open one.
			/// </summary>
			bool Open();
		}

		/// <summary>
		///     Interface of the database transaction wrapper objects.
		/// </summary>
		internal interface IDatabaseTransaction : IDisposable, IDatabaseConnection
		{
			/// <summary>
			///     Gets the database transaction.
			/// </summary>
			IDbTransaction DbTransaction { get; }

			/// <summary>
			///     Marks the transaction to be rolled back when it is disposed.
			/// </summary>
			void Fail();

			/// <summary>
			///     Marks the transaction to be committed when it is disposed.
			/// </summary>
			void Succeed();
		}

		/// <summary>
		///     Interface of the file managers storing the file contents either in the database or on the file system.
		/// </summary>
		protected interface IFileManager
		{
			/// <summary>
			///     Checks if the implementation supports direct access to the files on the file system.
			/// </summary>
			bool SupportsDirectFileAccessOnFileSystem { get; }

			/// <summary>
			///     Gets a file from the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <returns>The contents of the file.</returns>
			byte[] PullFile(FileInfoBase fileInfo);

			/// <summary>
			///     Gets a file from the datasite and saves it to the supplied path.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <param name="fileFullPath">Full path of the destination file.</param>
			void PullFile(FileInfoBase fileInfo, string fileFullPath);

			/// <summary>
			///     Pushes the file to the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			/// <param name="fileContent">The contents of the file.</param>
			void PushFile(ref FileInfoBase fileInfo, byte[] fileContent);

			/// <summary>
			///     Removes a file from the datasite.
			/// </summary>
			/// <param name="fileInfo">Meta information about the file.</param>
			void RemoveFile(FileInfoBase fileInfo);

			/// <summary>
			///     Copies a file in the datasite.
			/// </summary>
			/// <param name="existingFileInfo">Existing file info reference.</param>
			/// <param name="newFileInfo">The target file info reference.</param>
			void CopyFile(FileInfoBase existingFileInfo, FileInfoBase newFileInfo);

			/// <summary>
			///     Executes the cleanup of the unreferenced items on the datasite storage.
			/// </summary>
			/// <returns>True, if the cleanup took place.</returns>
			bool CleanupUnreferencedItems();
		}
		#endregion
	}
}
