/*
 * Reads the frontend remote client settings once, in the static constructor, and keeps them in
 * private static fields that read-only properties return. Each value is fetched from
 * ConfigFramework by a GUID, and that GUID must match the one in the PelvovanSetting attribute on
 * the matching property, which supplies the key, section and default. Two reconnection values are
 * not read from configuration at all. With no setters, every value stays fixed once the class has
 * been touched.
 */
using System;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Defines Frontend remote client settings.
    /// </summary>
    internal static class FrontendRemoteClient
    {
        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="FrontendRemoteClient"/> class.
        /// </summary>
        static FrontendRemoteClient()
        {
            // The URL is stored exactly as read; nothing here parses or checks it, so a malformed
            // value only fails where the connection is built.
            ferServerUrl = ConfigFramework.GetString(new Guid("54651ce2-5b2d-4102-b48c-30fb367cfa8e"));
            // Kept as a plain integer with no range check, so values other than the documented 0,
            // 1 and 2 reach callers unchanged.
            wcfReliableSessionMode = ConfigFramework.GetInt32(new Guid("1f88024f-6d29-4fca-bb88-067ba4345032"));
            // The GUIDs for this and the next two settings differ only in their last digit, so a
            // mismatch with the attribute is easy to miss. The string is not checked against the
            // documented Single or Multiple names.
            wcfMessageSequencingStrategy = ConfigFramework.GetString(new Guid("1f88024f-6d29-4fca-bb88-067ba4345033"));

            // Not clamped, so zero, which the attribute describes as turning keep-alive pings off,
            // and negative numbers both pass straight through.
            ferKeepAliveIntervalMs = ConfigFramework.GetInt32(new Guid("1f88024f-6d29-4fca-bb88-067ba4345034"));
            // This value belongs to the PELVOVAN.FrontendRemoteClient.Test section, not to the
            // main client section.
            ferTimeoutSettingSec = ConfigFramework.GetInt32(new Guid("1f88024f-6d29-4fca-bb88-067ba4345035"));

            // Both reconnection values are fixed at -1 and have no config key, so nothing in the
            // ini can change what callers see here.
            reconnectionAttemptTimeoutMs = -1;
            reconnectionAttemptIntervalMs = -1;

            // The attribute's default is an empty string.
            ferSalt = ConfigFramework.GetString(new Guid("E7834678-1C2E-43EC-9217-6A3E2B12D46E"));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the URL of the frontend remote service.
        /// </summary>
        /// <value>
        /// The URL of the frontend remote service.
        /// <para>Syntax: protocol://URL:port/RcgServer
        /// </para>
        /// </value>
        [PelvovanSetting(
            "54651ce2-5b2d-4102-b48c-30fb367cfa8e",
            Key = "FerServerUrl",
            Section = "PELVOVAN.FrontendRemoteClient",
            DefaultValue = "net.tcp://localhost:8086/RcgServer",
            Description = "Specifies the URL of the frontend remote service (syntax: <protocol>://<URL>:<port>/RcgServer). Example1: net.tcp://localhost:8086/RcgServer, Example2: net.tcp://RSDKHIDEOUT.NET.ROBINHOOD1:8086/RcgServer")
        ]
        public static string FerServerUrl
        {
            get
            {
                return ferServerUrl;
            }
        }

        /// <summary>
        /// Gets the WcfReliableSessionMode of the frontend remote service
        /// </summary>
        /// <value>
        /// The WcfReliableSessionMode of the frontend remote service. Possible values: 0|1|2; default:0
        /// (disabled); msg-delivery-failure not-detected; msg-order-mismatch not-detected
        /// 1 (enabled); msg-delivery-failure detected; msg-order-mismatch not-detected
        /// 2 (ordered); msg-delivery-failure detected; msg-order-mismatch detected
        /// </value>
        [PelvovanSetting(
            "1f88024f-6d29-4fca-bb88-067ba4345032",
            Key = "WcfReliableSessionMode",
            Section = "PELVOVAN.FrontendRemoteClient",
            DefaultValue = "0",
            Description = "Gets the WcfReliableSessionMode of the frontend remote service, Possible values: 0|1|2; default:0 (disabled); msg-delivery-failure not-detected; msg-order-mismatch not-detected, 1 (enabled); msg-delivery-failure detected; msg-order-mismatch not-detected, 2 (ordered); msg-delivery-failure detected; msg-order-mismatch detected")]
        public static int WcfReliableSessionMode
        {
            get
            {
                return wcfReliableSessionMode;
            }
        }

        /// <summary>
        /// Gets the WcfMessageSequencingStrategy of the frontend remote service
        /// </summary>
        /// <value>
        /// The WcfMessageSequencingStrategy of the frontend remote service. Possible values: Single|Multiple; default:Multiple
        /// </value>
        [PelvovanSetting(
            "1f88024f-6d29-4fca-bb88-067ba4345033",
            Key = "WcfMessageSequencingStrategy",
            Section = "PELVOVAN.FrontendRemoteClient",
            DefaultValue = "Multiple",
            Description = "Gets the WcfMessageSequencingStrategy of the frontend remote service, Possible values: Single|Multiple; default:Multiple",
            Volatile = true)]
        public static string WcfMessageSequencingStrategy
        {
            get
            {
                return wcfMessageSequencingStrategy;
            }
        }

        /// <summary>
        /// This property has no XML summary; its unit, milliseconds, and the zero case are stated
        /// only in the attribute description.
        /// </summary>
        [PelvovanSetting(
            "1f88024f-6d29-4fca-bb88-067ba4345034",
            Key = "FERKeepAliveIntervalMs",
            Section = "PELVOVAN.FrontendRemoteClient",
            DefaultValue = "20000",
            Description = "Gets the  interval (in milliseconds) in which FER-a clients send (keep-alive) pings to the FER-a server; disabled if set to zero - i.e. no ping-messages will be sent in this case. This assures that clients are never disconnecting from the FER-a server; if disabled clients would disconnect after 10min of idle time; if run in Azure even after 4min.")]
        public static int FERKeepAliveIntervalMs
        {
            get
            {
                return ferKeepAliveIntervalMs;
            }
        }

        /// <summary>
        /// The Section differs from the rest of the class, so this key must be placed under the
        /// Test section in the ini to take effect.
        /// </summary>
        [PelvovanSetting(
            "1f88024f-6d29-4fca-bb88-067ba4345035",
            Key = "FERTimeoutSettingSec",
            Section = "PELVOVAN.FrontendRemoteClient.Test",
            DefaultValue = "600",
            Description = "Allows Brivarel internal testing of FER/WCF bindings/communication. This is the interval in seconds a connection can remain inactive.   600s (default): default PELVOVAN/WCF value.   20s: shorter timeouts.     2s: extremely short timeouts.")]
        public static int FERTimeoutSettingSec
        {
            get
            {
                return ferTimeoutSettingSec;
            }
        }

        /// <summary>
        /// This property has no PelvovanSetting attribute, so it is not bound to any configuration
        /// key and always returns the constructor's -1.
        /// </summary>
        public static int ReconnectionAttemptTimeoutMs
        {
            get
            {
                return reconnectionAttemptTimeoutMs;
            }
        }

        /// <summary>
        /// Like ReconnectionAttemptTimeoutMs, this has no setting attribute and always returns -1.
        /// </summary>
        public static int ReconnectionAttemptIntervalMs
        {
            get
            {
                return reconnectionAttemptIntervalMs;
            }
        }

        /// <summary>
        /// The attribute description says this value is joined onto the default FER communication
        /// key, so client and server presumably need matching values to communicate.
        /// </summary>
        [PelvovanSetting(
            "E7834678-1C2E-43EC-9217-6A3E2B12D46E",
            Key = "FERSalt",
            Section = "PELVOVAN.FrontendRemoteClient",
            DefaultValue = "",
            Description = "Specifies the additional key what the code concatenate to the default FER communication key.")]
        public static string FERSalt
        {
            get
            {
                return ferSalt;
            }
        }

        #endregion
        #region Fields

        /// <summary>
        /// See <see cref="FerServerUrl"/>
        /// </summary>
        private static string ferServerUrl;

        /// <summary>
        /// See <see cref="WcfReliableSessionMode"/>
        /// </summary>
        private static int wcfReliableSessionMode;

        /// <summary>
        /// See <see cref="WcfMessageSequencingStrategy"/>
        /// </summary>
        private static string wcfMessageSequencingStrategy;

        /// <summary>
        /// These fields have no doc comments; the static constructor is the only code here that
        /// assigns them.
        /// </summary>
        private static int ferKeepAliveIntervalMs;
        private static int ferTimeoutSettingSec;
        private static int reconnectionAttemptTimeoutMs;
        private static int reconnectionAttemptIntervalMs;

        /// <summary>
        /// See <see cref="FERSalt"/>.
        /// </summary>
        private static string ferSalt;

        #endregion
    }
}
