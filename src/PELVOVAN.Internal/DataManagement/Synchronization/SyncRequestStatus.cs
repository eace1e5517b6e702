namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// The state of a synchronization job, as ISyncManager.WaitJob reports it.
    /// </summary>
    internal enum SyncRequestStatus
    {
        /// <summary>The job id was never handed out.</summary>
        Unknown,
        /// <summary>The job has finished; its result can be read.</summary>
        Finished
    }
}
