using System.Threading;

namespace PELVOVAN.Reporting.FrontendRemote
{
  /// <summary>
  /// ThreadPool.RegisterWaitForSingleObject workaround
  /// </summary>
  internal static class ThreadPoolTimeoutWorkaround
  {
    /// <summary>
    /// Kept in static fields so the event and its registration stay referenced for the life of the
    /// process.
    /// </summary>
    private static ManualResetEvent _keepAlive = null;
    private static RegisteredWaitHandle _handle = null;
    private static WaitOrTimerCallback _timeoutDelegate;

    /// <summary>
    /// ThreadPool.RegisterWaitForSingleObject() workaround
    /// Registering a wait handle allows the thread pool to wait on a WaitHandle object.
    /// The thread pool waits for the wait handle to become signaled or the time-out interval to elapse.
    /// 
    /// Registering a wait handle causes a thread from the thread pool to wait on the specified WaitHandle object. 
    /// A provided WaitOrTimerCallback delegate is executed by a thread pool thread when 
    /// the wait completes either because the handle became signaled or because the specified time-out interval elapsed.
    /// </summary>
    public static void DoWorkaround()
    {
      // The event is never signalled, so the registered wait only ever ends by time-out.
      _keepAlive = new ManualResetEvent(false);

      // Get the wait handle for the ManualResetEvent object.
      // A wait handle encapsulates operating system-specific objects that wait for exclusive access to shared resources.
      // Requires the unmanaged code permission.

      WaitHandle keepAliveWaitHandle = _keepAlive;

      // The delegate is created once and held statically so the callback the thread pool invokes
      // is not collected.
      if (_timeoutDelegate == null)
      {
        _timeoutDelegate = new WaitOrTimerCallback(OnTimeout);
      }

      // Calling this again replaces the stored event and handle without unregistering the previous
      // wait.
      _handle = ThreadPool.RegisterWaitForSingleObject(keepAliveWaitHandle, 
                                                       _timeoutDelegate,
                                                       null,
                                                       1000,

                                                       // When false reset the timer interval each time the wait operation completes.
                                                       // When true do not reset the time-out interval; use it once, then wait indefinitely on the handle.
                                                       false);
    }

    /// <summary>
    /// OnTimeout()
    /// </summary>
    /// <param name="state">not used</param>
    /// <param name="timedOut">not used</param>
    /// <remarks>
    /// OnTimeout() needs to stay alive.
    /// </remarks>
    private static void OnTimeout(object state, bool timedOut)
    {
    }
  }
}
