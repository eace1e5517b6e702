using System.Globalization;
using System.Resources;

namespace PELVOVAN.Internal.Activation {
    /// <summary>
    /// Strongly typed access to the plain-key strings in Resources.resx.
    /// </summary>
    internal static class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("PELVOVAN.Internal.Activation.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string GenericExceptionMessage {
            get { return ResourceManager.GetString("GenericExceptionMessage", Culture); }
        }

        internal static string AssemblyMustBeDynamicLinkLibary {
            get { return ResourceManager.GetString("AssemblyMustBeDynamicLinkLibary", Culture); }
        }

        internal static string AssemblyMismatch {
            get { return ResourceManager.GetString("AssemblyMismatch", Culture); }
        }
    }
}
