/*
 * Wraps WCF calls so that errors cross the service boundary in one shape. On the server,
 * CallMethodOnWcfServer passes faults through, turns a lock timeout into a namespaced fault that
 * carries an exclusive-operation exception and the caller's header data, and wraps any other
 * exception in an ExceptionDetail fault. On the client, CallMethodOnWcfClient rebuilds the
 * server's exception type from that detail when it can, marks the proxy faulted on protocol errors
 * and maps communication failures to PELVOVANRemoteConnectionException. The static fields only
 * feed a fixed sender label used in log text.
 */
using System;
using System.ServiceModel;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Reporting.FrontendRemote;
using log4net;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Internal.Common.Utils
{
    public static class WcfHelper
    {
        /// <summary>
        /// Literal Name for "FC" Fault Code.
        /// </summary>
        public const string FaultCodeLiteral = "FC";
        /// <summary>
        /// The method identifier
        /// </summary>
        private static readonly string methodIdentificationData;
        /// <summary>
        /// The general request identifier
        /// </summary>
        private static readonly string generalRequestId;
        /// <summary>
        /// The caller method
        /// </summary>
        private static readonly string callerMethod;
        /// <summary>
        /// The caller contract
        /// </summary>
        private static readonly string callerContract;
        /// <summary>
        /// The generic type
        /// </summary>
        private static readonly string genericType;

        /// <summary>
        /// Initializes the <see cref="WcfHelper"/> class.
        /// </summary>
        static WcfHelper()
        {
            generalRequestId = string.Empty;
            callerContract = "<Contract>";
            callerMethod = callerContract;
            genericType = "[GenericType:]";
            methodIdentificationData = string.Format("[Sender: {0}#{1}#{2}#{3}]", callerContract, genericType, callerMethod, generalRequestId);
        }

        /// <summary>
        /// Calls the method on WCF server.
        /// </summary>
        /// <param name="method">The method.</param>
        public static void CallMethodOnWcfServer(Action method)
        {
            // Faults already shaped for the wire pass through untouched, and only the lock timeout
            // and other exceptions are converted; the generic fault clause must stay above the
            // plain FaultException clause it derives from.
            try
            {
                method();
            }
            catch (PELVOVANAdvancedLockTimeoutException ex)
            {
                ex.GetBlockingStackTrace(5);  // Pull the blocking stack trace
                var stackTrace = ex.ToString();
                // The timeout is logged before the client header is read, so it is recorded even
                // if building the fault below fails.
                PELVOVANContainer.CurrentLog.Error(string.Format(
                    "{0} [Unnable to complete the invocation safely. " +
                    "The audio device is busy processing a previous request. " +
                    "Please wait and try again after a few moments. " +
                    "SELF-HEALING Check: " +
                    "Automatically Release Service Lock after 60sec. ] \n {1}", methodIdentificationData, stackTrace));
                // This needs OperationContext.Current; GetHeader throws MessageHeaderException
                // when the request lacks this header, and that exception would leave the method
                // instead of the fault.
                var requestContainer = OperationContext.Current.IncomingMessageHeaders.GetHeader<FrontendRemoteClientData>(
                        FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);
                var remoteConcurrencyException = new PELVOVANExclusiveOperationInProgressException(
                    "Unnable to complete the invocation safely. " +
                    "The audio device is busy processing a previous request. " +
                    "Please wait and try again after a few moments. " +
                    "SELF-HEALING Check: " +
                    "Automatically Release Service Lock after 60sec. ", requestContainer);
                var faultException = new FaultException<ExceptionDetail>(
                    new ExceptionDetail(remoteConcurrencyException),
                    new FaultReason(remoteConcurrencyException.Message),
                    new FaultCode("Proxy", "http://faultcodes.example/PELVOVAN/FaultCodes/V2"));
                throw faultException;
            }
            catch (FaultException<ExceptionDetail> ex)
            {
                throw;
            }
            catch (FaultException ex)
            {
                // Untyped faults, and typed faults with other detail types, are rethrown as they
                // are instead of being rewrapped by the catch-all below.
                throw;
            }
            catch (Exception ex)
            {
                var remoteException = ex;
                // ExceptionDetail records the exception's type name and message, which
                // CallMethodOnWcfClient uses to recreate the exception on the client.
                var faultException = new FaultException<ExceptionDetail>(
                    new ExceptionDetail(remoteException),
                    new FaultReason(remoteException.Message),
                    new FaultCode("Proxy"));
                throw faultException;
            }
        }

        /// <summary>
        /// Calls the method on WCF client.
        /// </summary>
        internal static void CallMethodOnWcfClient(Action method, FrontendRemoteClientProxy remoteClientProxy)
        {
            try
            {
                method();
            }
            catch (System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> fex)
            {
                // A fault whose message mentions GetLatestFrontendRemoteServer is logged as Info
                // without the exception, and any other fault is logged as Error; both then
                // continue to the rebuild below.
                if (fex.Message.Contains("GetLatestFrontendRemoteServer"))
                {
                    PELVOVANContainer.CurrentLog.Info("The remote server does not provide GetLatestFrontendRemoteServer.");
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Error("The remote server returned a fault.", fex);
                }
                var faultType = TypeHelper.GetType(fex.Detail.Type);
                // The original fault is rethrown when the type name does not resolve, names an
                // abstract type or names a type that is not an Exception, since none of these can
                // be created as an exception here.
                if (faultType == null || faultType.IsAbstract || !typeof(Exception).IsAssignableFrom(faultType))
                {
                    throw;
                }
                // Looks for a public or non-public constructor that takes the detail message, so
                // only the message survives, not the server stack trace or inner detail; a type
                // without such a constructor makes Activator throw MissingMethodException, which
                // then leaves this method in place of the fault.
                var ex = (Exception)Activator.CreateInstance(faultType,
                       System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                       null, new object[] { fex.Detail.Message }, null);
                throw ex;
            }
            catch (System.ServiceModel.ProtocolException)
            {
                // A protocol error marks the proxy faulted and is then rethrown to the caller.
                remoteClientProxy.FrontendRemoteClientProxy_Faulted();
                throw;
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException cofe)
            {
                // The two specific failures map to EndpointNotFound; they must stay above the
                // general CommunicationException catch they derive from.
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.EndpointNotFound, "Unable to communicate with the frontend remote server.", cofe);
            }
            catch (System.ServiceModel.EndpointNotFoundException enfe)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.EndpointNotFound, "Unable to communicate with the frontend remote server.", enfe);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // FaultException derives from CommunicationException, so faults without an
                // ExceptionDetail detail also end up here as Unknown connection failures.
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.Unknown, "Unable to communicate with the frontend remote server.", cex);
            }
            catch (Exception ex)
            {
                // Errors that are not communication errors are logged and rethrown with their
                // original type and stack.
                PELVOVANContainer.CurrentLog.Error("Unable to communicate with the frontend remote server.", ex);
                throw;
            }
        }
    }
}
