using System;
using System.IO;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common.Exceptions;
using Xunit;

namespace PELVOVAN.Tests.Common
{
    // Tests that read or write the configuration share this collection, so they do not run at the
    // same time.
    [Collection("Configuration")]
    public class ConfigFrameworkTests
    {
        // The file, section and key names below are the keys of the hidden-string stand-in, which
        // returns its key as the text.
        private const string VersionSection = "[1367470034]\r\n1367470016=1367468713\r\n";

        [Fact]
        public void SettingsComeFromTheRepositoryIniOrTheirDefaultAndTheVersionIsChecked()
        {
            string nodeIni = WriteRepository("[PELVOVAN.Core.Test]\r\nRcgFromFileFrameSize=abc\r\n");
            File.WriteAllText(nodeIni, VersionSection);

            ConfigFramework.Initialize();
            Assert.False(ConfigFramework.GetBool(new Guid("56e2fb35-79d2-41d0-aac5-09e9ff9c7ff9")));
            Assert.True(ConfigFramework.GetBool(new Guid("C638E64B-2EEE-4360-8399-1F39459ABA87")));
            Assert.Null(ConfigFramework.TryGetInt32(new Guid("02B2F6A8-FF1F-4859-9400-047C750722E1")));

            File.WriteAllText(nodeIni, "[1367470034]\r\n1367470016=0\r\n");
            try
            {
                Assert.Throws<PELVOVANInternalErrorException>(() => ConfigFramework.Initialize());
            }
            finally
            {
                File.WriteAllText(nodeIni, VersionSection);
                ConfigFramework.Initialize();
            }
        }

        [Fact]
        public void AMissingOptionalIniFileLeavesTheOtherSettingsReadable()
        {
            string nodeIni = WriteRepository(string.Empty);
            File.Delete(nodeIni);

            try
            {
                ConfigFramework.Initialize();
                Assert.False(ConfigFramework.GetBool(new Guid("56e2fb35-79d2-41d0-aac5-09e9ff9c7ff9")));
            }
            finally
            {
                File.WriteAllText(nodeIni, VersionSection);
                ConfigFramework.Initialize();
            }
        }

        // Points the settings file beside the binaries at a repository folder and writes the
        // repository's default settings there (the version section, UseSpeex off and the given
        // sections); returns the path of the node's settings file, which is left to the caller.
        private static string WriteRepository(string moreDefaults)
        {
            string bin = Path.GetDirectoryName(typeof(ConfigFramework).Assembly.Location);
            string repository = Path.Combine(bin, "ConfigRepository");
            Directory.CreateDirectory(repository);
            File.WriteAllText(Path.Combine(bin, "1367469402"), "[1367469379]\r\n1367469420=" + repository + "\r\n");
            File.WriteAllText(Path.Combine(repository, "1367469298"), VersionSection + "[PELVOVAN.Core]\r\nUseSpeex=false\r\n" + moreDefaults);
            return Path.Combine(repository, "PELVOVANNode.config.ini");
        }
    }
}
