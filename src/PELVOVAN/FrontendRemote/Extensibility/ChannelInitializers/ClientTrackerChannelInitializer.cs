using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Threading;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.FrontendRemote.Extensibility.ChannelInitializers
{
   /// <summary>
   /// This class is used to track channel faulting events and the client count.  It plugs into the WCF stack
   /// using the IChannelInitializer interface. This is used to accurately track the connections
   /// of subscribers and if the frontend remote client still has an active connection.
   /// </summary>
   internal class ClientTrackerChannelInitializer : IChannelInitializer
   {
      /// <summary>
      /// Static, so the count is shared by every initializer instance and counts all channels in
      /// the process.
      /// </summary>
      private static readonly object _padLock = new object();
      private static int _connectionCount = 0;

      /// <summary>
      /// Callback for when a client opens a new channel.
      /// </summary>
      /// <param name="client"> the channel to track</param>
      public void Initialize(IClientChannel client)
      {
         // The lock keeps each count change and its log line together, so log entries show counts
         // in the order they changed.
         lock(_padLock)
         {
            Interlocked.Increment(ref _connectionCount);
            PELVOVANContainer.CurrentLog.Debug($"Attempting to establish connection to client id {client.SessionId}, total open connections: {_connectionCount}");

            //add faulting and closing event
            client.Closed += OnChannelClosed;
            // Closed and Faulted share one handler, so each event that fires for a channel lowers
            // the count once.
            client.Faulted += OnChannelClosed;
         }
      }

      private static void OnChannelClosed(object sender, EventArgs e)
      {
         lock (_padLock)
         {
            Interlocked.Decrement(ref _connectionCount);
            PELVOVANContainer.CurrentLog.Debug($"Closing connection to client id {((IClientChannel)sender).SessionId}, total open connections: {_connectionCount}");
         }
      }
   }
}
