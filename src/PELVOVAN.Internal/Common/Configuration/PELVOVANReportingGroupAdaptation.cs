/*
 * Provides one activity's settings as static read-only properties. Activity, name, path, start and
 * stop waits, and a non-response limit are loaded once in the static constructor. Each lookup uses
 * ConfigFramework with a Guid key that is stored as Base64 text and decoded at load time. Id is
 * fetched lazily on first read and cached once a non-empty Guid is returned. Attributes on each
 * property record key, section and description for reflection, and the getters ignore them.
 */
using System;
using System.Text;

namespace PELVOVAN.Internal.Common.Configuration
{
    internal static class PELVOVANReportingGroupAdaptation
    {
        /// <summary>
        /// Strings cached as GetString returned them; no emptiness check happens here.
        /// </summary>
        private static string activity;
        private static string name;
        private static string path;
        /// <summary>
        /// Integers cached as GetInt32 returned them; zero or negative values are not rejected.
        /// </summary>
        private static int startWaitMs;
        private static int stopWaitMs;
        private static int noRespondCountLimit;
        /// <summary>
        /// Guid.Empty means Id has not been fetched yet.
        /// </summary>
        private static global::System.Guid id;
        /// <summary>
        /// Executes once before the first member access. Because every eager lookup runs here, any
        /// exception aborts initialization, and all later property reads throw
        /// TypeInitializationException.
        /// </summary>
        static PELVOVANReportingGroupAdaptation()
        {
            PELVOVANReportingGroupAdaptation.id = global::System.Guid.Empty;
            // Each key is made by decoding Base64 bytes as UTF-8, trimming trailing NUL
            // characters, and parsing the text with the Guid constructor, which throws
            // FormatException if the text is not in a Guid form.
            PELVOVANReportingGroupAdaptation.activity = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NUU4MTAzN0RBOTFFNEIzQkEwMjJBMUMyNDQxNDFDMGEA")).TrimEnd('\0')));
            PELVOVANReportingGroupAdaptation.name = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NzMzMDMwQzc0RjgyNEM3MEI3RDlERTlDQ0Q4NEVGQzQA")).TrimEnd('\0')));
            PELVOVANReportingGroupAdaptation.path = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("QUM3Q0QyNTk2NTE3NEYyM0I2ODQ3N0ZDRUJENjRCMEIA")).TrimEnd('\0')));
            PELVOVANReportingGroupAdaptation.startWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NDExRTE5M0FEMUYxNDcwNEE4Qjk0QzA3MzU1NjQ1MjAwAA==")).TrimEnd('\0')));
            PELVOVANReportingGroupAdaptation.stopWaitMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("RTk3RUY2MDY0MkVFNEVCRkE2REJENDE3QzM3NDczMDgA")).TrimEnd('\0')));
            // Loaded last; it is assigned only if all preceding lookups succeeded.
            PELVOVANReportingGroupAdaptation.noRespondCountLimit = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NzkwMzZGQUEzMkJCNDAwMDg1MjM3QTcwRkYyOEQ1MEUA")).TrimEnd('\0')));
        }
        [PelvovanSettingAttribute("5E81037D-A91E-4B3B-A022-A1C244141C0A", Description = "The type of the activity. It can be AcousticAdaptation, DeferredRecognition, ReportingGroupAdaptation or FrontendRemote.", Key = "Activity", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static string Activity
        {
            get
            {
                return PELVOVANReportingGroupAdaptation.activity;
            }
        }
        [PelvovanSettingAttribute("733030C7-4F82-4C70-B7B9-DE9CCD84EFC4", Description = "The name of the activity.", Key = "Name", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static string Name
        {
            get
            {
                return PELVOVANReportingGroupAdaptation.name;
            }
        }
        [PelvovanSettingAttribute("AC7CD259-6517-4F23-B684-77FCEBD64B0B", Description = "The path to the activity executable.", Key = "Path", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static string Path
        {
            get
            {
                return PELVOVANReportingGroupAdaptation.path;
            }
        }
        [PelvovanSettingAttribute("7B5199E2-98F8-4C85-880B-FDAD48F0E158", Description = "Identifier of the activity.", Key = "Id", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static global::System.Guid Id
        {
            get
            {
                // While the cached value is Guid.Empty, each read triggers another lookup, so an
                // Empty result is never cached.
                if ((PELVOVANReportingGroupAdaptation.id == global::System.Guid.Empty))
                {
                    // An exception from this lookup propagates out of the Id getter itself.
                    PELVOVANReportingGroupAdaptation.id = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetGuid(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MTcxODcwODAtZDk4Zi00ZjM3LWIyMDctMzgxZDVmMDIyMDk5AA==")).TrimEnd('\0')));
                }
                return PELVOVANReportingGroupAdaptation.id;
            }
        }
        [PelvovanSettingAttribute("79036FAA-32BB-4000-8523-7A70FF28D50E", Description = "Process identifier.", Key = "NoRespondCountLimit", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static int NoRespondCountLimit
        {
            get
            {
                // Returns the cached integer; nothing in this class acts on it.
                return PELVOVANReportingGroupAdaptation.noRespondCountLimit;
            }
        }
        [PelvovanSettingAttribute("411E193A-D1F1-4704-943D-B07355645200", Description = "Gets the time span in milliseconds till the node must wait for the activity to really start.", Key = "StartWaitMs", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static int StartWaitMs
        {
            get
            {
                // Milliseconds as loaded, with no conversion.
                return PELVOVANReportingGroupAdaptation.startWaitMs;
            }
        }
        [PelvovanSettingAttribute("E97EF606-42EE-4EBF-A6DB-D417C3747308", Description = "Gets the time span in milliseconds till the node must wait for the activity to really stop.", Key = "StopWaitMs", Section = "PELVOVANReportingGroupAdaptation", IniFileName = "PELVOVANNode.config.ini")]
        public static int StopWaitMs
        {
            get
            {
                // Milliseconds as loaded; the value does not change after type initialization.
                return PELVOVANReportingGroupAdaptation.stopWaitMs;
            }
        }
    }
}
