/*
 * Keeps the new-word-location grid layout as XML in an application setting: the constructor
 * restores it, and StoreLayout writes it back, saves and always returns true.
 */
using PELVOVAN.Apps.Administration.Properties;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public class NewWordLocationGridLayoutProvider : LayoutProvider
    {
        public NewWordLocationGridLayoutProvider()
        {
            LayoutFromXml(Settings.Default.NewWordLocationGridLayout);            
        }
        public override bool StoreLayout()
        {
            Settings.Default.NewWordLocationGridLayout = LayoutToXml();
            Settings.Default.Save();
            return true;
        }
    }
}
