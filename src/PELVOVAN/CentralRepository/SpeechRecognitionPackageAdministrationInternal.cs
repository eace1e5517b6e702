using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository.Interfaces;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal;

namespace PELVOVAN.CentralRepository
{
    // SpeechRecognitionPackageAdministrationInternal realizes the SpeechRecognitionPackageAdministration interface and internally maps the
    // interface to the corresponding one from the PELVOVAN.Internal.
#pragma warning disable 618
    internal class SpeechRecognitionPackageAdministrationInternal : AdministrationInternal, PELVOVAN.CentralRepository.Interfaces.ISpeechRecognitionPackageAdministration
    {
        /// <summary>
        /// The internal administration interface that every call delegates to.
        /// </summary>
        private PELVOVAN.Internal.DataManagement.ManagementAPI.ISpeechRecognitionPackageAdministration m_speechRecognitionPackageAdmin;

        internal SpeechRecognitionPackageAdministrationInternal(PELVOVAN.Internal.DataManagement.ManagementAPI.ISpeechRecognitionPackageAdministration speechRecognitionPackageAdmin, User user)
            : base (user)
        {
            this.m_speechRecognitionPackageAdmin = speechRecognitionPackageAdmin;
        }
        /// <returns>
        /// SpeechRecognitionPackage object with a matching name
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public SpeechRecognitionPackage QuerySpeechRecognitionPackage(string name)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"QuerySpeechRecognitionPackage [{name}]");

            this.SystemAdministratorSecurityCheck(nameof(QuerySpeechRecognitionPackage));

            PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage returnValue = null;
            // The result is captured through the local because the wrapper takes an action.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => returnValue = this.m_speechRecognitionPackageAdmin.QuerySpeechRecognitionPackage(name), nameof(QuerySpeechRecognitionPackage));

            return new SpeechRecognitionPackage(returnValue);
        }
        /// <returns>
        /// The GUID of the installed SR package
        /// Possible exceptions:
        /// PELVOVANSpeechRecognitionPackageNameAlreadyExistsException - SR package name already exists. Use a different name.
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST018]: Failed to write to file in database
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// RSDKSRPLicenseCapacityReachedException
        /// PELVOVANLicenseCapacityReachedNeedMaintenanceException
        /// PELVOVANLicenseCapacityReachedException
        /// PELVOVANReportingGroupNotFoundException
        /// PELVOVANUserNotAssignedLicenseException
        /// </returns>
        public Guid InstallSpeechRecognitionPackage(string sourcePackagePath)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"InstallSpeechRecognitionPackage [{sourcePackagePath}]");

            try
            {
                // The activation check runs before the role check. A caller without install
                // capacity gets the licence exception even if they also lack privileges. It sits
                // outside the mapping wrapper, so its errors are converted here instead.
                PELVOVANContainer.Activation.ActivationInternalIsAllowedSRPackageInstall();
            }
            catch (Exception e)
            {
                // The converted exception is thrown from this method, so its stack trace starts
                // here rather than at the activation call.
                throw ObjectConverter.ConvertInternalExceptionToPublic(e);
            }

            this.SystemAdministratorSecurityCheck(nameof(InstallSpeechRecognitionPackage));

            // Guid.Empty is only the starting value. The GUID returned by the internal install
            // replaces it once that call returns.
            Guid returnValue = Guid.Empty;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => returnValue = this.m_speechRecognitionPackageAdmin.InstallSpeechRecognitionPackage(sourcePackagePath), nameof(InstallSpeechRecognitionPackage));

            return returnValue;
        }
        /// <returns>
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public void UninstallSpeechRecognitionPackage(Guid packageProductId)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"UninstallSpeechRecognitionPackage [{packageProductId}]");

            this.SystemAdministratorSecurityCheck(nameof(UninstallSpeechRecognitionPackage));

            // Uninstall is keyed by product id, not by the package name used for queries.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => this.m_speechRecognitionPackageAdmin.UninstallSpeechRecognitionPackage(packageProductId), nameof(UninstallSpeechRecognitionPackage));
        }
        /// <returns>
        /// List of SpeechRecognitionPackage objects
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST019]: Failed to access database
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public List<SpeechRecognitionPackage> GetSpeechRecognitionPackages()
        {
            // The trace text says QuerySpeechRecognitionPackages, not the method name. Search logs
            // by this text.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("QuerySpeechRecognitionPackages");

            this.SystemAdministratorSecurityCheck(nameof(GetSpeechRecognitionPackages));

            List<SpeechRecognitionPackage> returnValue = new List<SpeechRecognitionPackage>();
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
                                                                        {
                                                                            // Packages are wrapped inside the wrapper, so a
                                                                            // failing internal call surfaces as a mapped
                                                                            // exception and no partial list is returned. An
                                                                            // empty store yields an empty list.
                                                                            List<PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage> internalValue = this.m_speechRecognitionPackageAdmin.GetSpeechRecognitionPackages();

                                                                            foreach (PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage package in internalValue)
                                                                            {
                                                                                returnValue.Add(new SpeechRecognitionPackage(package));
                                                                            }
                                                                        }, nameof(GetSpeechRecognitionPackages));

            return returnValue;
        }
   }
}
