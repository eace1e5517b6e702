/*
 * Holds one activity's settings, loaded eagerly in the static constructor and returned unchanged
 * by the getters. These are the activity, name, path, start and stop waits, a non-response limit
 * and an audio-plug flag. Each value is looked up once through ConfigFramework, keyed by a Guid
 * decoded from Base64 text. Id is fetched lazily on first read, with Guid.Empty as the not-loaded
 * marker. The attributes on the properties only describe each setting for reflection.
 */
using System;
using System.Text;

namespace PELVOVAN.Internal.Common.Configuration
{
    internal static class PELVOVANDeferredRecognition
    {
        /// <summary>
        /// Activity and Name are separate lookups; nothing here checks that Name holds one of the
        /// activity types listed in its description.
        /// </summary>
        private static string activity;
        private static string name;
        private static string path;
        private static int startWaitMs;
        private static int stopWaitMs;
        private static int noRespondCountLimit;
        /// <summary>
        /// Read with GetBool; the attribute's "false" default is metadata only, and the field holds
        /// whatever GetBool returned.
        /// </summary>
        private static bool useAudioPlug;
        /// <summary>
        /// Stays Guid.Empty until the Id getter completes a lookup with a non-empty result.
        /// </summary>
        private static global::System.Guid id;
        /// <summary>
        /// Runs once per application domain before the first member access. An exception from any
        /// key parse or lookup leaves the class unusable, and each later access throws
        /// TypeInitializationException.
        /// </summary>
        static PELVOVANDeferredRecognition()
        {
            PELVOVANDeferredRecognition.id = global::System.Guid.Empty;
            // Key construction: decode the Base64, read the bytes as UTF-8, strip trailing '\0'
            // characters, then parse the text as a Guid.
            PELVOVANDeferredRecognition.activity = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QzJERDUyNDUtQTI3MS00MURGLUExQTAtNjMyRjcyQTA3MkVEAA==")).TrimEnd('\0')));
            PELVOVANDeferredRecognition.name = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("RTk1NDg4RjMtQjBCQi00N0RCLTlENzgtMzc2MkQwMUJFRjMxAA==")).TrimEnd('\0')));
            PELVOVANDeferredRecognition.path = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NjMzNjY3MTYtMDAwQS00NWFhLWE3MjItQ0VCOENDMDM0QUYzAA==")).TrimEnd('\0')));
            // The integer settings pass through without range checks, so a zero or negative wait
            // reaches callers as read.
            PELVOVANDeferredRecognition.startWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QTFEQTFDODItOUFDMi00MkEwLUIxMTgtMDFBQThDRTdDQkU2AA==")).TrimEnd('\0')));
            PELVOVANDeferredRecognition.stopWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MzIwQjU2RTEtMTBFNy00QjZELUEwMkQtMThDMjU3Q0M5REJGAA==")).TrimEnd('\0')));
            PELVOVANDeferredRecognition.noRespondCountLimit = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MTcxMjZDNTktREIyRS00RUQzLUIxRjYtNUYyOEMyRTZGQ0EyAA==")).TrimEnd('\0')));
            // The audio-plug flag is loaded last; if any earlier lookup throws, it is never read.
            PELVOVANDeferredRecognition.useAudioPlug = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetBool(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("RUEyRUEyQjQtNkIzOS00NTMwLTlDMDgtQzhCNTdERjc2ODU0AA==")).TrimEnd('\0')));
        }
        [PelvovanSettingAttribute("C2DD5245-A271-41DF-A1A0-632F72A072ED", Description = "The name of the activity.", Key = "Activity", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static string Activity
        {
            get
            {
                return PELVOVANDeferredRecognition.activity;
            }
        }
        [PelvovanSettingAttribute("E95488F3-B0BB-47DB-9D78-3762D01BEF31", Description = "The type of the activity. It can be AcousticAdaptation, DeferredRecognition, ReportingGroupAdaptation or FrontendRemote.", Key = "Name", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static string Name
        {
            get
            {
                return PELVOVANDeferredRecognition.name;
            }
        }
        [PelvovanSettingAttribute("63366716-000A-45AA-A722-CEB8CC034AF3", Description = "The path to the activity executable.", Key = "Path", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static string Path
        {
            get
            {
                return PELVOVANDeferredRecognition.path;
            }
        }
        [PelvovanSettingAttribute("468F22E3-11FE-4386-B2BE-739388730DF2", Description = "Identifier of the activity.", Key = "Id", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static global::System.Guid Id
        {
            get
            {
                // If the lookup returns Guid.Empty, the marker is never replaced and each read
                // calls ConfigFramework again.
                if ((PELVOVANDeferredRecognition.id == global::System.Guid.Empty))
                {
                    // This lookup runs outside the static constructor, so a failure here surfaces
                    // from the Id getter itself rather than as a type initialization error.
                    PELVOVANDeferredRecognition.id = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetGuid(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MjA3ODFiZDctMmNmYy1jODQyLWNmNzYtY2Y3MmJkMjE1NjU2AA==")).TrimEnd('\0')));
                }
                return PELVOVANDeferredRecognition.id;
            }
        }
        [PelvovanSettingAttribute("A1DA1C82-9AC2-42A0-B118-01AA8CE7CBE6", Description = "Gets the time span in milliseconds till the node must wait for the activity to really start.", Key = "StartWaitMs", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static int StartWaitMs
        {
            get
            {
                return PELVOVANDeferredRecognition.startWaitMs;
            }
        }
        [PelvovanSettingAttribute("320B56E1-10E7-4B6D-A02D-18C257CC9DBF", Description = "Gets the time span in milliseconds till the node must wait for the activity to really stop.", Key = "StopWaitMs", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static int StopWaitMs
        {
            get
            {
                return PELVOVANDeferredRecognition.stopWaitMs;
            }
        }
        [PelvovanSettingAttribute("17126C59-DB2E-4ED3-B1F6-5F28C2E6FCA2", Description = "Maximum number of times the activity not responding to the node.", Key = "NoRespondCountLimit", Section = "PELVOVANDeferredRecognition", IniFileName = "PELVOVANNode.config.ini")]
        public static int NoRespondCountLimit
        {
            get
            {
                // Returns the cached count; this class does not compare it with anything.
                return PELVOVANDeferredRecognition.noRespondCountLimit;
            }
        }
        [PelvovanSettingAttribute("EA2EA2B4-6B39-4530-9C08-C8B57DF76854", Description = "Configures the activity to use PELVOVANAudioPlug for feeding audio to the recognizer.", Key = "UseAudioPlug", Section = "PELVOVANDeferredRecognition", DefaultValue = "false", IniFileName = "PELVOVANNode.config.ini")]
        public static bool UseAudioPlug
        {
            get
            {
                // Returns the flag read at type load; a change to the setting is not picked up
                // later.
                return PELVOVANDeferredRecognition.useAudioPlug;
            }
        }
    }
}
