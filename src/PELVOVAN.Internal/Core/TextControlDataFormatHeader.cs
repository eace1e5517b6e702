/*
 * Provides fixed six-byte leading signatures for three document formats; each getter builds a new
 * array, so a caller can modify its copy without affecting later calls.
 */
namespace PELVOVAN.Internal.Core
{
    internal static class TextControlDataFormatHeader
    {
        public static byte[] Docx
        {
            get { return new byte[] { 0x3C, 0x00, 0x3F, 0x00, 0x78, 0x00 }; }
        }

        public static byte[] Rtf
        {
            get { return new byte[] { 0x7B, 0x5C, 0x72, 0x74, 0x66, 0x31 }; }
        }

        public static byte[] XamlPackage
        {
            get { return new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00 }; }
        }
    }
}
