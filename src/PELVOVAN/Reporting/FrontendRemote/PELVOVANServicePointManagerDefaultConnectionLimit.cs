using System.Net;

namespace PELVOVAN.Reporting.FrontendRemote
{
  /// <summary>
  /// This is only used for WCF service clients
  /// </summary>
  public static class PELVOVANServicePointManagerDefaultConnectionLimit
  {
    /// <summary>
    /// Calls the ServicePoinManager.DefaultConnectionLimit property which allows us to 
    /// change the maximum number of concurrent connections per 
    /// IP endpoint, the default is 2, but WCF service may need 16 or so.
    /// </summary>
    public static void SetDefaultConnectionLimit()
    {
      // This allows us to change the maximum number of concurrent connections per 
      // IP endpoint. The default is 2.
      ServicePointManager.DefaultConnectionLimit = 16;
    }
  }
}
