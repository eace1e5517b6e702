using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.FrontendRemote;
using PELVOVAN.Workflow.Interfaces;

namespace PELVOVAN.Workflow
{
    /// <summary>
    /// Implementation of the IRemoteAdaptation interface for adapting to user data via a FrontendRemoteWCF server.
    /// 
    /// This will be constructed using the WorkflowFactory.
    /// </summary>
    internal class RemoteAdaptation : IRemoteAdaptation
    {
        /// <summary>
        /// Constructed by the WorkflowFactory
        /// </summary>
        public RemoteAdaptation()
        {
        }

        /// <summary>
        /// Sends a speech document to the specified remote FrontendRemote for batch adaptation.
        /// </summary>
        /// <param name="document">Document to be recognized</param>
        /// <param name="url">Address of the FrontendRemote Adaptation WCF service as a URI. If empty, the
        /// configured FrontendRemote server URL is used.</param>
        public void Submit(SpeechDocument document, string url)
        {
            // A null or empty url falls back to the configured server URL.
            String urlPath = !String.IsNullOrEmpty(url)
                                     ? url
                                     : PELVOVAN.Internal.Common.Configuration.FrontendRemoteClient.FerServerUrl;

            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(
                "Submit(document={0}, uri={1})", document.Info.DocumentID, urlPath));

            // init data buffer
            byte[] buffer = new byte[65535];

            // create recognizerEvents callback class
            RemoteRecognizerEvents remoteRecognizerEvents = new RemoteRecognizerEvents();
            InstanceContext instanceContext = new InstanceContext(remoteRecognizerEvents);
            int blockCount = 0;

            try
            {
                // create server proxy
                EndpointAddress endpointAddress = new EndpointAddress(urlPath);
                // proxy disposing closes the session
                using (FrontendRemoteClientProxy ferProxy = new FrontendRemoteClientProxy(instanceContext, endpointAddress))
                {
                    // try to open connection and throw exception if this is not possible
                    if (!ferProxy.OpenConnection(false))
                    {
                        // A failed open is reported as EndpointNotFoundException. It then goes
                        // through the general handler below, which logs and rethrows it.
                        throw new EndpointNotFoundException();
                    }

                    // Read audio from the document object in a stream
                    using (MemoryStream audioStream = new MemoryStream(document.Data))
                    {
                        // loop and send the audio parts to the server
                        long bytesToSend;
                        // The loop runs on the byte count left to send, not on Read returning 0.
                        // Empty audio therefore sends no block at all, and so no final block
                        // either.
                        for (bytesToSend = audioStream.Length; bytesToSend > 0; )
                        {
                            int bytesRead = audioStream.Read(buffer, 0, buffer.Length);
                            // A stream that ends early throws instead of leaving the server
                            // waiting for a final block.
                            if (bytesRead <= 0)
                            {
                                throw new EndOfStreamException(String.Format(
                                    "RemoteAdaptation.Submit(): unexpected end of audio stream, remainingBytes={0}",
                                    bytesToSend));
                            }
        
                            bytesToSend -= bytesRead;
                            
                            // The last block is marked by bytesToSend reaching 0, evaluated after
                            // this block's length has been subtracted.
                            ferProxy.SubmitForAdaptation(buffer, bytesRead, 
                                document.Info.DocumentID, blockCount++, (bytesToSend == 0));
                        }
                    }
                }
            }
            catch (FaultException<ExceptionDetail> faultException)
            {
                // The server fault is rebuilt as a local exception of the type it named, using a
                // constructor that takes only a message, including non-public ones. The type must
                // resolve locally and have such a constructor.
                Type exceptionType = TypeHelper.GetType(faultException.Detail.Type);

                Exception resultException = (Exception)Activator.CreateInstance(
                    exceptionType,  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, 
                    null, new object[] { faultException.Detail.Message }, (CultureInfo)null);

                // convert internal exceptions to public exceptions
                if (resultException is PELVOVANExceptionBase)
                {
                    resultException = ObjectConverter.ConvertInternalExceptionToPublic(resultException);
                }

                // The rebuilt exception is thrown straight from this handler. The general catch
                // below does not catch it, so it is not logged here.
                throw resultException;
            }
            catch (Exception exception)
            {
                PELVOVANContainer.CurrentLog.Error("Failed to submit document for adaptation", exception);
                throw;
            }
        }

        /// <summary>
        /// As it is supposed to work currently, this method is not yet supported.
        /// </summary>
        public void SubmitTrainingDataFromMemory(string documentId, string userLogonName, TrainingFlags flags, 
            String modelId, byte[] trainingData, bool isLastSpeechDocument)
        {
            throw new NotImplementedException("Submitting training data is not supported by RemoteAdaptation.");
        }

        /// <summary>
        /// As it is supposed to work currently, this method is not yet supported.
        /// </summary>
        public void SubmitTrainingDataFromFile(string documentId, string userLogonName, TrainingFlags trainingFlags,
            String modelId, string inputVectorFile, bool isLastSpeechDocument)
        {
            throw new NotImplementedException("Submitting training data is not supported by RemoteAdaptation.");
        }
    }
}
