using System.ServiceModel.Description;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Reporting.FrontendRemote
{
  /// <summary>
  /// PELVOVAN ServiceThrottlingBehavior
  /// </summary>
  internal static class PELVOVANServiceThrottlingBehavior
  {
    /// <summary>
    /// PELVOVAN ServiceThrottlingBehavior
    /// ... this will limit the number of concurrent calls ...
    /// </summary>
    /// <remarks>
    /// ... the default service throttling settings for a service are: ...
    /// 1) MaxConcurrentCalls to 16
    /// 2) MaxConcurrentInstances to 26
    /// 3) MaxConcurrentSessions to 10.
    /// </remarks>
    public static ServiceThrottlingBehavior ServiceThrottlingBehavior
    {
      get
      {
        ServiceThrottlingBehavior serviceThrottlingBehavior = new ServiceThrottlingBehavior();
        // Calls and sessions are set far above the defaults listed above so throttling does not
        // cap concurrent recognizer sessions.
        serviceThrottlingBehavior.MaxConcurrentCalls = 10000;
        serviceThrottlingBehavior.MaxConcurrentSessions = 10000;
        // Instances are sized to cover both limits at once, giving 10000 + 10000 = 20000.
        serviceThrottlingBehavior.MaxConcurrentInstances = serviceThrottlingBehavior.MaxConcurrentCalls + serviceThrottlingBehavior.MaxConcurrentSessions;

        // The chosen limits are logged each time the property is read, and each read returns a new
        // behavior object.
        PELVOVANContainer.CurrentLog.Info(string.Format(Resources.PELVOVANServiceThrottlingMaxInfo,
          serviceThrottlingBehavior.MaxConcurrentCalls,
          serviceThrottlingBehavior.MaxConcurrentSessions,
          serviceThrottlingBehavior.MaxConcurrentInstances));

        return serviceThrottlingBehavior;
      }
    }
  }
}
