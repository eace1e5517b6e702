namespace PELVOVANSupportTool.Properties
{
    /// <summary>
    /// The tool's user settings: the folders it collects from, when they are not read from the
    /// product's configuration. Empty means not set.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocalCacheFolder
        {
            get { return ((string)(this["LocalCacheFolder"])); }
            set { this["LocalCacheFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogFolder
        {
            get { return ((string)(this["LogFolder"])); }
            set { this["LogFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BinariesFolder
        {
            get { return ((string)(this["BinariesFolder"])); }
            set { this["BinariesFolder"] = value; }
        }
    }
}
