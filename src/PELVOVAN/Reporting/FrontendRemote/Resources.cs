using System.Globalization;
using System.Resources;

namespace PELVOVAN.Reporting.FrontendRemote {
    /// <summary>
    /// Strongly typed access to the plain-key strings in Resources.resx.
    /// </summary>
    internal static class Resources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("PELVOVAN.Reporting.FrontendRemote.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string PELVOVANServiceThrottlingMaxInfo {
            get { return ResourceManager.GetString("PELVOVANServiceThrottlingMaxInfo", Culture); }
        }

        internal static string MessageEncoderWrapperReadMessageStreamIsNotSupported {
            get { return ResourceManager.GetString("MessageEncoderWrapperReadMessageStreamIsNotSupported", Culture); }
        }

        internal static string MessageEncoderWrapperWriteMessageStreamIsNotSupported {
            get { return ResourceManager.GetString("MessageEncoderWrapperWriteMessageStreamIsNotSupported", Culture); }
        }

        internal static string MessageEncoderWrapperGenerateFileName {
            get { return ResourceManager.GetString("MessageEncoderWrapperGenerateFileName", Culture); }
        }

        internal static string MessageEncoderWrapperRequest {
            get { return ResourceManager.GetString("MessageEncoderWrapperRequest", Culture); }
        }

        internal static string MessageEncoderWrapperResponse {
            get { return ResourceManager.GetString("MessageEncoderWrapperResponse", Culture); }
        }
    }
}
