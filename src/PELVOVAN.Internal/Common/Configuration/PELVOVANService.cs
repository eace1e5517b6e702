/*
 * Reads two interval settings once in the static constructor, each keyed by a Guid decoded from
 * Base64 text. Each value is raised to a minimum before it is cached, and plain getters return the
 * results.
 */
using System;
using System.Text;


    namespace PELVOVAN.Internal.Common.Configuration
    {
        internal static class PELVOVANService
        {
            private static int pelvovanNodeSurveillanceIntervalSec;
            private static int pelvovanNodeLogAliveIntervalMinutes;
            static PELVOVANService()
            {
                // Raw surveillance interval in seconds, before clamping.
                int pelvoVanNodeSurveillanceIntervalSec = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("ZThkNmQzODUtZDUxZi00Y2FhLTgzMWEtMjRiZGYzOTNmOTk4AA==")).TrimEnd('\0')));
                // Non-positive values become 1, so the interval is at least one second. For
                // example, 0 becomes 1, -5 becomes 1, and 30 stays 30.
                PELVOVANService.pelvovanNodeSurveillanceIntervalSec = ((pelvoVanNodeSurveillanceIntervalSec >= 1) ? pelvoVanNodeSurveillanceIntervalSec : 1);
                // The same local is reused to hold the second raw value, the log-alive interval in
                // minutes.
                pelvoVanNodeSurveillanceIntervalSec = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("ODNiNGU2NWItZDY5NC00M2EzLWE3Y2ItM2UyMjE4NjYyNzgwAA==")).TrimEnd('\0')));
                // Non-positive values fall back to 60 rather than 1. For example, 0 becomes 60 and
                // 15 stays 15.
                PELVOVANService.pelvovanNodeLogAliveIntervalMinutes = ((pelvoVanNodeSurveillanceIntervalSec >= 1) ? pelvoVanNodeSurveillanceIntervalSec : 60);
            }

        [PelvovanSettingAttribute("e8d6d385-d51f-4caa-831a-24bdf593f998", Description = "This is the interval in which the PELVOVANService will check if PELVOVANNode process is alive. If not it will be re-spawned.", Key = "PELVOVANNodeSurveillanceIntervalSec", Section = "PELVOVANService", DefaultValue = "60", IniFileName = "PELVOVANNode.config.ini")]

        public static int PELVOVANNodeSurveillanceIntervalSec
        {
            get
            {
                return PELVOVANService.pelvovanNodeSurveillanceIntervalSec;
            }
        }

        [PelvovanSettingAttribute("83b4e65b-d694-43a3-a7cb-3e2218662780", Description = "This is the interval in which the PELVOVANService will check create a log message even if everything is fine.", Key = "PELVOVANNodeLogAliveIntervalMinutes", Section = "PELVOVANService", DefaultValue = "60", IniFileName = "PELVOVANNode.config.ini")]
        public static int PELVOVANNodeLogAliveIntervalMinutes
        {
            get
            {
                return PELVOVANService.pelvovanNodeLogAliveIntervalMinutes;
            }
        }
    }
    }
