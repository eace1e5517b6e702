namespace PELVOVAN.CentralRepository.Interfaces
{
	using System;
    using System.Collections.Generic;

    /// <summary>
    /// Builds an interface for anything related to topic package administration.
    /// </summary>
	public interface ITopicPackageAdministration
	{
	    /// <summary>
	    /// Queries the topic package.
	    /// </summary>
	    /// <param name="pathToInstallationPackage">The path to installation package.</param>
	    /// <returns> Returns the topic package.</returns>
	    TopicPackage QueryTopicPackage(string pathToInstallationPackage);

	    /// <summary>
	    /// Installs the topic package.
	    /// </summary>
	    /// <param name="pathToInstallationPackage">The path to installation package.</param>
	    /// <returns> Returns a <note ename="Guid"/> to identify the topic package in the center data repository.</returns>
	    Guid InstallTopicPackage(string pathToInstallationPackage);

	    /// <summary>
	    /// Uninstalls the topic package.
	    /// </summary>
	    /// <param name="productId">The product unique identifier.</param>
	    void UninstallTopicPackage(Guid productId);

	    /// <summary>
	    /// Gets the topic package.
	    /// </summary>
	    /// <returns>An instance of a list of topic packages.</returns>
	    List<TopicPackage> GetTopicPackages();
        }
}
