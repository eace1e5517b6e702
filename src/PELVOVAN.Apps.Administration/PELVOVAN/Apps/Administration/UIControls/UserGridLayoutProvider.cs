/*
 * Builds a grid layout from the UserGridLayout application setting when constructed. StoreLayout
 * writes the serialized layout back to that setting, saves the settings and always returns true.
 */
namespace PELVOVAN.Apps.Administration.UIControls
{
    public class UserGridLayoutProvider : LayoutProvider
    {
        public UserGridLayoutProvider()
        {
            LayoutFromXml(Properties.Settings.Default.UserGridLayout);
        }

        public override bool StoreLayout()
        {
            Properties.Settings.Default.UserGridLayout = LayoutToXml();

            Properties.Settings.Default.Save();
            return true;
        }
    }
}
