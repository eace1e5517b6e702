using System;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// General configuration.
    /// </summary>
    internal static class General
    {
        /// <summary>
        /// Initializes static members of the <see cref="General"/> class.
        /// </summary>
        static General()
        {
            // Read from PELVOVANNode.config.ini rather than the default ini file.
            version = ConfigFramework.GetString(new Guid("CC391A0C-4618-4D25-A9F5-FF3F97035FC5"));
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [PelvovanSetting(
            "CC391A0C-4618-4D25-A9F5-FF3F97035FC5",
            Key = "Version",
            Section = "General",
            IniFileName = "PELVOVANNode.config.ini",
            Description = "Version of the PELVOVANNode.config.ini")]
        public static string Version
        {
            // Returns the string as read; it is not parsed or compared here.
            get { return version; }
        }

        /// <summary>
        /// The version.
        /// </summary>
        private static string version;
    }
}
