using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using PELVOVAN.FrontendRemote.Extensibility.ChannelInitializers;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.FrontendRemote.Extensibility.InputSessionShutdownHandlers
{
    /// <summary>
    /// This class is used to log session shutdown events.  It plugs into the WCF stack
    /// using the IInputSessionShutdown interface. The connection count itself is tracked
    /// in ClientTrackerChannelInitializer.
    /// </summary>
    internal class ClientTrackerInputSessionShutdown : IInputSessionShutdown
    {
      /// <summary>
      /// Callback for when a session was abnormally closed. This is a WCF thing.. useless in our scenario.
      /// </summary>
      /// <param name="channel">should be the session channel</param>
      public void ChannelFaulted(IDuplexContextChannel channel)
      {
         // Only logs. Changes to the connection count happen in ClientTrackerChannelInitializer.
         PELVOVANContainer.CurrentLog.Debug(
            $"Channel closed abnormally with Client {channel.SessionId}. Tracking the faulting in {nameof(ClientTrackerChannelInitializer)}");
      }

      /// <summary>
      /// Callback for when a session has been closed normally.
      /// </summary>
      /// <param name="channel">should be the session channel</param>
      public void DoneReceiving(IDuplexContextChannel channel)
      {
         // Only logs. The count is not changed here.
         PELVOVANContainer.CurrentLog.Debug(
            $"Closed normally with Client {channel.SessionId}. Tracking the faulting in {nameof(ClientTrackerChannelInitializer)}");
      }
   }
}
