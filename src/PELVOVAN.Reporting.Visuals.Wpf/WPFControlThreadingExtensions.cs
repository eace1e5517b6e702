/*
 * Extension methods that run a delegate on a DispatcherObject's dispatcher thread. They run it
 * inline when the caller already has access, and otherwise queue it with BeginInvoke or run it
 * synchronously with Invoke at Normal priority. Each method first reads a static flag, isShutdown
 * or isInvalid, which only a ShutdownStarted handler sets, and skips the work when the flag is
 * true. Both flags are shared across all dispatchers and are never reset.
 */
using System;
using JetBrains.Annotations;
using System.Windows.Threading;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    public static class WPFControlThreadingExtensions
    {
        static WPFControlThreadingExtensions()
        {
        }
        //Method that encapsulates checking and shutting-off Dispatcher
        public static void AsyncInvokeIfRequired(this DispatcherObject control, Action operation)
        {
            control.Dispatcher.ShutdownStarted += DispatcherOnShutdownStarted;
            control.Dispatcher.ShutdownStarted -= DispatcherOnShutdownStarted;

            if (isShutdown)
                return;
            // CheckAccess is true on the dispatcher's own thread. From any other thread,
            // BeginInvoke queues the operation and returns without waiting for it.
            if (control.Dispatcher.CheckAccess())
                operation();
            else
                control.Dispatcher.BeginInvoke(operation);
        }

        //Method that encapsulates checking and shutting-off Dispatcher
        public static void InvokeIfRequired(this DispatcherObject control, [InstantHandle]Action operation)
        {
            control.Dispatcher.ShutdownStarted += DispatcherOnShutdownStarted;
            control.Dispatcher.ShutdownStarted -= DispatcherOnShutdownStarted;

            if (isShutdown)
                return;
            // Unlike the async overload, this one skips a null operation, and Invoke blocks the
            // caller until the operation has run.
            if (control.Dispatcher.CheckAccess())
                operation?.Invoke();
            else if (operation != null)
                control.Dispatcher.Invoke(DispatcherPriority.Normal, operation);
        }

        //Method that encapsulates checking and shutting-off Dispatcher
        public static object InvokeIfRequired(this DispatcherObject control, Func<object> operation)
        {
            control.Dispatcher.ShutdownStarted += DispatcherIsInvalid;
            control.Dispatcher.ShutdownStarted -= DispatcherIsInvalid;

            // This overload checks isInvalid rather than isShutdown. It returns null when that
            // flag is set, which callers can't tell apart from an operation that returned null.
            if (isInvalid)
                return null;
            if (control.Dispatcher.CheckAccess())
                return operation();
            else
                return control.Dispatcher.Invoke(DispatcherPriority.Normal, operation);
        }

        private static bool isShutdown;
        private static bool isInvalid;

        //These events are for the Disptacher.
        private static void DispatcherOnShutdownStarted(object sender, EventArgs e)
        {
            isShutdown = true;
        }

        private static void DispatcherIsInvalid(object sender, EventArgs e)
        {
            isInvalid = true;
        }

    }
}
