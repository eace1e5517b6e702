/*
 * Makes a named Windows semaphore with a count of one act as a machine-wide lock shared by every
 * process that uses the same source name. The constructor first opens the semaphore, or creates it
 * if it does not exist, then blocks until it takes the single slot; Dispose gives the slot back
 * and closes the handle. Two fields carry the shared state: the handle, and a grab time that stays
 * at DateTime.MinValue until the wait succeeds, so release happens only for an instance that
 * really holds the slot. Callers must dispose each instance, usually with a using block, or other
 * holders stay blocked.
 */
namespace PELVOVAN.Internal.Common
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using Exceptions;
    using Utils;

    /// <summary>
    /// Holding an instance means holding the slot, so the lock is held for exactly the lifetime
    /// between construction and Dispose.
    /// </summary>
    internal sealed class CustomSemaphore : IDisposable
    {
        /// <summary>
        /// The Global\ prefix puts the name in the machine-wide kernel namespace, so processes in
        /// other user sessions reach the same object.
        /// </summary>
        public static readonly string GlobalSemaphorePrefix = @"Global\GS_PELVOVAN_";

        private string semaphoreSource;

        private string globalSemaphoreNme;

        private Semaphore semaphore;

        /// <summary>
        /// MinValue means the slot was never taken; dispose checks this before calling Release.
        /// </summary>
        private DateTime semaphoreGrabTime = DateTime.MinValue;

        public CustomSemaphore(string sourceName, string description)
        {
            try
            {
                semaphoreSource = description;
                globalSemaphoreNme = GetGlobalSemaphoreName(sourceName);
                getSemaphore();
                grabSemaphore();
            }
            catch (Exception ex)
            {
                // If construction fails after the wait succeeded, this releases the slot; if it
                // fails earlier, the grab time is still MinValue and only the handle is closed.
                this.Dispose();
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, ex);
            }
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; it
        /// still frees the slot and then reports the missed disposal.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~CustomSemaphore()
        {
            this.Dispose();
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }

        /// <summary>
        /// For example, the source name "Indexer" gives Global\GS_PELVOVAN_Indexer, and every
        /// process passing "Indexer" contends for the same slot.
        /// </summary>
        public static string GetGlobalSemaphoreName(string sourceName)
        {
            return GlobalSemaphorePrefix + sourceName;
        }

        /// <summary>
        /// Repeated calls are harmless, because dispose sets the handle to null and later calls
        /// skip the release.
        /// </summary>
        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return string.Format(@"{{CustomSemaphore '{0}' '{1}'}}", globalSemaphoreNme, semaphoreSource);
        }

        private void getSemaphore()
        {
            semaphore = null;

            try
            {
                semaphore = Semaphore.OpenExisting(globalSemaphoreNme, SemaphoreRights.FullControl);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // This is fine, we just create it.
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new PELVOVANInternalErrorException(
                    string.Format(@"Failed to open an existing semaphore with name '{0}'.", globalSemaphoreNme),
                    ex,
                    true);
            }
            catch (Exception ex)
            {
                throw new PELVOVANInternalErrorException(
                    string.Format(@"Failed to open an existing semaphore with name '{0}'.", globalSemaphoreNme),
                    ex,
                    true);
            }

            PELVOVANContainer.CurrentLog.LogDetailsDebugFormat(CommonConstants.ObjectLifecycleLogArea, @"Getting global semaphore: '{0}'.", globalSemaphoreNme);
            // The named constructor opens the existing object if another process created it after
            // OpenExisting failed, so this race still ends with one shared semaphore.
            if (semaphore == null)
            {
                try
                {
                    // The access rule gives Everyone full control, so processes running under
                    // other accounts can open the semaphore created here.
                    var workerSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    var security = new SemaphoreSecurity();
                    var accessRule = new SemaphoreAccessRule(workerSid, SemaphoreRights.FullControl, AccessControlType.Allow);
                    security.AddAccessRule(accessRule);
                    bool createdNew;
                    // The initial and maximum counts are both 1, which lets only one holder in at
                    // a time.
                    semaphore = new Semaphore(1, 1, globalSemaphoreNme, out createdNew, security);
                }
                catch (Exception ex)
                {
                    throw new PELVOVANInternalErrorException(string.Format(@"Failed to create a new semaphore with name '{0}'.", globalSemaphoreNme), ex, true);
                }

                PELVOVANContainer.CurrentLog.LogDetailsDebugFormat(CommonConstants.ObjectLifecycleLogArea, @"Creating global semaphore: '{0}'.", globalSemaphoreNme);
            }
        }

        private void grabSemaphore()
        {
            try
            {
                try
                {
                    waitSemaphore(string.Format(@"(timedout_semaphore @'{0}')", globalSemaphoreNme));
                }
                catch (AbandonedMutexException ex)
                {
                    PELVOVANContainer.CurrentLog.LogDetailsInfoFormat(CommonConstants.ObjectLifecycleLogArea, @"Caught abandoned mutex exception: '{0}' - '{1}' - '{2}'.", globalSemaphoreNme, ex.Source, ex);

                    if (ex.Mutex != null)
                    {
                        ex.Mutex.ReleaseMutex();
                        waitSemaphore(string.Format(@"(abandoned_semaphore @'{0}')", globalSemaphoreNme));
                    }

                    PELVOVANContainer.CurrentLog.LogDetailsInfoFormat(CommonConstants.ObjectLifecycleLogArea, @"Abandonded mutex exception: re-taken semaphore: '{0}'.", globalSemaphoreNme);
                }

                // The grab time is set only after a wait succeeds, which marks the slot as owned
                // for dispose.
                semaphoreGrabTime = DateTime.UtcNow;
                PELVOVANContainer.CurrentLog.LogDetailsDebugFormat(CommonConstants.ObjectLifecycleLogArea, @"Grabbed global semaphore: '{0}'.", globalSemaphoreNme);
            }
            catch (Exception ex)
            {
                // Try and get the mutex handles to see who is holding onto the semaphore file.
                Handles.GetMutexOrFileRelatedProcessesUsingHandleExe(globalSemaphoreNme, null, null);
                PELVOVANContainer.CurrentLog.DebugFormat(@"Exception encounterd while attempting to grab '{0}'. Aborting wait operation to avoid potential dead-lock and opening of Handle.exe window", globalSemaphoreNme);
                throw new PELVOVANInternalErrorException(string.Format(@"Failed to grab a global semaphore with name '{0}'.", globalSemaphoreNme), ex, true);
            }
        }

        private void waitSemaphore(string operation)
        {
            if (!semaphore.WaitOne())
            {
                // Resetting the semaphore so we free up the semaphore for the next user.
                this.Dispose();

                // Throwing an exception to show that the semaphore has timed out. Timeout at this point indicates a very high load on current machine, or bug which caused the timeout
                throw new PELVOVANInternalErrorException(operation);
            }
        }

        /// <summary>
        /// Release returns the count from before the call; with a maximum of 1, a correct release
        /// always sees 0, and any other value raises an error.
        /// </summary>
        private void dispose(bool isManaged)
        {
            PELVOVANContainer.CurrentLog.LogDetailsInfoFormat(CommonConstants.ObjectLifecycleLogArea, @"Release global semaphore: '{0}'.", globalSemaphoreNme);
            if (semaphore != null)
            {
                if (semaphoreGrabTime != DateTime.MinValue)
                {
                    try
                    {
                        var previousCount = semaphore.Release();
                        if (previousCount != 0)
                        {
                            throw new PELVOVANInternalErrorException(string.Format(@"Released semaphore '{1}' with a previous count of: '{0}'.", previousCount, globalSemaphoreNme));
                        }

                        var releaseTime = DateTime.UtcNow;
                        PELVOVANContainer.CurrentLog.LogDetailsDebugFormat(CommonConstants.ObjectLifecycleLogArea, @"Released global semaphore '{0}' with duration '{1}'. TimeStamp '{2}' - '{3}'", globalSemaphoreNme, releaseTime - semaphoreGrabTime, semaphoreGrabTime, releaseTime);
                    }
                    /* If the semaphore has been released too many times, this could could indicate
                     * that the dispose action is being called twice, or the instantiation has been wrong somewhere
                     * the semaphore has been released from. Do not change this exception catch to a general exception
                     * catch as we want to know which errors may have happened during the solution, to catch any
                     * unforseen problems. */
                    catch (ApplicationException applicationException)
                    {
                        throw new PELVOVANInternalErrorException(string.Format(@"Failed releasing a semaphore. Sempahore was not created as expected (ApplicationException) for: '{0}'", globalSemaphoreNme), applicationException, true);
                    }
                }

                // The handle is closed even when no slot was taken, so a failed construction does
                // not leave the handle open.
                semaphore.Dispose();
                semaphore = null;
            }
        }
    }
}
