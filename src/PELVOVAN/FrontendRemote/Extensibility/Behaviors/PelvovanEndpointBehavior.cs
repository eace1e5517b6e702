using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using PELVOVAN.FrontendRemote.Extensibility.MessageInspectors;
using PELVOVAN.Reporting.FrontendRemote.Behaviors;

namespace PELVOVAN.FrontendRemote.Extensibility.Behaviors
{
   internal class PelvovanEndpointBehavior : IEndpointBehavior
   {      
      private readonly Guid _connectionId;
      private readonly string _srsId;

      public PelvovanEndpointBehavior(string connectionId)
      {
         // Expects "<srsId>:<guid>". Text before the first colon becomes the srs id and text after
         // it must parse as a Guid. A string with no colon throws IndexOutOfRangeException, a bad
         // Guid throws FormatException, and anything after a second colon is ignored.
         _srsId = connectionId.Split(':')[0];
         _connectionId = Guid.Parse(connectionId.Split(':')[1]);
      }

      public void Validate(ServiceEndpoint endpoint) {}
      /// <summary>
      /// Runs before the runtime is built. Mono builds a client's operations before its endpoint
      /// behaviours apply, so the operation timers (and their formatters) are added here already.
      /// </summary>
      public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
      {
         foreach (var operation in endpoint.Contract.Operations)
         {
            if (operation.Behaviors.Find<PelvovanOperationBehavior>() == null)
               operation.Behaviors.Add(new PelvovanOperationBehavior());
         }
      }

      /// <summary>
      /// Runs on the service side of this endpoint.
      /// </summary>
      public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
      {
         //add message inspectors for client correlation, on dispatch (client calling the server)
         endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new PelvovanDispatchMessageInspector(_connectionId, _srsId));
         // Inspectors run in the order they are added, so correlation is applied before the
         // server-identity inspector sees the message.
         endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new PelvovanServerIdentityMessageInspector(_connectionId));

         //add message inspectors for operation timers
         foreach (var operation in endpoint.Contract.Operations)
         {
            // Each operation on the contract gets a new timer behaviour.
            operation.Behaviors.Add(new PelvovanOperationBehavior());
         }
      }

      /// <summary>
      /// Runs when this endpoint is used by a client proxy. The callback dispatch runtime below
      /// handles calls the server makes back to this client over a duplex channel.
      /// </summary>
      public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
      {
         //add message inspectors for client correlation, on sending (client calling the server)
         clientRuntime.MessageInspectors.Add(new PelvovanClientMessageInspector(_connectionId, _srsId));
         clientRuntime.MessageInspectors.Add(new PelvovanServerIdentityMessageInspector(_connectionId));

         //add client correlation, on send (server calling the client)
         clientRuntime.CallbackDispatchRuntime.MessageInspectors.Add(new PelvovanDispatchMessageInspector(_connectionId, _srsId));
         clientRuntime.CallbackDispatchRuntime.MessageInspectors.Add(new PelvovanServerIdentityMessageInspector(_connectionId));

         //add message inspectors for operation timers
         foreach (var operation in endpoint.Contract.Operations)
         {
            if (operation.Behaviors.Find<PelvovanOperationBehavior>() == null)
               operation.Behaviors.Add(new PelvovanOperationBehavior());
         }
      }
   }
}
