using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using PELVOVAN.Apps.Administration.Properties;
using PELVOVAN.Apps.Administration.UIControls;
using Xunit;

namespace PELVOVAN.Tests.Administration
{
    // The saved grid layouts: plain XML-serialized classes, no WPF type is loaded.
    public class DataGridLayoutTests
    {
        private static DataGridLayout Load(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (DataGridLayout)new XmlSerializer(typeof(DataGridLayout)).Deserialize(reader);
            }
        }

        [Fact]
        public void StoredUserGridLayoutLoadsAndUpdatesTheColumnNamed()
        {
            DataGridLayout layout = Load(Settings.Default.UserGridLayout);
            ColumnLayout logonName = layout.LayoutDefinitions.Find(c => c.ColName == "LogonName");

            Assert.Equal("Logon Name", logonName.ColDisplayName);
            layout.Update("Logon Name", 3, 150, true, false, ListSortDirection.Descending);

            Assert.Equal(3, logonName.ColIndex);
            Assert.Equal(150, logonName.ColWidth);
            Assert.True(logonName.IsHidden);
            Assert.Equal(ListSortDirection.Descending, logonName.SortDirection);
        }

        [Fact]
        public void LayoutStoredInSeveralDefinitionBlocksLoadsEveryColumn()
        {
            // The adaptation store's stored layout gives each column its own block.
            DataGridLayout layout = Load(Settings.Default.AdaStoreGridLayout);

            Assert.Equal(10, layout.LayoutDefinitions.Count);
            Assert.Equal(9, layout.LayoutDefinitions.Find(c => c.ColName == "SpeechDocumentId").ColIndex);
        }

        [Fact]
        public void ColumnWithoutDisplayNameIsShownAndMatchedUnderItsName()
        {
            DataGridLayout layout = Load(Settings.Default.UserGridLayout);
            ColumnLayout gender = layout.LayoutDefinitions.Find(c => c.ColName == "Gender");

            Assert.Equal("Gender", gender.ColDisplayName);
            layout.Update("Unknown", 99, 1, true, true, null);
            layout.Update("Gender", 42, 1, false, false, null);

            Assert.Equal(42, gender.ColIndex);
            Assert.DoesNotContain(layout.LayoutDefinitions, c => c.ColIndex == 99);
        }
    }
}
