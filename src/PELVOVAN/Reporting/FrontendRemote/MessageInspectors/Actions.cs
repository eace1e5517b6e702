namespace PELVOVAN.Reporting.FrontendRemote.MessageInspectors
{
    /// <summary>
    /// Operation names (parts of IRemoteRecognizer actions) the sequencing counts apart: audio has
    /// its own counter, the keep-alive round trip none.
    /// </summary>
    internal static class Actions
    {
        public const string AudioArrived = "AppendAudio";

        public const string KeepAlive = "RoundtripSynchronous";
    }
}
