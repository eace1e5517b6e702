using PELVOVAN.Internal.Core;
using PELVOVAN.ReportingInternal;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Creates a lock around access to UI elements e.g. notebooks. Optimized for 
    /// minimal locking. The Dispose-Method unlocks the UI elements. 
    /// </summary>
    public sealed class UiElementLock : System.IDisposable
    {
        // Singleton-Instance
        private static readonly object Lock = new object();
        /// <summary>
        /// The field is volatile so the unlocked null check in CreateLock sees a fully published
        /// instance.
        /// </summary>
        private static volatile UiElementLock s_LockInstance;

        private readonly UIElementController m_UiElementController;

        // contructor is private
        private UiElementLock(UIElementController controller, UiElementLockReasons reason)
        {
            m_UiElementController = controller;
            // The elements are locked in the constructor, so creating the instance and taking the
            // lock happen together.
            m_UiElementController.LockUiElements(reason);
        }

        /// <summary>Releases resources used by the lock.</summary>
        public void Dispose()
        {
            lock (Lock)
            {
                // The singleton is cleared before unlocking, so the next CreateLock builds a new
                // lock. Disposing a stale instance still unlocks through its controller.
                s_LockInstance = null;
                // free the ui elements (i.e. notebooks and dialogs)
                m_UiElementController.UnlockUiElements();
            }
        }

        /// <summary>
        /// static access functions
        /// </summary>
        /// <param name="controller">controller</param>
        /// <param name="reason">reason</param>
        /// <returns>lock</returns>
        internal static UiElementLock CreateLock(UIElementController controller, UiElementLockReasons reason)
        {
            // implementing a singleton lock object
            if (s_LockInstance == null)
            {
                lock (Lock)
                {
                    if (s_LockInstance == null)
                    {
                        s_LockInstance = new UiElementLock(controller, reason);
                    }
                }
            }

            return s_LockInstance;
        }
    }
}
