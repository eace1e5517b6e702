/*
 * Holds a library's folder, file name, file version and product version as strings; the values are
 * set in the constructor and have private setters that the class never calls again.
 */
namespace ReportingControlDevices
{
    public class DllInfo
    {
        public DllInfo(string folder, string fileName, string fileVersion, string productVersion)
        {
            Folder = folder;
            FileName = fileName;
            FileVersion = fileVersion;
            ProductVersion = productVersion;
        }

        public string Folder { get; private set; }

        public string FileName { get; private set; }

        public string FileVersion { get; private set; }

        public string ProductVersion { get; private set; }
    }
}
