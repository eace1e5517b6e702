using System;
using System.Windows.Threading;

namespace PELVOVAN.Samples.ReportingDemo.Helpers
{
    /// <summary>
    /// Enables invoking on the control. At shutdown, it's necessary to cancel
    /// invoking since the WPF application might be terminated by a button press
    /// that triggers a RecognitionStop()
    /// </summary>
    public static class WPFControlThreadingExtensions
    {
        /// <summary>
        /// The two flags are process-wide and never reset, so once any dispatcher starts shutting
        /// down, every later call of the matching overload is skipped for all controls.
        /// </summary>
        private static bool isInShutdownFunc, isInShutdownAction;
        /// <summary>
        /// Invokes the specified operation on the dispatcher thread
        /// </summary>
        /// <param name="control">control that the operation is invoked on</param>
        /// <param name="operation">operation to be invoked</param>
        public static void InvokeIfRequired(this DispatcherObject control, System.Action operation)
        {
            // Removing before adding keeps exactly one subscription per dispatcher however often
            // this is called.
            control.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted_Action;
            control.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted_Action;
            // After shutdown has begun the operation is dropped silently, so callers get no signal
            // that it did not run.
            if (isInShutdownAction) return;
            if (control.Dispatcher.CheckAccess())
            {   // the user code is already running in the appropriate thread, 
                // hence we call the method directly
                operation.Invoke();
            }
            else
            {   // InvokationRequired
                // Dispatcher.Invoke blocks the calling thread until the UI thread has run the
                // operation.
                control.Dispatcher.Invoke(DispatcherPriority.Normal, operation);
            }
        }

        /// <summary>
        /// Invokes the specified operation on the dispatcher thread
        /// </summary>
        /// <param name="control">control that the operation is invoked on</param>
        /// <param name="operation">operation to be invoked</param>
        public static object InvokeIfRequired(this DispatcherObject control, System.Func<object> operation)
        {
            control.Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted_Func;
            control.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted_Func;
            // Returns null instead of a result once shutdown began, so callers must accept null.
            if (isInShutdownFunc) return null; 
            if (control.Dispatcher.CheckAccess())
            {   // the user code is already running in the appropriate thread, 
                // hence we call the method directly
                return operation.Invoke();
            }
            else
            {   // InvokationRequired
                // Blocks until the UI thread returns the operation's result.
                return control.Dispatcher.Invoke(DispatcherPriority.Normal, operation);
            }
        }

        private static void Dispatcher_ShutdownStarted_Action(object sender, EventArgs e)
        {
            isInShutdownAction = true;
        }

        private static void Dispatcher_ShutdownStarted_Func(object sender, EventArgs e)
        {
            isInShutdownFunc = true;
        }
    }
}
