/*
 * Builds a grid layout from the UnknownWordGridLayout application setting when constructed.
 * StoreLayout serializes the layout back into that setting, saves the settings and always returns
 * true.
 */
namespace PELVOVAN.Apps.Administration.UIControls
{
    public class UnknownWordGridLayoutProvider : LayoutProvider
    {
        public UnknownWordGridLayoutProvider()
        {
            LayoutFromXml(Properties.Settings.Default.UnknownWordGridLayout);
        }

        public override bool StoreLayout()
        {
            Properties.Settings.Default.UnknownWordGridLayout = LayoutToXml();

            Properties.Settings.Default.Save();
            return true;
        }
    }
}
