namespace PELVOVAN.CentralRepository.Interfaces
{
    /// <summary>
    /// Manages the activation of the PELVOVAN.
    /// </summary>
    public interface IActivationAdministration
    {
        /// <summary>
        /// Activates the PELVOVAN.
        /// </summary>
        /// <param name="activationAcknowledge">the activation request</param>		
        /// <exception cref="Exceptions.SpeechResourceException">activation data is not valid or out of date</exception>
        void ActivationActivate(string activationAcknowledge);

        /// <summary>
        /// Creates a new activation request.
        /// </summary>
        /// <param name="activationRequest">the activation request</param>
        /// <exception cref="Exceptions.SpeechResourceException">no activation data found</exception>		
        /// <exception cref="Exceptions.SpeechResourceException">activation data is not valid</exception>			
        void ActivationCreateRequest(out string activationRequest);

        /// <summary>
        /// Decodes an activation request for back-end activation.
        /// </summary>
        /// <param name="activationRequest">the activation request</param>
        /// <param name="xmlPelvovanActivationData">PELVOVAN activation specialisation</param>
        /// <param name="pelvovanSystemInformation">PELVOVAN system information</param>
        /// <exception cref="Exceptions.SpeechResourceException">activation request is not valid</exception>				
        void ActivationHelperDecodeRequest(string activationRequest, ref string xmlPelvovanActivationData, ref string pelvovanSystemInformation);

        /// <summary>
        /// Decodes the Acknowledge of an activation request for back-end activation.
        /// </summary>
        /// <param name="activationAcknowledge">Core activation specialisation</param>
        /// <returns>PELVOVAN activation specialisation</returns>
        /// <exception cref="Exceptions.SpeechResourceException">activation data is not valid</exception>
        /// <exception cref="Exceptions.SpeechResourceException">PELVOVAN activation specialisation is not valid</exception>		
        string ActivationHelperDecodeAcknowledge(string activationAcknowledge);
    }
}
