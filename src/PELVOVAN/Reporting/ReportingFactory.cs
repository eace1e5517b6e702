/*
 * Holds one process-wide Reporting instance, created lazily on the first read of the Reporting
 * property. Dispose releases it, and the next read then creates a new one. Creation and disposal
 * share the _object lock. The class also relays the bootstrapper's internal unhandled-exception
 * event to at most one external subscriber through OnUnhandledExceptionEvent.
 */
namespace PELVOVAN.Reporting
{
    using System;

    using PELVOVAN.Reporting.Interfaces;
    using PELVOVAN.Exceptions;
    using PELVOVAN.Internal.Common;

    /// <summary>The factory is used to create and dispose a reporting instance.</summary>
	public static class ReportingFactory
    {
        #region Fields

        /// <summary>The _object </summary>
        private static readonly object _object = new object();

        /// <summary>The _reporting</summary>
        private static volatile Reporting _reporting = null;

        /// <summary>UnhandledExceptionEventHandler </summary>
        private static EventHandler<UnhandledExceptionEventArgs> _unhandledExceptionEvent = null;

        #endregion

        #region Properties

        /// <summary>Gets the reporting.</summary>
        /// <value>The reporting.</value>
        public static IReporting Reporting
        {
            get
            {
                // This is double-checked locking: the volatile field lets the unlocked first check
                // see a completed instance, and the second check inside the lock stops two threads
                // that both saw null from each creating one.
                if (_reporting == null)
                {
                    lock (_object)
                    {
                        if (_reporting == null)
                        {
                            _reporting = new Reporting();
                        }
                    }
                }
                return _reporting;
            }
        }

        #endregion

        #region Events

        /// <summary>Occurs when an unhandled exception is reported.</summary>

        public static event EventHandler<UnhandledExceptionEventArgs> UnhandledExceptionEvent
        {
            add
            {
                ReportingBootstrapper.UnhandledExceptionEventInternal += OnUnhandledExceptionEvent;
                // Only one external handler is allowed; a second add while one is registered
                // throws PELVOVANNotAllowedException with WrongUsage.
                if (_unhandledExceptionEvent == null)
                {
                    _unhandledExceptionEvent += value;
                }
                else
                {
                    throw new PELVOVANNotAllowedException(NotAllowedReasons.WrongUsage);
                }
            }

            remove
            {
                if (_unhandledExceptionEvent != null)
                {
                    _unhandledExceptionEvent -= value;
                }
                // The stored handler is cleared whatever value was passed, and the relay is
                // detached, so no exceptions are forwarded until a new add.
                _unhandledExceptionEvent = null;
                ReportingBootstrapper.UnhandledExceptionEventInternal -= OnUnhandledExceptionEvent;
            }
        }

        #endregion

        /// <summary>Disposes the specified reporting.</summary>
        /// <param name="reporting">  The reporting.</param>
        public static void Dispose(IReporting reporting)
        {
            lock (_object)
            {
                // Only the instance the factory currently holds is disposed; null or any other
                // IReporting returns silently, without logging.
                if (!ReferenceEquals(reporting, _reporting) || reporting == null)
                {
                    return;
                }
                if (_reporting != null)
                {
                    _reporting.Dispose();
                    // Clearing the field lets the next Reporting read build a fresh instance.
                    _reporting = null;
                }
                PELVOVANContainer.CurrentLog.Info("Disposed ReportingFactory");
            }
        }

        /// <summary>Determines whether [is reporting instantiated].</summary>
        /// <returns></returns>
        internal static bool IsReportingInstantiated()
        {
            // Reads the volatile field without locking and never creates an instance.
            return _reporting != null;
        }

        #region Methods

        /// <summary>Called when [unhandled exception event].</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs" /> instance containing the event data.</param>
        static void OnUnhandledExceptionEvent(object sender, UnhandledExceptionEventArgs e)
        {
            // Nothing is raised when no external handler is registered.
            if (_unhandledExceptionEvent != null)
            {
                _unhandledExceptionEvent.Invoke(sender, e);
            }
        }

        #endregion
    }
}
