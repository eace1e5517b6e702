using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Provides information about the Host Process in which the PELVOVANContainer is hosted
    /// </summary>
    static class HostingProcessInformation
    {
        /// <summary>
        /// True when the executable file name contains "PELVOVAN.Service"; the match is case sensitive.
        /// </summary>
        public static bool IsPelvovanService
        {
            get
            {
                string path = PELVOVANContainer.ProcessInfo.MainModule.FileName;
                string filename = Path.GetFileName(path);

                if (!String.IsNullOrEmpty(filename) && filename.Contains("PELVOVAN.Service"))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Fetch the hosting process capabilities
        /// </summary>
        public static string HostingApplicationCapabilities
        {
            // Checks run in a fixed order and stop at the first match, so a WPF app that also
            // pumps a WinForms loop reports only "WPF host ". An empty string means no kind was
            // detected.
            get
            {
                bool hostingProcessDetected = false;
                StringBuilder sb = new StringBuilder(String.Empty);

                // ASP.NET web application host
                if (!String.IsNullOrEmpty(HttpRuntime.AppDomainAppVirtualPath))
                {
                    hostingProcessDetected = true;
                    sb.Append("ASP.NET web application host ");
                }
                // Windows Persentation Framework WPF host
                else if (System.Windows.Application.Current != null)
                {
                    hostingProcessDetected = true;
                    sb.Append("WPF host ");
                }
                // Windows host
                else if (System.Windows.Forms.Application.MessageLoop)
                {
                    hostingProcessDetected = true;
                    sb.Append("Windows host ");

                }
                // Console-less extended host (e.g. aacService)
                else if (!Environment.UserInteractive)
                {
                    hostingProcessDetected = true;
                    sb.Append("Console-less host (i.e. aacService)");
                }
                // WCF service host with configured InstanceContext
                else if (OperationContext.Current != null)
                {
                    hostingProcessDetected = true;
                    sb.Append("WCF host ");
                }
                // Last resort 
                if (!hostingProcessDetected)
                {
                    // Console.WindowHeight throws when no console is attached, so reading it works
                    // as the console test.
                    try
                    {
                        int h = Console.WindowHeight;
                        // Host has a console
                        sb.Append("Console host ");
                    }
                    catch
                    {
                        // Not a console host
                    }
                }
                return sb.ToString();
            }
        }
    }
}
