using System;
using System.IO;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Facts about the installation of the running program.
    /// </summary>
    internal static class PELVOVANUtility
    {
        /// <summary>
        /// The folder this assembly was installed to, ending with a directory separator.
        /// </summary>
        public static string AppInstallDir
        {
            get
            {
                string folder = Path.GetDirectoryName(typeof(PELVOVANUtility).Assembly.Location) ?? AppDomain.CurrentDomain.BaseDirectory;
                return folder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? folder : folder + Path.DirectorySeparatorChar;
            }
        }
    }
}
