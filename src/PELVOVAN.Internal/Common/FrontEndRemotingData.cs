/*
 * Defines the two data contracts for the ends of a remote frontend link, each carried as a message
 * header named by its HeaderName. The client contract reports machine name, process name, id and
 * path, a per-instance id, and its protocol, audio and timeout settings. The server contract
 * reports machine name and a local IPv4 address. Most values are read from the environment on
 * first access and kept in fields, and their setters let deserialized values replace them. The
 * server side also has static helpers for network availability and the host's address list, which
 * GetLocalIpAddress relies on.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Uses the same contract name and namespace as FrontendRemoteServerData; only the header name
    /// constants differ between the two.
    /// </summary>
    [DataContract(Namespace = "http://brivarel.example/2020-08-06/FrontendRemote", Name = "FrontendRemote")]
    class FrontendRemoteClientData
    {
        /// <summary>The message header that carries this data, in the contract's namespace.</summary>
        public const string HeaderName = "FrontendRemoteClientData";
        public const string HeaderNamespace = "http://brivarel.example/2020-08-06/FrontendRemote";

        string instancePrivateId;
        string machineName;
        string processName;
        string processId;
        string processFullPath;

        public FrontendRemoteClientData(Guid clientId)
        {
            // Guid.ToString gives the hyphenated form of 32 hex digits grouped 8-4-4-4-12.
            this.instancePrivateId = clientId.ToString();
        }
        /// <summary>
        /// Specifies the name of the machine
        /// </summary>
        [DataMember]
        public string MachineName
        {
            get
            {
                // Null and empty both trigger the lookup, so assigning an empty string makes the
                // next read report the local machine name again.
                if (String.IsNullOrEmpty(machineName))
                {
                    this.machineName = Environment.MachineName;
                }
                return machineName;
            }
            set
            {
                machineName = value;
            }
        }

        /// <summary>
        /// Specifies the name of the process
        /// </summary>
        [DataMember]
        public string ProcessName
        {
            // Reading any lazily filled process property touches PELVOVANContainer.ProcessInfo, which
            // runs its static constructor on first use.
            get
            {
                if (String.IsNullOrEmpty(processName))
                {
                    this.processName = PELVOVANContainer.ProcessInfo.MainModule.ModuleName;
                }
                return processName;
            }
            set
            {
                processName = value;
            }
        }

        /// <summary>
        /// Specifies the id of the process
        /// </summary>
        [DataMember]
        public string ProcessId
        {
            get
            {
                if (String.IsNullOrEmpty(processId))
                {
                    this.processId = PELVOVANContainer.ProcessInfo.ProcessId.ToString();
                }
                return processId;
            }
            set
            {
                processId = value;
            }
        }

        /// <summary>
        /// Specifies the complete path of the process
        /// </summary>
        [DataMember]
        public string ProcessFullPath
        {
            get
            {
                if (String.IsNullOrEmpty(processFullPath))
                {
                    this.processFullPath = PELVOVANContainer.ProcessInfo.MainModule.FileName;
                }
                return processFullPath;
            }
            set
            {
                processFullPath = value;
            }
        }

        [DataMember]
        public string InstancePrivateId
        {
            get { return instancePrivateId; }
            set { instancePrivateId = value; }
        }

        [DataMember]
        public string ProtocolSettings
        {
            // The empty setter only satisfies the serializer. An incoming value is dropped, and
            // every read rebuilds the text from this process's current settings; for example, mode
            // X and strategy Y give "X_Y".
            get { return String.Concat(FrontendRemoteClient.WcfReliableSessionMode, "_", FrontendRemoteClient.WcfMessageSequencingStrategy); }
            set { }
        }

        [DataMember]
        public string AudioCompressionSettings
        {
            get { return Configuration.Core.UseSpeex.ToString(); }
            set { }
        }

        [DataMember]
        public string BindingTimeoutsSettings
        {
            // Like the two members above, this is computed on each read from local settings.
            get { return FrontendRemoteClient.FERTimeoutSettingSec.ToString(); }
            set { }
        }
    }

    [DataContract(Namespace = "http://brivarel.example/2020-08-06/FrontendRemote", Name = "FrontendRemote")]
    class FrontendRemoteServerData
    {
        /// <summary>The message header that carries this data, in the contract's namespace.</summary>
        public const string HeaderName = "FrontendRemoteServerData";
        /// <summary>
        /// Reuses the client's namespace constant so both headers always share one namespace.
        /// </summary>
        public const string HeaderNamespace = FrontendRemoteClientData.HeaderNamespace;

        private string instancePrivateId;
        private string machineName;
        private string localIpAddress;
        /// <summary>
        /// This static cache is shared by every instance; null means availability has not been
        /// determined yet.
        /// </summary>
        static System.Nullable<bool> isNetworkAvailable = null;
        static IPAddress[] ipAddressList = null;

        public FrontendRemoteServerData(Guid clientId)
        {
            this.instancePrivateId = clientId.ToString();
        }

        public static bool IsNetworkAvailable
        {
            get
            {
                if (isNetworkAvailable.HasValue == true)
                {
                    return isNetworkAvailable.Value;
                }
                try
                {
                    // Only a successful check is cached. If the check throws, false is returned
                    // without caching, so the next read tries again.
                    isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
                    return isNetworkAvailable.Value;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static IPAddress[] IpAddressList
        {
            get
            {
                if (ipAddressList != null)
                {
                    return ipAddressList;
                }
                try
                {
                    // Resolves this machine's own host name through DNS; any failure yields null
                    // rather than an exception.
                    IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                    return host.AddressList;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Specifies the name of the machine
        /// </summary>
        [DataMember]
        public string MachineName
        {
            get
            {
                if (String.IsNullOrEmpty(machineName))
                {
                    this.machineName = Environment.MachineName;
                }
                return machineName;
            }
            set
            {
                machineName = value;
            }
        }

        [DataMember]
        public string LocalIpAddress
        {
            get
            {
                if (String.IsNullOrEmpty(localIpAddress))
                {
                    IPAddress address = GetLocalIpAddress();
                    // When no address is found the field stays null, so each later read repeats
                    // the lookup.
                    this.localIpAddress = address != null ? address.ToString() : null;
                }
                return localIpAddress;
            }
            set
            {
                localIpAddress = value;
            }
        }

        private IPAddress GetLocalIpAddress()
        {
            // Without a network there is nothing to look up, so null is returned before DNS is
            // touched.
            if (IsNetworkAvailable == false)
            {
                return null;
            }
            try
            {
                // Send socket cannot be bound to IPAddresses of type IPv6
                if (IpAddressList != null)
                {
                    // Picks the first IPv4 entry in the order DNS returned them; the result is
                    // null if the list holds only IPv6 addresses.
                    return IpAddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                }
            }
            catch
            {
                return null;
            }
            return null;
        }
    }
}
