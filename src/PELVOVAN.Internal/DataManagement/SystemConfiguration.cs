using System;
using PELVOVAN.Internal.DataManagement.ManagementAPI;

namespace PELVOVAN.Internal.DataManagement
{
    /// <summary>
    /// System-wide switches kept as key/value pairs in the system configuration table
    /// (PELVOVAN_SystemConfiguration) of the central repository the management API is logged on to.
    /// </summary>
    internal static class SystemConfiguration
    {
        private const string DataCollectionEnabledKey = "DataCollectionEnabled";

        /// <summary>
        /// True when training data is collected; a missing entry reads as false.
        /// </summary>
        internal static bool DataCollectionEnabled
        {
            get
            {
                bool enabled;
                string value = ManagementDataAccess.ServerSite.SystemSettingsAdapter.GetValue(DataCollectionEnabledKey);
                return bool.TryParse(value, out enabled) && enabled;
            }
        }

        internal static void SetDataCollectionEnabled(bool enabled)
        {
            ManagementDataAccess.ServerSite.SystemSettingsAdapter.SetValue(DataCollectionEnabledKey, enabled.ToString());
        }
    }
}
