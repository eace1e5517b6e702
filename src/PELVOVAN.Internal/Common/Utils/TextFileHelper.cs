namespace PELVOVAN.Internal.Common.Utils
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// Helpers for reading text files.
    /// </summary>
    internal static class TextFileHelper
    {
        /// <summary>
        /// Returns the encoding named by the byte order mark at the start of the file, or null when
        /// the file is missing or has no byte order mark.
        /// </summary>
        internal static Encoding GetEncoding(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            using (var reader = new StreamReader(path, new UTF8Encoding(false, false), true))
            {
                // Detection happens on the first read; without a byte order mark the given
                // encoding, which has no preamble, stays.
                reader.Peek();
                return reader.CurrentEncoding.GetPreamble().Length == 0 ? null : reader.CurrentEncoding;
            }
        }
    }
}
