extern alias SupportTool;
using System;
using System.IO;
using Xunit;

namespace PELVOVAN.Tests.SupportTool
{
    using IniFile = SupportTool::IniFile;

    public class IniFileTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");

        public void Dispose()
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        [Fact]
        public void AMissingFileThrowsUnlessItIsToBeCreated()
        {
            Assert.Throws<FileNotFoundException>(() => new IniFile(path));
            Assert.False(File.Exists(path));
            new IniFile(path, true);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void ValuesAreReadTypedWithTheDefaultForMissingOrUnparsableOnes()
        {
            File.WriteAllText(path, "[Paths]\r\n; a comment=1\r\n# another\r\nCache = \"C:\\Cache\" \r\nCount=42\r\nBad=4x2\r\nOn=true\r\n[Other]\r\nX=1\r\n");
            IniFile ini = new IniFile(path);

            Assert.Equal("C:\\Cache", ini.ReadString("Paths", "Cache", "none"));
            Assert.Equal("none", ini.ReadString("Paths", "Missing", "none"));
            Assert.Equal(42, ini.ReadInt("Paths", "Count", -1));
            Assert.Equal(-1, ini.ReadInt("Paths", "Bad", -1));
            Assert.True(ini.ReadBool("Paths", "On", false));
            Assert.True(ini.ReadBool("Paths", "Missing", true));
            Assert.Equal(new[] { "Cache", "Count", "Bad", "On" }, ini.GetKeyNames("Paths"));
            Assert.Equal(new[] { "Paths", "Other" }, ini.GetSectionNames());
            // Only keys with the process prefix are read as process ids.
            Assert.Equal(-1, ini.ReadProcessId("Other", "X"));
        }

        [Fact]
        public void WrittenValuesAreReadBackAndADeletedKeyGivesTheDefault()
        {
            IniFile ini = new IniFile(path, true);
            ini.Write("Run", "Count", 7);
            ini.Write("Run", "When", new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Assert.Equal(7, ini.ReadInt("Run", "Count", 0));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), ini.ReadDateTime("Run", "When", DateTime.MinValue));

            ini.DeleteKey("Run", "Count");
            Assert.Equal("gone", ini.ReadString("Run", "Count", "gone"));
        }
    }
}
