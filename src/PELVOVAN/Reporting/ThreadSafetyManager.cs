/*
 * Makes reporting work run on one registered UI thread, which must be an STA thread with either a
 * WPF Dispatcher or a Windows Forms synchronization context. RegisterUIThread checks the calling
 * thread and then stores its managed ID. CheckConsistency compares the current thread with that ID
 * and repeats the apartment and context checks. UnregisterUIThread clears the ID and re-arms a
 * one-time log message. Each failed check throws PELVOVANThreadSafetyException. Processes whose
 * file name contains either test-runner name skip these checks.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Reporting.Exceptions;
using System.Windows.Forms;

namespace PELVOVAN.Reporting
{
    internal sealed class ThreadSafetyManager
    {
        #region Constructors

        internal ThreadSafetyManager()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Makes the "no UI thread" message appear once per registration cycle; UnregisterUIThread
        /// resets it.
        /// </summary>
        private bool isUIThreadLogged;
        /// <summary>
        /// Managed ID of the registered thread; null means no thread is registered.
        /// </summary>
        private int? uiThreadId = null;

        #endregion

        #region Internal Methods

        public void CheckConsistency()
        {
            // In test-host processes CheckConsistency returns at once and checks nothing.
            if (PELVOVANContainer.ProcessInfo.FileName.Contains("PELVOVANTestRunner") || PELVOVANContainer.ProcessInfo.FileName.Contains("vstest.executionengine") )
            {
                return;
            }
            // The TCAs call this method but the CrUnitAuthoring does not set a "UIThread". Since the TCA usage is not a supported
            // scenario I skip the call here.
            if (PELVOVANContainer.ReportingSynchronizationContext == null)
            {
                return;
            }
            var thisThread = Thread.CurrentThread;

            // With nothing registered there is no ID to compare, but the apartment and context
            // checks below still run on the calling thread.
            if (uiThreadId == null)
            {
                if (!isUIThreadLogged)
                {
                    PELVOVANContainer.CurrentLog.Info("No UI thread was registered. Not checking UI thread.");
                    isUIThreadLogged = true;
                }
            }
            else if (uiThreadId != thisThread.ManagedThreadId)
            {
                // The message appends the calling thread's name and ID.
                throw new PELVOVANThreadSafetyException("Action performed on an invalid thread. Expected thread=" + GetThreadInformation(thisThread));
            }

            CheckApartmentModel(thisThread);
            CheckSynchronizationContext(System.Threading.SynchronizationContext.Current);
        }

        internal void RegisterUIThread()
        {
            var thisThread = Thread.CurrentThread;

            // The log entry comes before the checks, so if a check throws, uiThreadId keeps its
            // previous value even though the log says the thread was registered.
            PELVOVANContainer.CurrentLog.Info(string.Format("Registered UI thread: {0}", GetThreadInformation(thisThread)));

            CheckApartmentModel(thisThread);
            if (!PELVOVANContainer.ProcessInfo.FileName.Contains("PELVOVANTestRunner") && !PELVOVANContainer.ProcessInfo.FileName.Contains("vstest.executionengine"))
            {
                CheckSynchronizationContext(System.Threading.SynchronizationContext.Current);
            }

            // Stored only after the checks pass.
            uiThreadId = thisThread.ManagedThreadId;
        }

        internal void UnregisterUIThread()
        {
            PELVOVANContainer.CurrentLog.Info("Unregister UI thread");
            uiThreadId = null;
            isUIThreadLogged = false;
        }

        /// <summary>
        /// Requires STA first. A Windows Forms context is enough on its own; otherwise
        /// Dispatcher.FromThread must find a Dispatcher that already exists for the thread, since
        /// it returns null rather than creating one.
        /// </summary>
        private static void CheckApartmentModel(Thread thisThread)
        {
            var apartmentState = Thread.CurrentThread.GetApartmentState();
            if (apartmentState != ApartmentState.STA)
            {
                var errorMessage = string.Format("UI thread must be STA thread. Current apartment state: {0}. {1}", apartmentState, GetThreadInformation(thisThread));
                throw new PELVOVANThreadSafetyException(errorMessage);
            }

            if (SynchronizationContext.Current is WindowsFormsSynchronizationContext)
            {
                return;
            }
            var uiThreadContext = Dispatcher.FromThread(thisThread);

            if (uiThreadContext == null)
            {
                throw new PELVOVANThreadSafetyException("A Dispatcher object is required for execution. " + GetThreadInformation(thisThread));
            }
        }

        private static void CheckSynchronizationContext(SynchronizationContext syncContext)
        {
            if (syncContext == null)
            {
                throw new PELVOVANThreadSafetyException("A synchronization context is required for execution.");
            }

            // Only DispatcherSynchronizationContext or WindowsFormsSynchronizationContext pass;
            // any other type, including a plain SynchronizationContext, throws with its full type
            // name.
            if (!(syncContext is DispatcherSynchronizationContext))
            {
                if (syncContext is WindowsFormsSynchronizationContext)
                {
                    return; 
                }
                var errorMessage = string.Format("Wrong synchronization context active: {0}. Expected: DispatcherSynchronizationContext.", syncContext.GetType().FullName);
                throw new PELVOVANThreadSafetyException(errorMessage);
            }
        }

        /// <summary>
        /// For example, a thread named Main with ID 1 yields "Threadname=Main, ThreadID=1."; a null
        /// thread yields the fixed NULL text.
        /// </summary>
        private static string GetThreadInformation(Thread thread)
        {
            if (thread == null)
            {
                return "Thread information: NULL.";
            }

            return string.Format("Threadname={0}, ThreadID={1}.", thread.Name, thread.ManagedThreadId);
        }

        #endregion
    }
}
