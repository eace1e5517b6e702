using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    /// <summary>
    /// A Word document bound by an adapter, with the version of the Word that hosts it. The
    /// adapter owns the document's COM reference; the wrapper only lets go of it.
    /// </summary>
    internal class WordDocumentWrapper : IDisposable
    {
        internal WordDocumentWrapper(Document document)
        {
            Document = document;
            WordVersion = GetWordVersion(document);
        }

        internal Document Document { get; private set; }

        internal int WordVersion { get; private set; }

        public void Dispose()
        {
            Document = null;
        }

        /// <summary>
        /// Major version of the Word that hosts the document ("16.0" gives 16); 0 when it cannot
        /// be read.
        /// </summary>
        internal static int GetWordVersion(Document document)
        {
            Application application = null;
            try
            {
                application = document.Application;
                var version = application.Version;
                var major = version.Split('.')[0];
                return int.TryParse(major, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;
            }
            catch (COMException)
            {
                return 0;
            }
            finally
            {
                if (application != null)
                {
                    Marshal.ReleaseComObject(application);
                }
            }
        }
    }
}
