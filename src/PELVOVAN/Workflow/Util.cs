/*
 * Runs a caller's action at most twice, resynchronizing the local data cache between attempts when
 * the first attempt fails with one of the user, reporting-group, acoustic-profile or
 * reporting-group-assignment exceptions, internal or public. The action receives the attempt
 * index, 0 then 1, so it can pass a sync flag onward, as DeferredRecognition.Submit does. Other
 * failures, and any failure on the second attempt, propagate, with internal PELVOVANExceptionBase
 * errors converted to public exceptions first. The return value says whether a sync ran.
 */
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Exceptions;

namespace PELVOVAN.Workflow
{
    /// <summary>
    /// utility class for PELVOVAN.Workflow
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// if some exception which could be caused by unsynced modifications,
        /// retries after synchronizing the local cache again
        /// </summary>
        /// <returns>true if synchronized local cache</returns>
        internal static bool ReTryWithSync(Action<int> tryRunner)
        {
            // Becomes true only once SynchronizeLocalDBCache has returned without throwing.
            bool syncedLocalCache = false;

            // Example: attempt 0 throws a user-not-found exception, the cache is synced, and
            // attempt 1 runs; if that throws the same exception, triedSyncs is 1, so it propagates
            // instead of looping.
            for (int triedSyncs = 0; triedSyncs < 2; triedSyncs++)
            {
                bool syncRequired = false;

                try
                {
                    tryRunner(triedSyncs);
                }
                catch (PELVOVANExceptionBase e)
                {
                    // Only the first attempt qualifies for a retry; these four internal types are
                    // the ones treated as possibly caused by stale cached data.
                    if (triedSyncs == 0 && 
                        (e is PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANUserNotFoundException ||
                         e is PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANReportingGroupNotFoundException ||
                         e is PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANAcousticProfileNotAssignedException ||
                         e is PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANUserIsNotAssignedToReportingGroupException))
                    {
                        PELVOVANContainer.CurrentLog.Info(
                            "exception may be caused by deleting document after last Sync - synchronizing local service cache",
                            e);
                        syncRequired = true;
                    }
                    else
                    {
                        // if exception is no PELVOVAN exception, the exception is converted to PELVOVAN exception!
                        throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(e);
                    }
                }
                catch (PELVOVANException e)
                {
                    // The public counterparts follow the same rule but are rethrown unchanged when
                    // they don't qualify.
                    if (triedSyncs == 0 &&
                        (e is PELVOVANUserNotFoundException ||
                         e is PELVOVANReportingGroupNotFoundException ||
                         e is PELVOVANAcousticProfileNotAssignedException ||
                         e is PELVOVANUserIsNotAssignedToReportingGroupException))
                    {
                        PELVOVANContainer.CurrentLog.Info(
                            "exception may be caused by deleting document after last Sync - synchronizing local service cache",
                            e);
                        syncRequired = true;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception e)
                {
                    PELVOVANContainer.CurrentLog.Error("Unexpected exception in ReTryWithSync(...)", e);
                    throw;
                }

                // A successful attempt leaves syncRequired false and ends the loop, so no sync is
                // done.
                if (!syncRequired)
                {
                    break;
                }

                // The sync needs a server connection, so one is opened first if missing.
                try
                {
                    // Check connection to Application Server
                    if (!AppDataAccess.IsConnectedToServer)
                    {
                        AppDataAccess.ConnectToServer();
                    }

                    AppDataAccess.LocalDataCache.SynchronizeLocalDBCache();
                    syncedLocalCache = true;
                }
                catch (Exception e)
                {
                    // A failed sync ends the method here; the action is not run a second time.
                    PELVOVANContainer.CurrentLog.Error("got exception while trying to synchronize local cache", e);
                    // Only strict subclasses of PELVOVANExceptionBase are converted to public
                    // exceptions; all other errors are rethrown unchanged.
                    if (e.GetType().IsSubclassOf(typeof(PELVOVANExceptionBase)))
                    {
                        throw PELVOVAN.Internal.ObjectConverter.ConvertInternalExceptionToPublic(e);
                    }
                    throw;
                }
            }

            return syncedLocalCache;
        }
    }
}
