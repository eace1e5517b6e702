using System;
using System.IO;
using System.Windows;
using System.Reflection;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static string[] CommandLineArgs { get; private set; }

        // Retries COM calls into Word and Outlook that are rejected while they are busy.
        private DemoMessageFilter _messageFilter;

        /// <summary>
        /// Starting point for the startup procedure of this application.
        /// </summary>
        /// <param name="sender">Sender object; not used in this function.</param>
        /// <param name="e">Startup event arguments holding the command line.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Parse command line parameters
            if (e.Args.Length > 0)
            {
                // Left null when no arguments are given, never an empty array.
                CommandLineArgs = e.Args;
            }

            // Load PELVOVAN dlls for system wide instance
            AppDomain.CurrentDomain.AssemblyResolve += PELVOVAN_AssembliesResolveEventHandler;

            _messageFilter = DemoMessageFilter.RegisterNew();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Puts the previous COM message filter back.
            if (_messageFilter != null)
                _messageFilter.Dispose();
            base.OnExit(e);
        }
        /// <summary>
        /// This AssembliesEventHandler handles the 
        /// AppDomain.CurrentDomain.AssemblyResolve event by looking
        /// for the corresponding library in the PELVOVAN install folder.
        /// </summary>
        /// <param name="sender">The AppDomain requesting an assembly load.</param>
        /// <param name="args">The assembly name to load.</param>
        /// <returns>The assembly or null if no assembly was found.</returns>
        private Assembly PELVOVAN_AssembliesResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Assemblies are only looked up in this fixed folder.
            String path = "C:\\Program Files\\BrivarelSDK\\";

            // Only the simple name before the first comma is used, so version and culture are
            // ignored; returning null lets the normal load failure go on.
            if (!File.Exists(Path.Combine(path, string.Format("{0}{1}", args.Name.Split(',')[0], ".dll")))) return null;
            return Assembly.LoadFrom(Path.Combine(path, string.Format("{0}{1}", args.Name.Split(',')[0], ".dll")));
        }

    }
}
