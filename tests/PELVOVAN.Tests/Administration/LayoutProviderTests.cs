using System.IO;
using System.Xml.Serialization;
using PELVOVAN.Apps.Administration.Properties;
using PELVOVAN.Apps.Administration.UIControls;
using Xunit;

namespace PELVOVAN.Tests.Administration
{
    // LayoutFromXml/LayoutToXml name WPF's MessageBoxImage in their error branch, so Mono cannot
    // compile them: the layout is loaded here as they load it (XmlSerializer, then localization on).
    public class LayoutProviderTests
    {
        private sealed class UserGridTestLayoutProvider : LayoutProvider
        {
            public override bool StoreLayout()
            {
                return false;
            }
        }

        [Fact]
        public void LocalizedGridShowsStoredDisplayNamesWhereNoTextExists()
        {
            UserGridTestLayoutProvider provider = new UserGridTestLayoutProvider();
            using (StringReader reader = new StringReader(Settings.Default.UserGridLayout))
            {
                provider.Layout = (DataGridLayout)new XmlSerializer(typeof(DataGridLayout)).Deserialize(reader);
            }
            provider.Layout.ActivateLocalization(true, "UserGrid");

            // No text exists for "UserGrid_LogonName": the stored display name is shown, and a
            // column stored without one is shown under its name.
            Assert.Equal("Logon Name", provider.GetDisplayHeader("LogonName"));
            Assert.Equal("Gender", provider.GetDisplayHeader("Gender"));
            Assert.Equal("NotAColumn", provider.GetDisplayHeader("NotAColumn"));
            Assert.True(provider.IsHidden("CustomGuid"));
            Assert.False(provider.IsHidden("NotAColumn"));
        }
    }
}
