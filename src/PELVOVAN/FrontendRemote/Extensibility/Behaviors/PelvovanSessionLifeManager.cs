/*
 * Logs a debug line before and after each operation invocation and does nothing else. The object
 * returned by BeforeInvoke is passed back by WCF as correlationState to AfterInvoke, so the logged
 * value is just an empty object.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.FrontendRemote.Extensibility.Behaviors
{
   internal class PelvovanSessionLifeManager : ICallContextInitializer
   {
      public void AfterInvoke(object correlationState)
      {
         PELVOVANContainer.CurrentLog.Debug($"PELVOVAN Session Life Manager AfterInvoke for Correlation State: {correlationState}");
      }

      public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
      {
         PELVOVANContainer.CurrentLog.Debug($"PELVOVAN Session Life Manager BeforeInvoke for message: {message}");
         return new object();
      }
   }
}
