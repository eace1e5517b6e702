using System.IO;
using PELVOVAN.Internal.Common;
using Xunit;

namespace PELVOVAN.Tests.Common
{
    public class IniFileTests
    {
        [Fact]
        public void ValuesSectionsAndKeysAreReadAndWritten()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, new[] { "[PELVOVAN.Core]", "UseSpeex = false", "; comment", "[General]", "Version=\"5.1\"" });
                var ini = new IniFile(path, false);

                Assert.Equal("false", ini.GetString("PELVOVAN.Core", "UseSpeex", null));
                Assert.Equal("5.1", ini.GetString("General", "Version", null));
                Assert.Equal("dflt", ini.GetString("General", "Missing", "dflt"));
                Assert.Null(ini.GetString("General", "Missing", null));
                Assert.Equal(new[] { "PELVOVAN.Core", "General" }, ini.GetSectionNames());
                Assert.True(ini.ContainsSection("General"));

                ini.Set("General", "Version", "6.0");
                ini.DeleteKey("PELVOVAN.Core", "UseSpeex");

                var reread = new IniFile(path, false);
                Assert.Equal("6.0", reread.GetString("General", "Version", null));
                Assert.Equal("gone", reread.GetString("PELVOVAN.Core", "UseSpeex", "gone"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
