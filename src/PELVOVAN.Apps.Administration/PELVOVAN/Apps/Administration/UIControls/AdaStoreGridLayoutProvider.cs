/*
 * Loads the grid layout from the XML held in application settings on construction. StoreLayout
 * writes the current layout back and saves the settings, returning true without checking the save.
 */
using PELVOVAN.Apps.Administration.Properties;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public class AdaStoreGridLayoutProvider : LayoutProvider
    {
        public AdaStoreGridLayoutProvider()
        {
            LayoutFromXml(Settings.Default.AdaStoreGridLayout);
        }

        public override bool StoreLayout()
        {
            Settings.Default.AdaStoreGridLayout = LayoutToXml();
            Settings.Default.Save();

            return true;
        }
    }
}
