using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The custom mutex
    /// </summary>
    /// 
    internal sealed partial class CustomMutex : IDisposable
    {
        #region Fields

        /// <summary>
        /// The instance prefix.
        /// </summary>
        /// 
        private string _lockMessage;

        /// <summary>
        /// The global mutex name.
        /// </summary>
        /// 
        private string _name;

        /// <summary>
        /// The underlying mutex.
        /// </summary>
        /// 
        private Mutex _mutex;

        /// <summary>
        /// The timeout, in milliseconds.
        /// </summary>
        /// 
        private int _timeout;

        /// <summary>
        /// The time at which the mutex was locked.
        /// </summary>
        /// 
        private DateTime _timestamp = DateTime.MinValue;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMutex"/> class.
        /// </summary>
        /// 
        /// <param name="name">
        /// The mutex name.
        /// </param>
        /// 
        /// <param name="prefix">
        /// The instance prefix.
        /// </param>
        /// 
        /// <param name="timeout">
        /// The timeout, in milliseconds.
        /// </param>
        /// 
        public CustomMutex(string name, string prefix, int timeout)
        {
            try
            {
                // Only plain assignments are made here; no mutex is opened until OpenAndLock.
                this._lockMessage = prefix;
                // The Global\ prefix makes the name visible across all sessions on the machine, so
                // processes in different sessions share one lock.
                this._name = GetGlobalMutexName(name);
                this._timeout = timeout;
            }
            catch (Exception ex)
            {
                Dispose();
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, ex);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CustomMutex"/> class.
        /// </summary>
        /// 
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~CustomMutex()
        {
            this.Dispose();

            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        #endregion Constructors

        #region Public Static Properties

        /// <summary>
        /// Global prefix.
        /// </summary>
        /// 
        public static readonly string GlobalMutexPrefix = @"Global\";

        #endregion Public Static Properties

        /// <summary>
        /// The message logged when releasing the mutex fails.
        /// </summary>
        private string LogDebugMsg
        {
            get { return string.Format("Releasing the mutex '{0}' ({1}) failed.", this._name, this._lockMessage); }
        }

        #region Public Static Methods

        /// <summary>
        /// Gets the name of a global mutex.
        /// </summary>
        /// 
        /// <param name="mutexName">
        /// The mutex name.
        /// </param>
        /// 
        /// <returns>
        /// The name of a global mutex.
        /// </returns>
        /// 
        public static string GetGlobalMutexName(string mutexName)
        {
            // No check is made that the name is already prefixed, so a name that already has the
            // prefix gets it twice.
            return GlobalMutexPrefix + mutexName;
        }

        #endregion Public Static Methods

        #region Public Methods

        /// <summary>
        /// Opens mutex and lock it.
        /// </summary>
        /// 
        public void OpenAndLock()
        {
            // Each call creates or opens the mutex handle first, then waits on it; both failures
            // surface as PELVOVANInternalErrorException.
            this.InternalSetup();
            this.InternalLock();
        }

        /// <summary>
        /// Release the mutex.
        /// </summary>
        /// 
        /// <returns>
        /// True if mutex was free, else false.
        /// </returns>
        /// 
        public bool Release()
        {
            try
            {
                this.InternalRelease();
                return true;
            }
            catch (Exception ex)
            {
                // Release reports failure as false instead of throwing, so Dispose can call it
                // without raising.
                PELVOVANContainer.CurrentLog.Error(LogDebugMsg, ex);
                return false;
            }
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        /// 
        public void Dispose()
        {
            this.InternalDispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Other Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// 
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        /// 
        public override string ToString()
        {
            // Combines the global name and the caller's prefix to identify the lock in log and
            // leak messages.
            return string.Format("{0}-{1}", this._name, this._lockMessage);
        }

        /// <summary>
        /// Inits the instance.
        /// </summary>
        /// 
        private void InternalSetup()
        {
            var acquiredNew = false;

            // Cleared so that a failed open leaves no stale handle from an earlier call.
            this._mutex = null;

            try
            {
                // Attempt to acquire existing mutex,
                // fails if mutex was disposed.
                Mutex.TryOpenExisting(this._name, MutexRights.FullControl, out this._mutex);
            }
            catch (UnauthorizedAccessException ex)
            {
                // TryOpenExisting with FullControl throws here when the mutex exists but its ACL
                // denies this account.
                throw new PELVOVANInternalErrorException(string.Format(@"Unauthorized attempt to access mutex {0}", this._name), ex, true);
            }
            catch (Exception ex)
            {
                throw new PELVOVANInternalErrorException(string.Format(@"Failed to acquire an existing mutex instance {0}", this._name), ex, true);
            }

            // Null means no mutex with this name exists yet, so one is created here.
            if (this._mutex == null)
            {
                try
                {
                    // Grant access for everyone to the object
                    var securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    var mutexSecurity = new MutexSecurity();
                    var accessRule = new MutexAccessRule(securityIdentifier, MutexRights.FullControl, AccessControlType.Allow);
                    mutexSecurity.AddAccessRule(accessRule);

                    // Create a named mutex
                    this._mutex = new Mutex(false, this._name, out acquiredNew, mutexSecurity);
                }
                catch (Exception ex)
                {
                    throw new PELVOVANInternalErrorException(string.Format(@"Failed to create a new mutex instance {0}", this._name), ex, true);
                }
            }
        }

        /// <summary>
        /// Locks the mutex with a specified timeout
        /// </summary>
        /// 
        private void InternalLock()
        {
            try
            {
                try
                {
                    // Attempt to acquire object
                    this.InternalLockMutex(string.Format(@"Failed to acquire {0}", this._name));
                }
                catch (AbandonedMutexException ex)
                {
                    // The process abandoned the mutex
                    // This can occur if process fails with an unhandled exception
                    // Or if process fails to release all handles on mutex before the
                    // Foundation, cleans the abandon exception

                    // Retrieve the orphaned mutex
                    var orphanedMutex = ex.Mutex;

                    // and clean it up.
                    if (orphanedMutex != null)
                    {
                        // The mutex is already owned at this point, so it is released and then
                        // acquired again through the normal timed wait.
                        orphanedMutex.ReleaseMutex();

                        // Try to lock again.
                        this.InternalLockMutex(string.Format(@"Failed to acquire {0} after releasing abandoned", this._name));
                    }
                }

                // Timestamp
                this._timestamp = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                // Diagnostic lookup of processes holding the mutex handle, done before the failure
                // is logged and rethrown.
                Handles.GetMutexOrFileRelatedProcessesUsingHandleExe(this._name, "mtx");

                // Notify
                PELVOVANContainer.CurrentLog.Debug(string.Format("!!! Lock failure because mutex {0} is used (locked) by other process !!!", this._name));

                // Provide the real exception as inner exception
                throw new PELVOVANInternalErrorException(string.Format(@"Failed to acquire internal mutex {0}. Use handle.exe command to check referencing processes (x86) or (x64) if in 64 bit mode", this._name), ex, true);
            }
        }

        /// <summary>
        /// Locks the mutex and determines whether it was succesfully locked.
        /// </summary>
        /// 
        /// <param name="exceptionMessage">
        /// The exception message to throw in case of failure.
        /// </param>
        /// 
        private void InternalLockMutex(string exceptionMessage)
        {
            // A timeout disposes the handle before throwing, so a later OpenAndLock must set it up
            // again.
            if (!this._mutex.WaitOne(this._timeout))
            {
                this.Dispose();
                throw new PELVOVANInternalErrorException(exceptionMessage);
            }
        }

        /// <summary>
        ///  Frees mutex locked already and then closes the handle
        /// </summary>
        /// 
        private void InternalRelease()
        {
            // Releasing only when a lock was recorded avoids ReleaseMutex on a mutex this thread
            // does not own.
            if (this._mutex != null && this._timestamp != DateTime.MinValue)
            {
                try
                {
                    // ReleaseMutex must run on the thread that acquired the lock; on another
                    // thread it throws ApplicationException.
                    this._mutex.ReleaseMutex();
                    this._timestamp = DateTime.MinValue;
                }
                catch (ApplicationException ex)
                {
                    throw new PELVOVANInternalErrorException(string.Format(@"Failed to release mutex {0}", this._name), ex, true);
                }
            }
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        /// 
        /// <param name="disposing">
        /// <see langword="true" /> if only managed resources released.
        /// </param>
        /// 
        private void InternalDispose(bool disposing)
        {
            // The mutex field is the only resource, so a repeated Dispose returns here.
            if (this._mutex == null)
            {
                return;
            }

            // A held lock is released before the handle is closed, so the lock is not left
            // abandoned for other processes.
            this.Release();
            this._mutex.Dispose();
            this._mutex = null;
        }

        #endregion Other Methods
    }
}
