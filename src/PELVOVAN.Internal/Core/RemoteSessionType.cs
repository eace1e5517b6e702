namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The kind of remote session the process runs in.
    /// </summary>
    public enum RemoteSessionType
    {
        None,
        WTS,
        Citrix
    }
}
