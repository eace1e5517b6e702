using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.IO;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
	using ConfigInfo = Tuple<User, ReportingGroup, AcousticProfile>;

	/// <summary>
	/// Manager for building, installing, uninstalling and listing <see cref="TopicPackage" />s.
	/// </summary>
	internal class TopicPackageAdministration : PackageAdministration<TopicPackageInfo, TopicPackage>, ITopicPackageAdministration
	{
		/// <summary>
		/// Initializes a new instance of <see cref="TopicPackageAdministration" />
		/// </summary>
		/// <param name="serverSite">Data site context to perform administration on</param>
		public TopicPackageAdministration(PELVOVANDataSite serverSite)
			: base(serverSite)
		{ }

		/// <summary>
		/// The name of the package descriptor file. Always placed in the root of a package.
		/// </summary>
		protected override string PackageDescriptorFile
		{
			// Base class looks for this descriptor name at the root of an extracted package.
			get { return "TopicPackage.xml"; }
		}

		/// <summary>
		/// Returns the queried package from anywhere in the file system.
		/// </summary>
		/// <param name="topicPackageFileUri">The topic package.</param>
		/// <returns>Package that is defined by the package descriptor file.</returns>
		public TopicPackage QueryTopicPackage(string topicPackageFileUri)
		{
			try
			{
				// Any failure while reading the descriptor, including a missing or malformed file,
				// is reported as an invalid topic package.
				return new TopicPackage(QueryPackageInfo(topicPackageFileUri));
			}
			catch (Exception ex)
			{
				throw new PELVOVANInvalidTopicPackageException(
					"Exception occurred while querying package. See inner exception for details.", ex);
			}
		}

		/// <summary>
		/// Install a <see cref="TopicPackage" /> from a package file (to be extracted into a temp folder to
		/// complete the operation) provided by <paramref name="topicPackageFileUri" />.
		/// </summary>
		/// <param name="topicPackageFileUri">URI of the package to be extracted and installed. The URI should point
		/// to a file on the server (or accessible by the server) after extraction.</param>
		/// <returns>The product ID of the installed package.</returns>
		public Guid InstallTopicPackage(string topicPackageFileUri)
		{
			PELVOVANContainer.CurrentLog.Info(
				string.Format(
					"Install Topic Package '{0}'",
					topicPackageFileUri));

			// Only the product id is returned, and it is the key that UninstallTopicPackage takes.
			return InstallPackage(topicPackageFileUri).PackageInfo.ProductId;
		}

		/// <summary>
		/// Uninstall a <see cref="TopicPackage" /> given by the <paramref name="topicPackageProductGuid" /> of the
		/// Topic Package.
		/// </summary>
		/// <param name="topicPackageProductGuid">Product ID of the package to be uninstalled.</param>
		public void UninstallTopicPackage(Guid topicPackageProductGuid)
		{
			var logMessage =
				string.Format(
					"Uninstall Topic Package from server: '{0}'",
					topicPackageProductGuid.ToString());

			using (ServerSite.CreateConnection(logMessage))
			{
				var topicPackage =
					ServerSite.TopicPackageAdapter.GetTopicByProductId(topicPackageProductGuid);

				// The second argument passed to the not-found exception is true, the same value
				// InstallPackageFromFolder uses for its not-found exception.
				if (topicPackage == null)
				{
					throw new PELVOVANTopicPackageNotFoundException(
						topicPackageProductGuid,
						true);
				}

				// Get the configuration object
				SapiConfiguration configuration = null;
				// The configuration is built before anything is removed, because RemoveFiles needs
				// it to locate the grammar files; a package that cannot be configured is rejected
				// with nothing deleted.
				try
				{
					configuration = new SapiConfiguration(
						ServerSite,
						Guid.Empty,
						new ConfigInfo(null, null, null),
						null,
						SpeechEngineUsage.Recognition,
						topicPackage);
				}
				catch (Exception exception)
				{
					throw new PELVOVANInvalidTopicPackageException(
						topicPackage,
						exception);
				}

				// check if any reporting group is referring the topic package to be removed
				if (ServerSite.ReportingGroupAdapter.ReferringReportingGroupExists(topicPackage.PackageInfo.ProductId))
				{
					throw new PELVOVANReferringReportingGroupExistsException(topicPackage);
				}

				// The database row is removed before the files.
				ServerSite.TopicPackageAdapter.RemoveObject(topicPackage);

				// Delete all Grammar Files
				RemoveFiles(configuration, FilePropertyFlags.PelvovanTopicFile, "Uninstall Topic Package from server: Removing Grammar Files");
			}
		}

		/// <summary>
		/// Get a collection of Topic Packages which are installed in the current data site.
		/// </summary>
		/// <returns>A collection of Topic Packages.</returns>
		public TopicPackageCollection GetTopicPackages()
		{
			var retVal = new TopicPackageCollection();

			var topicPackages = ServerSite.TopicPackageAdapter.GetObjects();
			foreach (var topicPkg in topicPackages)
			{
				retVal.Add(topicPkg);
			}
			return retVal;
		}

		/// <summary>
		/// Install Topic Package from local folder passed as parameter.
		/// </summary>
		/// <returns>The installed topic Pacakge.</returns>
		protected override TopicPackage InstallPackageFromFolder(string absolutePackageFolderPath)
		{
			// ValidatePackage rejects a package whose product id is already installed, so
			// installing again needs an uninstall first.
			var newTopicPkg = ValidatePackage(absolutePackageFolderPath);

			// After validating the package, set up data needed to update DB
			newTopicPkg.PrepareForInsert();

			TopicPackageInfo packageInfo = newTopicPkg.PackageInfo;

			// Version gate: the package version, compared part by part in order, must be at least
			// VersionNumber.
			if (!IsPELVOVANVersionLargerOrEqual(packageInfo))
			{
				throw new PELVOVANPackageInstallationFailedException(
					string.Format(
						"Install Topic failed since Topic's compatible version with BrinoTra is {0} and the current BrinoTra Version is {1}",
						VersionNumber,
						packageInfo.Version));
			}

			try
			{
				// The topic depends on an installed speech recognition package; without it nothing
				// is copied or inserted.
				SpeechRecognitionPackage speechRecognitionPackage =
					ServerSite.SRPackageAdapter.GetPackageByProductGuid(packageInfo.SpeechRecognitionPackageId);

				if (speechRecognitionPackage == null)
				{
					throw new PELVOVANSpeechRecognitionPackageNotFoundException(
						packageInfo.SpeechRecognitionPackageId,
						true);
				}

				// Get the configuration object
				var configuration = new SapiConfiguration(
					ServerSite,
					Guid.Empty,
					new ConfigInfo(null, null, null),
					null,
					SpeechEngineUsage.Recognition,
					newTopicPkg);

				// Copy Grammar files and Pronunciation xmls to respective folders and sub-folders
				var fileCopySuccess = InstallFiles(
					absolutePackageFolderPath,
					newTopicPkg,
					configuration,
					string.Format(
						"Install Topic Package '{0}' : Installing Files",
						packageInfo));

				// Files must be copied successfully before the row is inserted, so the database
				// never lists a package whose files are missing.
				if (!fileCopySuccess)
				{
					throw new PELVOVANExceptionBase("Installation of Grammar file failed.", null, true);
				}

				try
				{
					// Add only the package after all files are installed
					ServerSite.TopicPackageAdapter.InsertObject(newTopicPkg, false);
				}
				catch (PELVOVANExceptionBase)
				{
					throw;
				}
				catch (Exception ex)
				{
					throw new PELVOVANExceptionBase(
						String.Format(
							"Installing Topic Package '{0}' failed",
							absolutePackageFolderPath),
						ex,
						true);
				}
				PELVOVANContainer.CurrentLog.Info("Install Topic Package: New package added to DB'");
			}
			catch (PELVOVANSpeechRecognitionPackageNotFoundException)
			{
				// Rethrown here so the outer catch below does not wrap it as an invalid package.
				throw new PELVOVANSpeechRecognitionPackageNotFoundException(
					packageInfo.SpeechRecognitionPackageId,
					true);
			}
			catch (Exception ex)
			{
				// Every other failure, including failed file copies and insert errors, surfaces as
				// an invalid topic package wrapping the cause.
				throw new PELVOVANInvalidTopicPackageException(
					new TopicPackage(packageInfo),
					ex);
			}

			return newTopicPkg;
		}

		/// <summary>
		/// Compares the effective topic version with the TSVersion supported by the BrinoTra Recognition engine.
		/// Each of these versions consists of 4 numbers, we will compare each of the four numbers of versions.
		/// </summary>
		/// <param name="packageInfo"></param>
		/// <returns>Returns 'false' if the topic version, compared part by part in order, is smaller than the PELVOVAN version, else 'true'</returns>
		private bool IsPELVOVANVersionLargerOrEqual(TopicPackageInfo packageInfo)
		{
			// these array compare 4 digits at a time
			var retVal = true;
			// Both strings must have exactly four dot-separated integer parts, or parsing throws.
			var effectiveTopicVersion = GetVersionNumbers(packageInfo.Version); //topicpackage version parsed
			var tsVersionArray = GetVersionNumbers(VersionNumber);              // TSVersion Parsed

			// the first differing version digit, in order, decides the result.
			for (var i = 0; i < effectiveTopicVersion.Length; i++)
			{
				if (effectiveTopicVersion[i] != tsVersionArray[i])
				{
					retVal = effectiveTopicVersion[i] > tsVersionArray[i];
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Gets the version numbers for the given version string.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <returns>The version numbers.</returns>
		private int[] GetVersionNumbers(string version)
		{
			var splitter = new char[] { '.' };
			// An empty part, as in "1..2.3", gives an empty string, which int.Parse rejects with a
			// FormatException.
			var versionDeviders = version.Split(splitter);

			if (versionDeviders.Length != 4)
			{
				throw new PELVOVANInvalidTopicPackageException(
					String.Format(
						"Version number of the Topic {0} is not properly",
						version));
			}
			var versionNumber = new int[versionDeviders.Length];

			for (var i = 0; i < versionDeviders.Length; i++)
			{
				// int.Parse throws on non-numeric parts and on values outside the int range.
				versionNumber[i] = int.Parse(versionDeviders[i]);
			}
			return versionNumber;
		}

		#region Private methods

		/// <summary>
		/// Validate the package file and get the <see cref="TopicPackageInfo" />
		/// object, but do not add it to the DB just yet.
		/// </summary>
		/// <param name="workingFolder">Directory where the package was extracted.</param>
		/// <returns>Information about the new <see cref="TopicPackage" />.</returns>
		private TopicPackage ValidatePackage(string workingFolder)
		{
			TopicPackageInfo newTopicPackageInfo;
			string packageInfoPath;

			try
			{
				// The descriptor is read from the root of the extracted folder; any read or parse
				// error becomes an invalid package.
				packageInfoPath = Path.Combine(workingFolder, PackageDescriptorFile);
				newTopicPackageInfo = DeserializePackageInfo(packageInfoPath);
			}
			catch (Exception ex)
			{
				throw new PELVOVANInvalidTopicPackageException(
					"Failed to deserialize package descriptor file.",
					ex);
			}

			// Check if topic package with same product id already exists
			if (ServerSite.TopicPackageAdapter.GetTopicByProductId(newTopicPackageInfo.ProductId) != null)
			{
				PELVOVANContainer.CurrentLog.Warn(
					"This can happen if the TopicPackage is just updated versions of older TopicPackage");

				throw new PELVOVANTopicAlreadyInstalledException(
					new TopicPackage(newTopicPackageInfo));
			}

			// Package is fine, return it.
			var topicPackage = (new TopicPackage(newTopicPackageInfo));
			return topicPackage;
		}
		#endregion
	}
}
