/*
 * Logs exceptions raised while a service processes messages, but never builds or changes a fault
 * message.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace PELVOVAN.FrontendRemote.Extensibility.ErrorHandlers
{
   using System.ServiceModel.Dispatcher;
   using PELVOVAN.Internal.Common;

   internal class PelvovanErrorHandler : IErrorHandler
   {
      private IErrorHandler _errorHandler;

      public PelvovanErrorHandler(IErrorHandler errorHandler)
      {
         _errorHandler = errorHandler;
      }

      public PelvovanErrorHandler() {}

      public bool HandleError(Exception error)
      {
         // Only types derived from FaultException are skipped, and FaultException itself is not
         // its own subclass, so a plain FaultException is still logged.
         if(!error.GetType().IsSubclassOf(typeof(FaultException)))
         {
            // Thread aborts are matched by full type name and logged with their own message.
            if(error.GetType().FullName == typeof(ThreadAbortException).FullName)
            {
               PELVOVANContainer.CurrentLog.Error("Received ThreadAbortException while processing message.",
                  error);
            }
            else
            {
               PELVOVANContainer.CurrentLog.Error($"Unhandled exception in service.",
                  error);
            }
         }

         // Returning false reports the error as unhandled, so WCF's default handling of the
         // session and instance context still applies.
         return false;
      }

      public void ProvideFault(Exception error, MessageVersion version, ref Message fault) {}
   }
}
