/*
 * Exposes one section of node settings as read-only static properties. A static constructor reads
 * every value except Id once, each through a ConfigFramework getter. Each lookup is keyed by a
 * Guid that is stored as Base64 text. The getters then return the cached fields. Id is the one
 * value fetched on its first read rather than when the type loads. Each property carries a
 * PelvovanSettingAttribute whose key, section, file name and description are metadata for
 * reflection; no getter reads it.
 */
using System;
using System.Text;

namespace PELVOVAN.Internal.Common.Configuration
{
    internal static class PELVOVANDataProvisioning
    {
        /// <summary>
        /// Filled once by the static constructor and never reassigned, so a later change in the
        /// configuration source is not seen by this class within the same application domain.
        /// </summary>
        private static string name;
        private static string path;
        private static int noRespondCountLimit;
        /// <summary>
        /// The six Task fields are plain strings from GetString; this class neither parses nor
        /// interprets their content.
        /// </summary>
        private static string task000;
        private static string task001;
        private static string task002;
        private static string task003;
        private static string task004;
        private static string task005;
        /// <summary>
        /// Stored exactly as GetInt32 returns them; no range check happens here, so zero or
        /// negative values reach callers unchanged.
        /// </summary>
        private static int startWaitMs;
        private static int stopWaitMs;
        private static int logCleanupMaxFileAgeDays;
        /// <summary>
        /// Guid.Empty serves as the "not yet loaded" marker tested by the Id getter.
        /// </summary>
        private static global::System.Guid id;
        /// <summary>
        /// Runs once, before the first access to any static member. If any key parse or lookup
        /// throws here, the type fails to initialize, and every later property read throws
        /// TypeInitializationException.
        /// </summary>
        static PELVOVANDataProvisioning()
        {
            // Sets the marker the Id getter tests, so the first read of Id performs the lookup.
            PELVOVANDataProvisioning.id = global::System.Guid.Empty;
            // Each key is built in three steps. The Base64 text is decoded to bytes, and the bytes
            // are read as UTF-8 with trailing NUL characters removed by TrimEnd. The Guid
            // constructor then parses that string, throwing FormatException for text in no
            // recognised Guid form. The resulting Guid is the lookup key passed to
            // ConfigFramework.
            PELVOVANDataProvisioning.name = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("RTFERkQzMkQtMTQ4Ny00REU0LTg2QzUtRjRDOTYxQjk2QjQxAA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.path = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("OEMyODdBMTEtMzk2Qy00ODA2LTk0RDItQzQxQTRDQzA1NDNCAA==")).TrimEnd('\0')));
            // Same key construction, but read through GetInt32 so the setting is stored as an int.
            PELVOVANDataProvisioning.noRespondCountLimit = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("Mjc0MjExMEItMTc0RC00RTAwLUIyQjEtQkFDQzEyNDU4MDQzAA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.task000 = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QTAzRTI0OTMtMEVGRi00RUQ0LThDNDAtMjZGQjlBRjBBMjU2AA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.task001 = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MDM1QkJFREMtQTE1RC00OTk4LTlFNjctQ0YzQTY5NUI1MDA0AA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.task002 = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QTIwQzIyNUItNDEzQy00M0JCLTgzMzYtQjVFM0I2QkI3MkMxAA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.task003 = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QzhCNkY3MDMtNzZFNi00MzcxLTlBMjYtOUMxQzY3QUUwMUJBAA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.task004 = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QkMxQUUwOTgtOTVEQy00Q0Q1LUFDRTktQkRCQzYwMDVENzI5AA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.task005 = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MDAyMDhERjgtMEFBQS00ODZBLTg3OUMtRURFMDc0MjIzQkM2AA==")).TrimEnd('\0')));
            // Lookups run in source order, so a failure on an earlier line leaves this and later
            // fields unassigned because the whole initializer aborts.
            PELVOVANDataProvisioning.startWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QzJFRDIzN0MtOTE2OS00Q0RELTg2OTItRkY4OEM5Q0M4MzgyAA==")).TrimEnd('\0')));
            PELVOVANDataProvisioning.stopWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MkNFMzQyQzQtNERGMS00NTE4LTk1QjEtNUYyM0I4RjlEREQyAA==")).TrimEnd('\0')));
            // The attribute on LogCleanupMaxFileAgeDays lists a default of 7, but this line only
            // stores what GetInt32 returns; no default is applied in this class.
            PELVOVANDataProvisioning.logCleanupMaxFileAgeDays = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("RDg0QzkwQUEtQzMwQy00MjlGLTlGMkQtRDAzMEM2QjExMUU5AA==")).TrimEnd('\0')));
        }
        /// <summary>
        /// The attribute's Guid string is parsed when the attribute object is created through
        /// reflection. An invalid string raises PELVOVANConfigurationException at that moment, not
        /// when this class loads.
        /// </summary>
        [PelvovanSettingAttribute("E1DFD32D-1487-4DE4-86C5-F4C961B96B41", Description = "The name of the activity.", Key = "Name", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Name
        {
            get
            {
                // Returns the value cached at type load; repeated reads make no further lookup.
                return PELVOVANDataProvisioning.name;
            }
        }
        [PelvovanSettingAttribute("8C287A11-396C-4806-94D2-C41A4CC0543B", Description = "The path of the activity process.", Key = "Path", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Path
        {
            get
            {
                return PELVOVANDataProvisioning.path;
            }
        }
        [PelvovanSettingAttribute("9846ABEF-AEDF-4A59-95D7-3CF8911ED84D", Description = "Identifier of the activity.", Key = "Id", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static global::System.Guid Id
        {
            get
            {
                // While the cached value equals Guid.Empty, the getter asks ConfigFramework again,
                // so if the lookup itself yields Guid.Empty, every read repeats it instead of
                // caching.
                if ((PELVOVANDataProvisioning.id == global::System.Guid.Empty))
                {
                    // No lock guards this write, so concurrent first reads can each perform the
                    // lookup before one of them stores the result.
                    PELVOVANDataProvisioning.id = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetGuid(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("Mzk5OGQ4OTMtNmU1Mi00NTVhLTkzNjAtNDU3NGEwYmY4OTg3AA==")).TrimEnd('\0')));
                }
                // Once a non-empty Guid has been stored, later reads return it directly.
                return PELVOVANDataProvisioning.id;
            }
        }
        [PelvovanSettingAttribute("2520E548-1023-46AA-B625-93CC70575D2A", Description = "Maximum time till the activity can stay unresponsive.", Key = "NoRespondCountLimit", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static int NoRespondCountLimit
        {
            get
            {
                return PELVOVANDataProvisioning.noRespondCountLimit;
            }
        }
        /// <summary>
        /// Task000 through Task005 each return their cached string unchanged; their descriptions
        /// add nothing beyond the key name.
        /// </summary>
        [PelvovanSettingAttribute("A03E2493-0EFF-4ED4-8C40-26FB9AF0A256", Description = "Task000.", Key = "Task000", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Task000
        {
            get
            {
                return PELVOVANDataProvisioning.task000;
            }
        }
        [PelvovanSettingAttribute("035BBEDC-A15D-4998-9E67-CF3A695B5004", Description = "Task001.", Key = "Task001", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Task001
        {
            get
            {
                return PELVOVANDataProvisioning.task001;
            }
        }
        [PelvovanSettingAttribute("A20C225B-413C-43BB-8336-B5E3B6BB72C1", Description = "Task002.", Key = "Task002", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Task002
        {
            get
            {
                return PELVOVANDataProvisioning.task002;
            }
        }
        [PelvovanSettingAttribute("C8B6F703-76E6-4371-9A26-9C1C67AE01BA", Description = "Task003.", Key = "Task003", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Task003
        {
            get
            {
                return PELVOVANDataProvisioning.task003;
            }
        }
        [PelvovanSettingAttribute("BC1AE098-95DC-4CD5-ACE9-BDBC6005D729", Description = "Task004.", Key = "Task004", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Task004
        {
            get
            {
                return PELVOVANDataProvisioning.task004;
            }
        }
        [PelvovanSettingAttribute("00208DF8-0AAA-486A-879C-EDE074223BC6", Description = "Task005.", Key = "Task005", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static string Task005
        {
            get
            {
                return PELVOVANDataProvisioning.task005;
            }
        }
        /// <summary>
        /// Raw milliseconds as read; no conversion or clamping happens here.
        /// </summary>
        [PelvovanSettingAttribute("C2ED237C-9169-4CDD-8692-FF88C9CC8382", Description = "Gets the time span in milliseconds till the node must wait for the activity to really start.", Key = "StartWaitMs", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static int StartWaitMs
        {
            get
            {
                return PELVOVANDataProvisioning.startWaitMs;
            }
        }
        [PelvovanSettingAttribute("2CE342C4-4DF1-4518-95B1-5F23B8F9DDD2", Description = "Gets the time span in milliseconds till the node must wait for the activity to really stop.", Key = "StopWaitMs", Section = "PELVOVANDataProvisioning", IniFileName = "PELVOVANNode.config.ini")]
        public static int StopWaitMs
        {
            get
            {
                return PELVOVANDataProvisioning.stopWaitMs;
            }
        }
        [PelvovanSettingAttribute("D84C90AA-C30C-429F-9F2F-D030C6B111E9", Description = "Log-file cleanup: maximum log file age in days. Files older than that are subject to deletion.", Key = "LogCleanupMaxFileAgeDays", Section = "PELVOVANDataProvisioning", DefaultValue = "7", IniFileName = "PELVOVANNode.config.ini")]
        public static int LogCleanupMaxFileAgeDays
        {
            get
            {
                // Returns the cached day count; nothing in this class enforces a positive value.
                return PELVOVANDataProvisioning.logCleanupMaxFileAgeDays;
            }
        }
    }
}
