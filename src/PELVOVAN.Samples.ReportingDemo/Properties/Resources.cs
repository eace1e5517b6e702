namespace PELVOVAN.Samples.ReportingDemo.Properties
{
    /// <summary>
    /// The demo's string table (Resources.resx), looked up by name (written in the form the
    /// resource designer gives it).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("PELVOVAN.Samples.ReportingDemo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ControlDeviceMessageOlympus
        {
            get { return ResourceManager.GetString("ControlDeviceMessageOlympus", resourceCulture); }
        }

        internal static string ControlDeviceMessageSpeechMike
        {
            get { return ResourceManager.GetString("ControlDeviceMessageSpeechMike", resourceCulture); }
        }
    }
}
