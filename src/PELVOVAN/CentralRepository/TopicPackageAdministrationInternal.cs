using System;
using System.Collections.Generic;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Public topic package administration that wraps the internal management API. Each call traces
    /// the request, checks that the caller is a system administrator, and runs the backend call
    /// through the thread safety check, which maps internal errors to PELVOVAN exceptions.
    /// </summary>
    internal class TopicPackageAdministrationInternal : AdministrationInternal, PELVOVAN.CentralRepository.Interfaces.ITopicPackageAdministration       
    {
        private PELVOVAN.Internal.DataManagement.ManagementAPI.ITopicPackageAdministration _managementTopicPackageAdministration;


        internal TopicPackageAdministrationInternal(PELVOVAN.Internal.DataManagement.ManagementAPI.ITopicPackageAdministration managementTopicPackageAdministration, User user)
            : base(user)
        {
            _managementTopicPackageAdministration = managementTopicPackageAdministration;
        }

        public TopicPackage QueryTopicPackage(string path)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                string.Format("QueryTopicPackage() called. {0}", path));

            SystemAdministratorSecurityCheck("QueryTopicPackage");

            PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage returnValue = null;
            // The assignment happens inside the lambda, so returnValue stays null if the backend
            // call throws. The mapped exception then escapes before the wrapper is built.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => returnValue = _managementTopicPackageAdministration.QueryTopicPackage(path),                
                "Error while querying topic package");

            // The backend result is wrapped as it is. Whether a null result is accepted is left to
            // the TopicPackage constructor.
            return new TopicPackage(returnValue); ;
        }

        /// <summary>
        /// Installs a topic package. The path argument denotes either the package file or the package manifest file
        /// </summary>
        /// <exception cref="PELVOVANNotSupportedInTrialLicensingException">The licensing does not support this action</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public Guid InstallTopicPackage(string path)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("InstallTopicPackage() called. {0}",
                    path));

            // The licensing check runs before the role check, so a trial licence rejects the
            // install even for a system administrator. Its internal exception is converted to a
            // public one here, because this call is not routed through the mapping wrapper.
            try
            {
                PELVOVANContainer.Activation.ActivationInternalIsAllowedTopicPackageInstall();
            }
            catch (Exception ex)
            {
                throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }

            SystemAdministratorSecurityCheck("InstallTopicPackage");

            Guid returnValue = Guid.Empty;
            // The result stays Guid.Empty only if the lambda never assigns it, and in that case
            // the wrapper has already thrown.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => returnValue = _managementTopicPackageAdministration.InstallTopicPackage(path), "Failed to install the topic package");     

            return returnValue;
        }

        public void UninstallTopicPackage(Guid guid)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("UninstallTopicPackage() called. {0}",
                    guid));

            SystemAdministratorSecurityCheck("UninstallTopicPackage");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementTopicPackageAdministration.UninstallTopicPackage(guid), "Failed to uninstall the topic package");           
        }

        /// <summary>
        /// Lists all the available topic packages.
        /// </summary>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public List<TopicPackage> GetTopicPackages()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("GetTopicPackages() called.");

            SystemAdministratorSecurityCheck("GetTopicPackages");

            List<TopicPackage> returnValue = new List<TopicPackage>();
            // The list is filled inside the wrapper. If enumeration fails partway, the exception
            // is thrown and the partially filled list is never returned.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                foreach (var item in _managementTopicPackageAdministration.GetTopicPackages())
                {
                    returnValue.Add(new TopicPackage(item));
                }
            }, "Failed to enumerate the topic packages");          

            return returnValue;
        }
    }
}
