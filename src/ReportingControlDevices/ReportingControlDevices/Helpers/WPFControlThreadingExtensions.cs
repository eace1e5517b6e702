using System;
using System.Windows.Threading;

namespace ReportingControlDevices.Helpers
{
    public static class WPFControlThreadingExtensions
    {
        /// <summary>
        /// Invokes the requested operation on the UI thread, if required.
        /// </summary>
        /// <param name="control">The control that wants to invoke the operation.</param>
        /// <param name="operation">The operation to invoke.</param>
        public static void InvokeIfRequired(this DispatcherObject control, Action operation)
        {
            if (control.Dispatcher.CheckAccess())
            {
                operation();
            }
            else
            {
                // Dispatcher.Invoke is synchronous, so calling it from a thread the dispatcher is
                // itself waiting on would deadlock.
                control.Dispatcher.Invoke(DispatcherPriority.Normal, operation);
            }
        }
        
        /// <summary>
        /// Invokes the requested operation on the UI thread, if required.
        /// </summary>
        /// <param name="control">The control that wants to invoke the operation.</param>
        /// <param name="operation">The operation to invoke.</param>
        /// <returns>the value that was executed by the operation.</returns>
        public static object InvokeIfRequired(this DispatcherObject control, Func<object> operation)
        {
            return control.Dispatcher.CheckAccess()
                                     ? operation()
                                     : control.Dispatcher.Invoke(DispatcherPriority.Normal, operation);
        }
    }
}
