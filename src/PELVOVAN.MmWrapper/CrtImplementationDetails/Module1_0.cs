/*
 * Runs registered cleanup handlers when the application domain unloads or the process exits. The
 * static constructor creates the shared lock and then the single ModuleUninitializer, whose
 * constructor subscribes its own unload handler to both events. AddHandler pushes handlers onto
 * the underlying Stack under the shared lock, and the unload handler walks that stack under the
 * same lock, passing each handler the event's source and arguments. The file also declares a
 * serializable exception with the standard constructors.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
  internal class ModuleUninitializer : Stack
  {
    private static object @lock;
    internal static ModuleUninitializer _ModuleUninitializer;

    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
      bool flag = false;
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
        RuntimeHelpers.PrepareConstrainedRegions();
        // Monitor.Enter sets flag only once the lock is actually held, so the finally block
        // releases it only in that case.
        Monitor.Enter(ModuleUninitializer.@lock, ref flag);
        // Prepares the handler ahead of time so it can be called inside the constrained region
        // during unload.
        RuntimeHelpers.PrepareDelegate((Delegate) handler);
        this.Push((object) handler);
      }
      finally
      {
        if (flag)
          Monitor.Exit(ModuleUninitializer.@lock);
      }
    }

    [SecurityCritical]
    static ModuleUninitializer()
    {
      ModuleUninitializer.@lock = new object();

      ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
      : base()
    {
      EventHandler singletonDomainUnload_EventHandle = new EventHandler(this.SingletonDomainUnload);
      AppDomain.CurrentDomain.DomainUnload += singletonDomainUnload_EventHandle;
      AppDomain.CurrentDomain.ProcessExit += singletonDomainUnload_EventHandle;
    }

    [PrePrepareMethod]
    [SecurityCritical]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
      bool flag = false;
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
        RuntimeHelpers.PrepareConstrainedRegions();
        Monitor.Enter(ModuleUninitializer.@lock, ref flag);
        IEnumerator enumerator = this.GetEnumerator();
        try
        {
          // A Stack enumerates from the top down, so handlers run in reverse order of
          // registration: if A then B were added, B runs first.
          while (((IEnumerator)enumerator).MoveNext())
          {
            ((EventHandler) enumerator.Current).Invoke(source, arguments);
          }
        }
        finally
        {
          // The enumerator is disposed only if it implements IDisposable; otherwise nothing is
          // done.
          IDisposable disposable = ((object) enumerator) as IDisposable;
          if (disposable != null)
          {
            disposable.Dispose();
          }
        }
      }
      finally
      {
        if (flag)
          Monitor.Exit(ModuleUninitializer.@lock);
      }
    }
  }


  [Serializable]
  internal class OpenMPWithMultipleAppdomainsException : Exception
  {

    protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public OpenMPWithMultipleAppdomainsException()
      : base()
    {
    }
  }
}
