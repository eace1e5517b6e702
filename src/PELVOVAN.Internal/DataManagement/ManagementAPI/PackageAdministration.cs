using System;
using System.IO;
using System.Xml.Serialization;
using Ionic.Zip;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Installing and querying packages (speech recognition and topic packages). A package is a
    /// folder, or a zip file extracted to a temporary folder, with its package descriptor file
    /// (XML) at the root and the files its speech engine configuration names.
    /// </summary>
    internal abstract class PackageAdministration<TInfo, TPackage> : Administration
        where TInfo : PackageInfo
        where TPackage : Package<TInfo>
    {
        protected PackageAdministration(PELVOVANDataSite serverSite)
            : base(serverSite)
        {
        }

        /// <summary>
        /// The name of the package descriptor file at the root of a package.
        /// </summary>
        protected abstract string PackageDescriptorFile { get; }

        /// <summary>
        /// The version of this product (four numbers), that a topic package must be compatible with.
        /// </summary>
        protected static string VersionNumber => typeof(PackageAdministration<TInfo, TPackage>).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Installs the package from its (extracted) folder.
        /// </summary>
        protected abstract TPackage InstallPackageFromFolder(string installSourcePath);

        /// <summary>
        /// Installs the package given as folder or zip file.
        /// </summary>
        protected TPackage InstallPackage(string packagePath)
        {
            if (Directory.Exists(packagePath))
            {
                return InstallPackageFromFolder(packagePath);
            }

            using (var folder = new TemporaryDirectory("package", "Packages"))
            {
                ExtractPackage(packagePath, null, folder.FullName);
                return InstallPackageFromFolder(folder.FullName);
            }
        }

        /// <summary>
        /// Reads the package descriptor of the package given as folder or zip file.
        /// </summary>
        protected TInfo QueryPackageInfo(string packagePath)
        {
            if (Directory.Exists(packagePath))
            {
                return DeserializePackageInfo(Path.Combine(packagePath, PackageDescriptorFile));
            }

            using (var folder = new TemporaryDirectory("package", "Packages"))
            {
                ExtractPackage(packagePath, PackageDescriptorFile, folder.FullName);
                return DeserializePackageInfo(Path.Combine(folder.FullName, PackageDescriptorFile));
            }
        }

        /// <summary>
        /// Reads a package descriptor file.
        /// </summary>
        protected static TInfo DeserializePackageInfo(string pathToPackageDescriptionFile)
        {
            using (var stream = File.OpenRead(pathToPackageDescriptionFile))
            {
                return (TInfo)new XmlSerializer(typeof(TInfo)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Pushes the package files that the configuration names from the package folder to
        /// their place in the datasite; a missing optional file is skipped.
        /// </summary>
        /// <returns>True if the files were installed.</returns>
        protected bool InstallFiles(string installSourcePath, TPackage package, SapiConfiguration configuration, string fileSetDescription)
        {
            FilePropertyFlags packageFileFlag = package is TopicPackage ? FilePropertyFlags.PelvovanTopicFile : FilePropertyFlags.PelvovanSrPackageFile;
            var fileSet = new FileSet(fileSetDescription, false);

            foreach (SapiFile file in configuration.InstallerDictionary.Values)
            {
                if (!file.HasFlag(packageFileFlag))
                {
                    continue;
                }

                string sourcePath = Path.Combine(installSourcePath, file.Path);
                if (!File.Exists(sourcePath))
                {
                    if (file.IsOptional)
                    {
                        continue;
                    }
                    throw new PELVOVANPackageInstallationFailedException(string.Format("The package file '{0}' is missing in '{1}'.", file.Path, installSourcePath));
                }

                fileSet.AddFileTransferInfo(new FileSet.FileTransferInfo
                {
                    SourceFileSystemPath = sourcePath,
                    DestinationServerPath = file.DatabasePath,
                    FileDescription = fileSetDescription
                });
            }

            ServerSite.PushFileSet(ref fileSet, true);
            return true;
        }

        /// <summary>
        /// Extracts the zip file (only the given entry, or all when null) to the given folder.
        /// </summary>
        private static void ExtractPackage(string packagePath, string entryName, string folder)
        {
            using (ZipFile zip = ZipFile.Read(packagePath))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (entryName == null || string.Equals(entry.FileName, entryName, StringComparison.OrdinalIgnoreCase))
                    {
                        entry.Extract(folder, ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
        }
    }
}
