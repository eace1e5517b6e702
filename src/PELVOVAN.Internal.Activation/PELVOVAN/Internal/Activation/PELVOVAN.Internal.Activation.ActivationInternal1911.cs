/*
 * Exposes a public activation facade that forwards each request to one ActivationManager, which
 * the constructor creates and which is kept for the object's lifetime. Every method wraps its
 * single manager call in try/catch and hands any exception to the manager's ThrowActivationError,
 * so error handling lives in one place. Most calls pass Assembly.GetCallingAssembly(), letting the
 * manager see which assembly called the public method. Methods with out parameters set them to
 * string.Empty first, so they hold a defined value if the error handler returns instead of
 * throwing.
 */
using System;
using System.Reflection;

namespace PELVOVAN.Internal.Activation {
    public sealed class ActivationInternal1911 {
        /// <summary>
        /// The one manager used by every method, so any state it keeps between calls is shared
        /// across all of them.
        /// </summary>
        [NonSerialized]
        private ActivationManager _Implementation;

        public ActivationInternal1911() {
            try {
                _Implementation = new ActivationManager();
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// Passes both connection strings to the manager unchanged; there is no null or empty check
        /// here, so any validation is up to the manager.
        /// </summary>
        public void ActivationInternalInit1911(string connectionStringToLC, string connectionStringToCR) {
            try {
                _Implementation.SetConnectionStrings(connectionStringToLC, connectionStringToCR);
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// Gets the activation request from ReadLicenseInfo and returns it with log text through
        /// out parameters; the empty-string defaults remain only if the manager throws before
        /// assigning them.
        /// </summary>
        public void ActivationInternalCreateActivationRequest(out string activationRequest, out string logDetails) {
            activationRequest = string.Empty;
            logDetails = string.Empty;
            try {
                // GetCallingAssembly is evaluated inside this method, so it reports the assembly
                // that called this public method, not this assembly.
                _Implementation.ReadLicenseInfo(out activationRequest, out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// Applies an activation acknowledge string through the manager's Activate, together with
        /// the caller's assembly, and returns log text through logDetails.
        /// </summary>
        public void ActivationInternalActivate(out string logDetails, string activationAcknowledge) {
            logDetails = string.Empty;
            try {
                _Implementation.Activate(out logDetails, Assembly.GetCallingAssembly(), activationAcknowledge);
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// This check and the other void checks return nothing, so a refusal can reach the caller
        /// only as an exception.
        /// </summary>
        public void ActivationInternalIsAllowedSRPackageInstall() {
            try {
                _Implementation.ValidateSecondary(Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedTopicPackageInstall() {
            try {
                _Implementation.ValidateSecondaryAlt(Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// Passes the isBecomingAuthor flag, along with the caller's assembly, to ValidateWithFlag.
        /// </summary>
        public void ActivationInternalIsAllowedUserCreation(bool isBecomingAuthor) {
            try {
                _Implementation.ValidateWithFlag(Assembly.GetCallingAssembly(), isBecomingAuthor);
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// The job, login and data-submit checks share one shape: reset logDetails, then let a
        /// different GetPrimary method fill it for the calling assembly.
        /// </summary>
        public void ActivationInternalIsAllowedDefRcgJobSubmit(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryStatus(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedDefRcgJobProcess(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryDetails(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedFELogin(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryLicense(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedFERLogin(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryKey(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedAMExport() {
            try {
                _Implementation.RefreshSecondary(Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedAMImport() {
            try {
                _Implementation.RefreshSecondaryAlt(Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedAdaptationDataSubmit(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryToken(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedRGAJobProcess(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryRecord(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        public void ActivationInternalIsAllowedAAJobProcess(out string logDetails) {
            logDetails = string.Empty;
            try {
                _Implementation.GetPrimaryCode(out logDetails, Assembly.GetCallingAssembly());
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }

        /// <summary>
        /// Returns the manager's SerializeActivationData result for the given acknowledge string.
        /// </summary>
        public string ActivationInternalHelperDecodeAcknowledge(string activationAcknowledge) {
            try {
                return _Implementation.SerializeActivationData(Assembly.GetCallingAssembly(), activationAcknowledge);
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
            // Reached only when ThrowActivationError returns instead of throwing; the caller then
            // gets an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Both ref strings carry the caller's values in and may be replaced by
        /// ExportActivationData; if it throws, whatever it had already written to them stays with
        /// the caller.
        /// </summary>
        public void ActivationInternalHelperDecodeRequest(string activationRequest, ref string xmlPelvovanActivationData, ref string pelvovanSystemInformation) {
            try {
                _Implementation.ExportActivationData(Assembly.GetCallingAssembly(), activationRequest, ref xmlPelvovanActivationData, ref pelvovanSystemInformation);
            }
            catch (Exception ex) {
                _Implementation.ThrowActivationError(ex);
            }
        }
    }
}
