namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The connection state of a recognizer.
    /// </summary>
    public enum RecognizerConnectionState
    {
        Idle,
        NotConnected,
        Connected,
        Reconnecting
    }
}
