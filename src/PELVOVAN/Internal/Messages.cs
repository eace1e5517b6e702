using System.Globalization;
using System.Resources;

namespace PELVOVAN.Internal {
    /// <summary>
    /// Strongly typed access to the plain-key messages of the central repository API in Messages.resx.
    /// </summary>
    internal static class Messages {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("PELVOVAN.Internal.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string CannotBeNull {
            get { return ResourceManager.GetString("CannotBeNull", Culture); }
        }

        internal static string ParameterShouldNotBeNull {
            get { return ResourceManager.GetString("ParameterShouldNotBeNull", Culture); }
        }

        internal static string ValueShouldNotBeNull {
            get { return ResourceManager.GetString("ValueShouldNotBeNull", Culture); }
        }
    }
}
