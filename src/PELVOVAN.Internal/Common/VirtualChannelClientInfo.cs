namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// What the client side of a virtual channel reports about itself (GETCLIENTINFO).
    /// </summary>
    public class VirtualChannelClientInfo
    {
        public string ModulePath { get; set; }

        public string Version { get; set; }

        public string ClientOsVersion { get; set; }

        public RemoteSessionType SessionType { get; set; }
    }
}
