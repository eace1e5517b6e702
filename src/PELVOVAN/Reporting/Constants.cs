namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Fixed key names of the reporting layer.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Keys of the values SetControlItemValue hands to the reporting controls.
        /// </summary>
        internal static class ReportingControlKeys
        {
            /// <summary>Selects the given item (reporting group picker).</summary>
            public const string SetValue = "selected";

            /// <summary>Adds the given item (reporting group picker).</summary>
            public const string AddItem = "add";

            /// <summary>Clears all items (reporting group picker).</summary>
            public const string Items = "clear";

            /// <summary>The audio level.</summary>
            public const string Level = "level";

            /// <summary>The audio position.</summary>
            public const string Position = "position";

            /// <summary>The audio length.</summary>
            public const string Length = "length";
        }

        // Serialization keys of a recording device.
        public const string NAME = "Name";
        public const string DESCRIPTION = "Description";
        public const string VOLUME = "Volume";
        public const string SNR = "SNR";
        public const string FORMAT = "Format";
        public const string CALIBRATION = "Calibration";
        public const string MachineName = "MachineName";
        public const string RemoteClientName = "RemoteClientName";
    }
}
