namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// The synchronization jobs of the data provisioning server, reached over remoting
    /// (SyncFactory.GetRemoteScheduler).
    /// </summary>
    internal interface ISyncRemotingScheduler : ISyncManager
    {
    }
}
