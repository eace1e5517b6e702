/*
 * Loads four display settings once in the static constructor, each through ConfigFramework with a
 * Guid key decoded from Base64 text. The settings are a highlight flag, a duration in milliseconds
 * and two color strings. The getters return the cached values. Unlike the other settings classes
 * here, these attributes name no ini file, and no value is loaded lazily.
 */
using System;
using System.Text;

namespace PELVOVAN.Internal.Common.Configuration
{
    internal static class TextControlAdapters
    {
        /// <summary>
        /// Holds whatever GetBool returned; the attribute's "False" default is metadata only.
        /// </summary>
        private static bool highlightAnchorsUponNavigation;
        /// <summary>
        /// Milliseconds as read; no minimum or maximum is enforced here.
        /// </summary>
        private static int anchorHighlightDurationMs;
        /// <summary>
        /// The color strings are stored as read; this class does no parsing or format validation.
        /// </summary>
        private static string anchorHighlightColor;
        private static string anchorTextColor;
        /// <summary>
        /// Runs once before the first member access. A bad key or a failed lookup makes every later
        /// property read throw TypeInitializationException.
        /// </summary>
        static TextControlAdapters()
        {
            // Key built by decoding Base64 to UTF-8 text, trimming trailing '\0' characters, and
            // parsing the text with the Guid constructor.
            TextControlAdapters.highlightAnchorsUponNavigation = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetBool(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NzYzOTYyRUVBQjA2NDFGM0E3NDVBQ0IzNjMzNzZDN0IA")).TrimEnd('\0')));
            TextControlAdapters.anchorHighlightDurationMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("RUMzODlBNkUtQ0EwQS01NkY1LUFDNUMtMEMzM0M3NzZDQTMwAA==")).TrimEnd('\0')));
            TextControlAdapters.anchorHighlightColor = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NTVDQzY0RkUtRkYzRS00RTE3LTgzMUEtQUJEMUQ3OTQyMThBAA==")).TrimEnd('\0')));
            // Loaded last, so it is only assigned if the three earlier lookups succeed.
            TextControlAdapters.anchorTextColor = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NTUxOTA0ODAxRjIzLTRGNTctQjY4NC03N0ZDRUJENjRCMEIA")).TrimEnd('\0')));
        }
        /// <summary>
        /// The attribute sets a Section but no IniFileName, so that property stays null on this
        /// attribute.
        /// </summary>
        [PelvovanSettingAttribute("763962EE-AB06-41F3-A745-ACB363376C7B", Description = "Specifies whether the Anchors should be highlighted upon a navigation command.", Key = "HighlightAnchorsUponNavigation", Section = "PELVOVAN.TextControlAdapters", DefaultValue = "False")]
        public static bool HighlightAnchorsUponNavigation
        {
            get
            {
                return TextControlAdapters.highlightAnchorsUponNavigation;
            }
        }
        [PelvovanSettingAttribute("D9061E08-7E1E-450F-9548-4C5CE4E466C8", Description = "Specifies the duration (in milliseconds) for highlighting Anchors.", Key = "AnchorHighlightDurationMs", Section = "PELVOVAN.TextControlAdapters", DefaultValue = "5000")]
        public static int AnchorHighlightDurationMs
        {
            get
            {
                // Returns the duration cached at type load.
                return TextControlAdapters.anchorHighlightDurationMs;
            }
        }
        [PelvovanSettingAttribute("85FD14AF-4F77-422B-AEE6-39E6CFF8AEDB", Description = "Specifies the color of the Anchor highlighting and navigation command help balloon.", Key = "AnchorHighlightColor", Section = "PELVOVAN.TextControlAdapters", DefaultValue = "#F0FCFF9A")]
        public static string AnchorHighlightColor
        {
            get
            {
                // Returns the color string unchanged; any conversion to a color object happens
                // outside this class.
                return TextControlAdapters.anchorHighlightColor;
            }
        }
        [PelvovanSettingAttribute("AF808B00-25CE-4185-9EE5-E07E8A96AA8F", Description = "Specifies the color of the text in the Anchor's navigation command help balloon.", Key = "AnchorTextColor", Section = "PELVOVAN.TextControlAdapters", DefaultValue = "#FF2C449D")]
        public static string AnchorTextColor
        {
            get
            {
                return TextControlAdapters.anchorTextColor;
            }
        }
    }
}
