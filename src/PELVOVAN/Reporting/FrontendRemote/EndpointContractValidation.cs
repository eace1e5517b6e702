/*
 * Compares the settings carried in the peer's FrontendRemoteClientData header with this process's
 * own configuration and aborts the operation with an ExceptionDetail fault on the first mismatch.
 * CheckServerContract checks the protocol, audio compression and timeout settings; the client
 * inspector calls it when a reply arrives on the IRemoteRecognizer contract. CheckClientContract
 * checks the protocol only; the dispatch inspector calls it for requests that have a host. Both
 * read OperationContext.Current, so they need an active operation context, and a missing header
 * becomes a fault instead of a MessageHeaderException.
 */
using System;
using System.ServiceModel;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// Endpoint Contract Validation
    /// </summary>
    internal static class EndpointContractValidation
    {
        /// <summary>
        /// Validates the PELVOVAN Server client message protocol version.
        /// </summary>
        public static void CheckServerContract()
        {
            // Only MessageHeaderException is caught, so the mismatch faults thrown inside leave
            // the method unchanged.
            try
            {
                // GetHeader throws MessageHeaderException when the header is absent, and the catch
                // below converts it.
                FrontendRemoteClientData clientData =
                    OperationContext.Current.IncomingMessageHeaders.GetHeader<FrontendRemoteClientData>(
                        FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);

                // Protocol text must match exactly and case-sensitively, in the header's form
                // "<session mode>_<sequencing strategy>" (FrontendRemoteClientData.ProtocolSettings),
                // with the same values on both ends.
                if (string.Compare(clientData.ProtocolSettings,
                    string.Format("{0}_{1}", FrontendRemoteClient.WcfReliableSessionMode, FrontendRemoteClient.WcfMessageSequencingStrategy),
                    StringComparison.Ordinal) != 0)
                {
                    string message = string.Format("Connection blocked due to the error: {0}.", "Protocol settings mismatch - Update the Client to support communication with the server.");
                    Exception invalidContract = new Exception(message);
                    // This fault uses a plain Proxy fault code with no namespace, and the detail's
                    // type is the base Exception carrying this message.
                    throw new FaultException<ExceptionDetail>(
                        new ExceptionDetail(invalidContract),
                        new FaultReason(message),
                        new FaultCode("Proxy"));
                }

                // Reached only when the protocol matched, since each check throws on a mismatch.
                // The setting is compared as text, ordinal, against UseSpeex.ToString(), so the
                // header must carry exactly that form.
                if (string.Compare(clientData.AudioCompressionSettings, PELVOVAN.Internal.Common.Configuration.Core.UseSpeex.ToString(), StringComparison.Ordinal) != 0)
                {
                    string message = "Connection blocked due to the error: Audio compression settings mismatch - Update the Client to support communication with the server.";
                    Exception invalidContract = new Exception(message);
                    throw new FaultException<ExceptionDetail>(
                        new ExceptionDetail(invalidContract),
                        new FaultReason(message),
                        new FaultCode("Proxy"));
                }

                // Ordinal text match against FERTimeoutSettingSec.ToString(), so equal values
                // written differently still count as a mismatch.
                if (string.Compare(clientData.BindingTimeoutsSettings, FrontendRemoteClient.FERTimeoutSettingSec.ToString(), StringComparison.Ordinal) != 0)
                {
                    string message = "Connection blocked due to the error: FERTimeout settings mismatch - Update the Client and Server to the same FERTimeout setting.";
                    Exception invalidContract = new Exception(message);
                    throw new FaultException<ExceptionDetail>(
                        new ExceptionDetail(invalidContract),
                        new FaultReason(message),
                        new FaultCode("Proxy"));
                }
            }
            catch (MessageHeaderException ex)
            {
                // The detail wraps the MessageHeaderException itself, while the reason prefixes
                // its message with the blocking text.
                var exceptionDetailMessage = string.Format("Connection blocked due to the error: {0}.", ex.Message);
                throw new FaultException<ExceptionDetail>(
                       new ExceptionDetail(ex),
                       new FaultReason(exceptionDetailMessage),
                       new FaultCode("Proxy"));
            }
        }

        /// <summary>
        /// Validates the client protocol version for the server validation process.
        /// </summary>
        public static void CheckClientContract()
        {
            try
            {
                FrontendRemoteClientData clientData =
                        OperationContext.Current.IncomingMessageHeaders.GetHeader<FrontendRemoteClientData>(
                            FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);

                // Same protocol text rule as CheckServerContract; the audio and timeout settings
                // are not checked on this path.
                if (string.Compare(clientData.ProtocolSettings,
                    string.Format("{0}_{1}", FrontendRemoteClient.WcfReliableSessionMode, FrontendRemoteClient.WcfMessageSequencingStrategy),
                    StringComparison.Ordinal) != 0)
                {
                    // Worded as a refusal, unlike the blocking messages above; string.Format with
                    // no arguments returns the text as it is.
                    string message = string.Format("Connection refused because the client based on incompatible contract.");
                    Exception invalidContract = new Exception(message);
                    throw new FaultException<ExceptionDetail>(
                        new ExceptionDetail(invalidContract),
                        new FaultReason(message),
                        new FaultCode("Proxy"));
                }
            }
            catch (MessageHeaderException mex)
            {
                var exceptionDetailMessage = string.Format("Connection blocked due to the error: {0}.", mex.Message);
                throw new FaultException<ExceptionDetail>(
                    new ExceptionDetail(mex),
                    new FaultReason(exceptionDetailMessage),
                    new FaultCode("Proxy"));
            }
        }
    }
}
