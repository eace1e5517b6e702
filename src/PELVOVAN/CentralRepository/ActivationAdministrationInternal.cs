using System;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Public activation administration: hands each call on to the process-wide activation object
    /// (PELVOVANContainer.Activation) and converts its internal exceptions to public ones. Needs
    /// neither a data session nor a logged-in user.
    /// </summary>
    internal class ActivationAdministrationInternal : PELVOVAN.CentralRepository.Interfaces.IActivationAdministration
    {
        public void ActivationActivate(string activationAcknowledge)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("ActivationActivate() called.");

            string logDetails;
            try
            {
                PELVOVANContainer.Activation.ActivationInternalActivate(out logDetails, activationAcknowledge);
            }
            catch (Exception ex)
            {
                throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }

            if (!String.IsNullOrEmpty(logDetails))
                PELVOVANContainer.CurrentLog.Warn(logDetails);
        }

        public void ActivationCreateRequest(out string activationRequest)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("ActivationCreateRequest() called.");

            string logDetails;
            try
            {
                PELVOVANContainer.Activation.ActivationInternalCreateActivationRequest(out activationRequest, out logDetails);
            }
            catch (Exception ex)
            {
                throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }

            if (!String.IsNullOrEmpty(logDetails))
                PELVOVANContainer.CurrentLog.Warn(logDetails);
        }

        public void ActivationHelperDecodeRequest(string activationRequest, ref string xmlPelvovanActivationData, ref string pelvovanSystemInformation)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("ActivationHelperDecodeRequest() called.");

            try
            {
                PELVOVANContainer.Activation.ActivationInternalHelperDecodeRequest(activationRequest, ref xmlPelvovanActivationData, ref pelvovanSystemInformation);
            }
            catch (Exception ex)
            {
                throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }
        }

        public string ActivationHelperDecodeAcknowledge(string activationAcknowledge)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("ActivationHelperDecodeAcknowledge() called.");

            try
            {
                return PELVOVANContainer.Activation.ActivationInternalHelperDecodeAcknowledge(activationAcknowledge);
            }
            catch (Exception ex)
            {
                throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }
        }
    }
}
