using System;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Defines AA-a related settings.
    /// </summary>
    internal static class PELVOVANAcousticAdaptation
    {
        /// <summary>
        /// Activity cache value - for local usage
        /// </summary>
        private static Guid applicationId = Guid.Empty;

        /// <summary>
        /// Initializes static members of the <see cref="PELVOVANAcousticAdaptation"/> class.
        /// </summary>
        static PELVOVANAcousticAdaptation()
        {
            // All of these values come from PELVOVANNode.config.ini and are read once, when the class
            // is first used.
            activity = ConfigFramework.GetString(new Guid("9961580B-A204-48CE-87A3-92417E69BDE3"));
            name = ConfigFramework.GetString(new Guid("8C0B4DB2-9B82-445F-9D34-AC75A17A9F2B"));
            path = ConfigFramework.GetString(new Guid("6E7F8429-B641-416E-9FA4-D1702A5E432D"));
            // The limits and wait times are not clamped, so zero or negative values reach callers
            // unchanged.
            noRespondCountLimit = ConfigFramework.GetInt32(new Guid("48BD8763-A279-4776-8D16-192BE87309E8"));
            startWaitMs = ConfigFramework.GetInt32(new Guid("B76518D9-7C37-4897-A448-2465A908A1AF"));
            stopWaitMs = ConfigFramework.GetInt32(new Guid("9D0DCD85-93B1-4E77-B812-707364078D6A"));
            maxAcousticAdaptationMaterialSeconds = ConfigFramework.GetInt32(new Guid("F74B8C98-62A9-42A9-B8DC-18BC80A555A6"));
        }

        #region Properties

        /// <summary>
        /// Gets the name of the activity.
        /// </summary>
        /// <value>
        /// The name of the activity.
        /// </value>
        [PelvovanSetting(
            "9961580B-A204-48CE-87A3-92417E69BDE3",
            Key = "Activity",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "The name of the activity.")]
        public static string Activity
        {
            get { return activity; }
        }

        /// <summary>
        /// Gets the type of the activity.
        /// </summary>
        /// <value>
        /// The type of the activity.
        /// </value>
        [PelvovanSetting(
            "8C0B4DB2-9B82-445F-9D34-AC75A17A9F2B",
            Key = "Name",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "The type of the activity. It can be AcousticAdaptation, DeferredRecognition, ReportingGroupAdaptation or FrontendRemote.")]
        public static string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the path to the activity start.
        /// </summary>
        /// <value>
        /// The path to the activity start.
        /// </value>
        [PelvovanSetting(
            "6E7F8429-B641-416E-9FA4-D1702A5E432D",
            Key = "Path",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "The path of the activity process.")]
        public static string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Gets the ApplicationId GUID of the activity.
        /// <para>
        ///  Note: because of hide-auto functionality this is not a field, but a property!
        /// </para>
        /// </summary>
        /// <value>
        /// The id of the activity.
        /// </value>
        [PelvovanSetting(
            "14E4803E-0884-4555-A7DF-81CD45B2B372",
            Key = "Id",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "Identifier of the activity.")]
        public static Guid Id
        {
            get
            {
                // Guid.Empty means not loaded yet. The value is loaded lazily and cached after the
                // first non-empty read. If the configuration also returns Guid.Empty, the lookup
                // is tried again on every call.
                if (applicationId == Guid.Empty)
                {
                    // Read through an identifier that differs from the one on this property's
                    // attribute.
                    applicationId = ConfigFramework.GetGuid(new Guid("1B7071CE-95DC-472E-8D9C-EDC4C20E32CD"));
                }

                return applicationId;
            }
        }

        /// <summary>
        /// Gets the count of no response limit.
        /// </summary>
        /// <value>The count of no response limit.</value>
        [PelvovanSetting(
            "48BD8763-A279-4776-8D16-192BE87309E8",
            Key = "NoRespondCountLimit",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "Maximum number of times the activity not responding to the node.")]
        public static int NoRespondCountLimit
        {
            get { return noRespondCountLimit; }
        }

        /// <summary>
        /// Gets the start time span.
        /// </summary>
        /// <value>
        /// The start wait time span.
        /// </value>
        [PelvovanSetting(
            "B76518D9-7C37-4897-A448-2465A908A1AF",
            Key = "StartWaitMs",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "Gets the time span in milliseconds till the node must wait for the activity to really start."
        )]
        public static int StartWaitMs
        {
            get { return startWaitMs; }
        }

        /// <summary>
        /// Gets the stop time span.
        /// </summary>
        /// <value>
        /// The stop wait time span.
        /// </value>
        [PelvovanSetting(
            "9D0DCD85-93B1-4E77-B812-707364078D6A",
            Key = "StopWaitMs",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "Gets the time span in milliseconds till the node must wait for the activity to really stop."
        )]
        public static int StopWaitMs
        {
            get { return stopWaitMs; }
        }

        /// <summary>
        /// Gets the maximum seconds of corrigendum material goes into an adaptation run.
        ///  Note: maximum seconds of material goes into an adaptation run if configured maximum of corrigendum material is exceeded.
        /// </summary>
        /// <value>The maximum of corrigendum material.</value>
        [PelvovanSetting(
            "F74B8C98-62A9-42A9-B8DC-18BC80A555A6",
            Key = "MaxAcousticAdaptationMaterialSeconds",
            Section = "PELVOVANAcousticAdaptation",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "Gets the maximum adaptation material seconds"
        )]
        public static int MaxAcousticAdaptationMaterialSeconds
        {
            get { return maxAcousticAdaptationMaterialSeconds; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The activity
        /// </summary>
        private static string activity;

        /// <summary>
        /// The name
        /// </summary>
        private static string name;

        /// <summary>
        /// The path
        /// </summary>
        private static string path;

        /// <summary>
        /// The no respond count limit
        /// </summary>
        private static int noRespondCountLimit;

        /// <summary>
        /// The start wait ms
        /// </summary>
        private static int startWaitMs;

        /// <summary>
        /// The stop wait ms
        /// </summary>
        private static int stopWaitMs;

        /// <summary>
        /// The maximum acoustic adaptation material seconds
        /// </summary>
        private static int maxAcousticAdaptationMaterialSeconds;

        #endregion
    }
}
