namespace PELVOVAN.CentralRepository.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Builds an interface for anything related to speech recognition package administration.
    /// </summary>
    public interface ISpeechRecognitionPackageAdministration
    {
        /// <summary>
        /// Queries the speech recognition package.
        /// </summary>
        /// <param name="pathToInstallationPackage">The path to installation package.</param>
        /// <returns> Checks the sanity of the speech recognition package. </returns> 
        SpeechRecognitionPackage QuerySpeechRecognitionPackage(string pathToInstallationPackage);

        /// <summary>
        /// Installs the speech recognition package.
        /// </summary>
        /// <param name="pathToInstallationPackage">The path to installation package.</param>
        /// <returns> Returns a <note ename="Guid"/> to identify the speech recognition pachage in the center data repository.</returns>
        Guid InstallSpeechRecognitionPackage(string pathToInstallationPackage);

        /// <summary>
        /// Uninstall the speech recognition package.
        /// </summary>
        /// <param name="produceGuid">The produce unique identifier.</param>
        void UninstallSpeechRecognitionPackage(Guid produceGuid);

        /// <summary>
        /// Gets the speech recognition package.
        /// </summary>
        /// <returns>An instance of a list of speech recognition packages.</returns>
        List<SpeechRecognitionPackage> GetSpeechRecognitionPackages();
    }
}
