/*
 * Attaches the connection's correlation and identity tracking to every endpoint of a WCF service
 * host. The constructor splits the connection id into a prefix and a Guid. ApplyDispatchBehavior
 * then registers one shared error handler per channel dispatcher. It adds inspectors to each
 * endpoint's inbound dispatch runtime and to its callback client runtime for server-to-client
 * calls. Finally it gives each operation an operation-timer behavior.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security.Tokens;
using PELVOVAN.FrontendRemote.Extensibility.ErrorHandlers;
using PELVOVAN.FrontendRemote.Extensibility.MessageInspectors;
using PELVOVAN.Reporting.FrontendRemote.Behaviors;

namespace PELVOVAN.FrontendRemote.Extensibility.Behaviors
{
   internal class PelvovanServiceBehavior : IServiceBehavior
   {
      private readonly Guid _connectionId;
      private readonly string _srsId;

      /// <summary>
      /// The argument must have the form "prefix:guid". Text before the first colon becomes _srsId,
      /// and the text after it, up to any second colon, is parsed as the Guid. Without a colon,
      /// indexing [1] throws IndexOutOfRangeException; a non-Guid part throws FormatException.
      /// </summary>
      public PelvovanServiceBehavior(string connectionId)
      {
         _srsId = connectionId.Split(':')[0];
         _connectionId = Guid.Parse(connectionId.Split(':')[1]);
      }

      public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {}


      public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
         Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) {}

      public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
      {
         // A single handler instance is created and shared by all channel dispatchers.
         var pelvovanErrorHandler = new PelvovanErrorHandler();
         foreach (ChannelDispatcher cd in serviceHostBase.ChannelDispatchers)
         {
            cd.ErrorHandlers.Add(pelvovanErrorHandler);
            // Each endpoint gets its own inspector instances, all built from the same connection
            // id and prefix.
            foreach (EndpointDispatcher ed in cd.Endpoints)
            {
               //add message inspectors for client correlation, on dispatch (client calling the server)
               ed.DispatchRuntime.MessageInspectors.Add(new PelvovanDispatchMessageInspector(_connectionId, _srsId));
               ed.DispatchRuntime.MessageInspectors.Add(new PelvovanServerIdentityMessageInspector(_connectionId));

               //add client correlation inspectors, on send (server calling the client)
               ed.DispatchRuntime.CallbackClientRuntime.MessageInspectors.Add(new PelvovanClientMessageInspector(_connectionId, _srsId));
               ed.DispatchRuntime.CallbackClientRuntime.MessageInspectors.Add(new PelvovanServerIdentityMessageInspector(_connectionId));
            }
         }

         //add message inspectors for operation timers
         foreach (var endpoint in serviceDescription.Endpoints)
            foreach (var operation in endpoint.Contract.Operations)
            {
               // The check by type means an operation that already has the behavior, for example
               // from an endpoint behavior, does not get a second one.
               if (!operation.Behaviors.Contains(typeof(PelvovanOperationBehavior)))
                  operation.Behaviors.Add(new PelvovanOperationBehavior());
            }
      }
   }
}
