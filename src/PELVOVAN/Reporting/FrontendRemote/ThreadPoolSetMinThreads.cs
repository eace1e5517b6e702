using System;
using System.Threading;

namespace PELVOVAN.Reporting.FrontendRemote
{
  public static class ThreadPoolSetMinThreads
  {
    /// <summary>
    /// ThreadPool.SetMinThreads() allows us to increase the number of underlying threads from the default of 25
    /// </summary>
    public static void SetMinThreads()
    {
      // Worker threads get twice the processor count, e.g. 16 on an 8-core machine, and I/O
      // completion threads get 16.
      ThreadPool.SetMinThreads(Environment.ProcessorCount * 2, 16);
    }
  }
}
