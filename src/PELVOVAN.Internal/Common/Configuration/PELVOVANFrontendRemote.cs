/*
 * Serves one activity's settings as read-only static properties. The static constructor loads
 * activity, name, path, start and stop waits and a non-response limit in a single pass. Each value
 * goes through ConfigFramework with a Guid key decoded from Base64 text, and the getters return
 * the cached fields. Id alone is resolved on its first read and cached once non-empty. Property
 * attributes carry key, section and description metadata that the getters do not consult.
 */
using System;
using System.Text;

namespace PELVOVAN.Internal.Common.Configuration
{
    internal static class PELVOVANFrontendRemote
    {
        /// <summary>
        /// String settings cached as GetString returned them, with no trimming or validation.
        /// </summary>
        private static string activity;
        private static string name;
        private static string path;
        /// <summary>
        /// Integer settings cached as GetInt32 returned them; no minimum is applied here.
        /// </summary>
        private static int startWaitMs;
        private static int stopWaitMs;
        private static int noRespondCountLimit;
        /// <summary>
        /// Guid.Empty marks Id as not yet loaded.
        /// </summary>
        private static global::System.Guid id;
        /// <summary>
        /// Executes once before any member is first used. A FormatException from a key or an error
        /// from a lookup aborts initialization for the whole class, so every later access throws
        /// TypeInitializationException.
        /// </summary>
        static PELVOVANFrontendRemote()
        {
            PELVOVANFrontendRemote.id = global::System.Guid.Empty;
            // The Guid constructor accepts both the hyphenated and the 32-digit unhyphenated forms
            // of Guid text; any other text throws FormatException during type initialization.
            PELVOVANFrontendRemote.activity = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MTMxQjM3ODUwOUI1NEE3Q0E4NTUwRTY0NzQ5QTMyMmUA")).TrimEnd('\0')));
            PELVOVANFrontendRemote.name = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("Q0UwMTVFMkNGODc5NDk1NzlFQjA5OUNERjNERkI3QTEA")).TrimEnd('\0')));
            PELVOVANFrontendRemote.path = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("REQ0MzVFNzhBOUVFNEZGRUI2RjEzRjJBMUQ0QzA0OTIA")).TrimEnd('\0')));
            PELVOVANFrontendRemote.startWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QkI5MzIwNjEwRTdCNDM3MjlDODlEQkM0OUVCQzgxODcA")).TrimEnd('\0')));
            PELVOVANFrontendRemote.stopWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("ZjM0Njk3N2VlZmVmN2ZmNGEzOTliOWVmMmIwNmYzYzIA")).TrimEnd('\0')));
            // Non-response limit loaded last; it is only assigned if every earlier lookup
            // succeeded.
            PELVOVANFrontendRemote.noRespondCountLimit = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NUQzQTAzQjQtNzk1OC01RUY0LTc5RDMtM0FBMzkwMDY0NTI4AA==")).TrimEnd('\0')));
        }
        [PelvovanSettingAttribute("131B3785-09B5-4A7C-A855-0E64749A322E", Description = "The name of the activity.", Key = "Activity", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static string Activity
        {
            get
            {
                return PELVOVANFrontendRemote.activity;
            }
        }
        [PelvovanSettingAttribute("CE015E2C-F879-4957-9EB0-99CDF3DFB7A1", Description = "The type of the activity. It can be AcousticAdaptation, DeferredRecognition, ReportingGroupAdaptation or FrontendRemote.", Key = "Name", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static string Name
        {
            get
            {
                return PELVOVANFrontendRemote.name;
            }
        }
        [PelvovanSettingAttribute("DD435E78-A9EE-4FFE-B6F1-3F2A1D4C0492", Description = "The path of the activity process.", Key = "Path", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static string Path
        {
            get
            {
                return PELVOVANFrontendRemote.path;
            }
        }
        [PelvovanSettingAttribute("D45991D4-1AD6-4DBF-8129-2BE8E62EC3FC", Description = "Identifier of the activity.", Key = "Id", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static global::System.Guid Id
        {
            get
            {
                // Re-queries on every read until a non-empty Guid comes back, because Empty is
                // indistinguishable from "not loaded".
                if ((PELVOVANFrontendRemote.id == global::System.Guid.Empty))
                {
                    // A failure in this lookup propagates from the getter call, not from type
                    // initialization.
                    PELVOVANFrontendRemote.id = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetGuid(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("YTI5MDc2Y2UtYzFhOS0xOGY4LWMxZWQtMDAxMjhmMmNmNzE0AA==")).TrimEnd('\0')));
                }
                return PELVOVANFrontendRemote.id;
            }
        }

        [PelvovanSettingAttribute("3E569368-B95B-4DFD-B363-E443FA7278C8", Description = "Maximum number of times the activity not responding to the node.", Key = "NoRespondCountLimit", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static int NoRespondCountLimit
        {
            get
            {
                // Returns the limit as read; this class does no counting or comparison with it.
                return PELVOVANFrontendRemote.noRespondCountLimit;
            }
        }

        [PelvovanSettingAttribute("4E888053-EF18-4954-819E-679A9AF52223", Description = "Gets the time span in milliseconds till the node must wait for the activity to really start.", Key = "StartWaitMs", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static int StartWaitMs
        {
            get
            {
                // Milliseconds as read, with no clamping.
                return PELVOVANFrontendRemote.startWaitMs;
            }
        }

        [PelvovanSettingAttribute("BB932061-0E7B-4372-9C89-DBC49EBC8187", Description = "Gets the time span in milliseconds till the node must wait for the activity to really stop.", Key = "StopWaitMs", Section = "PELVOVANFrontendRemote", IniFileName = "PELVOVANNode.config.ini")]
        public static int StopWaitMs
        {
            get
            {
                // Milliseconds as read; the value is fixed from type load on.
                return PELVOVANFrontendRemote.stopWaitMs;
            }
        }
    }
}
