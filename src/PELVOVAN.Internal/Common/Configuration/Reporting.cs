using System;
using DevExpress.Xpf.RichEdit;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Reporting
    /// </summary>
    internal static class Reporting
    {
        /// <summary>
        /// Initializes static members of the <see cref="Reporting"/> class.
        /// </summary>
        static Reporting()
        {
            // A missing key falls back to false, so the consistency check stays on.
            ignoreRemoteClientServerConsistencyCheck = ConfigFramework.TryGetBool(new Guid("0392f399-6e20-4b01-9029-52883ddbe98d")) ?? false;
            // The ?? fallback to the RichEditControl constant is used only when GetString returns
            // null.
            devExpressAssemblyName = ConfigFramework.GetString(new Guid("0392f399-6e20-4b01-9029-52883ddbe99d")) ?? RichEditControl.DLL;
            // A missing key falls back to false, so the standard highlighting is used.
            verbosePlaybackHighlighting = ConfigFramework.TryGetBool(new Guid("94184e10-cc7d-4ef2-937b-b7f091e6a77b")) ?? false;
        }

        /// <summary>
        /// Gets a value indicating whether ignore remote client server consistency check.
        /// </summary>
        /// <value>
        ///   <c>true</c> if ignore remote client server consistency check; otherwise, <c>false</c>.
        /// </value>
        [PelvovanSetting(
            "0392f399-6e20-4b01-9029-52883ddbe98d",
            Key = "IgnoreRemoteClientServerConsistencyCheck",
            Section = "PELVOVAN.Reporting",
            DefaultValue = "0",
            Description = "If IgnoreRemoteClientServerConsistencyCheck=true: LC's GUID is NOT checked against CR's GUID; if IgnoreRemoteClientServerConsistencyCheck=false: LC's GUID is checked against CR's GUID (default).")]
        public static bool IgnoreRemoteClientServerConsistencyCheck
        {
            get
            {
                return ignoreRemoteClientServerConsistencyCheck;
            }
        }

        /// <summary>
        /// Gets fully qualified name of DevExpress RichEdit assembly supported by PELVOVAN
        /// </summary>
        /// <value>
        /// The fully qualified name of DevExpress RichEdit control supported by PELVOVAN.
        /// </value>
        [PelvovanSetting(
            "0392f399-6e20-4b01-9029-52883ddbe99d",
            Key = "DevExpressAssemblyName",
            Section = "PELVOVAN.Reporting",
            DefaultValue = "DevExpress.Xpf.RichEdit.v19.2, Version=19.2.7.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a",
            Description = "The fully qualified name of DevExpress RichEdit control supported by PELVOVAN. This version is tested to work with PELVOVAN.")]
        public static string DevExpressAssemblyName
        {
            get
            {
                return devExpressAssemblyName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether verbose playback highlighting is to be used.
        /// <para>
        /// If <c>true</c> verbose playback highlighting is used, if <c>false</c> standard playback highlighting is used.
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if verbose playback highlighting is to be used, otherwise <c>false</c> - in this case the standard playback highlighting is used.
        /// </value>
        [PelvovanSetting(
            "94184e10-cc7d-4ef2-937b-b7f091e6a77b",
            Key = "VerbosePlaybackHighlighting",
            Section = "PELVOVAN.Reporting",
            DefaultValue = "0",
            Description = "If VerbosePlaybackHighlighting=true: Playback higlighting uses colored rectangles; if VerbosePlaybackHighlighting=false: Playback higlighting uses blue underline (default).")]
        public static bool VerbosePlaybackHighlighting
        {
            get
            {
                return verbosePlaybackHighlighting;
            }
        }

        /// <summary>
        /// See <see cref="IgnoreRemoteClientServerConsistencyCheck"/>.
        /// </summary>
        private static bool ignoreRemoteClientServerConsistencyCheck;

        /// <summary>
        /// See <see cref="DevExpressAssemblyName"/>.
        /// </summary>
        private static string devExpressAssemblyName;

        /// <summary>
        /// See <see cref="VerbosePlaybackHighlighting"/>.
        /// </summary>
        private static bool verbosePlaybackHighlighting;
    }
}
