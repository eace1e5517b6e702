/*
 * Persists the node grid layout as XML in an application setting, restoring it on construction and
 * saving it in StoreLayout, which always returns true.
 */
using PELVOVAN.Apps.Administration.Properties;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public class NodeGridLayoutProvider : LayoutProvider
    {
        public NodeGridLayoutProvider()
        {
            LayoutFromXml(Settings.Default.NodeGridLayout);
            
        }
        public override bool StoreLayout()
        {
            Settings.Default.NodeGridLayout = LayoutToXml();
            Settings.Default.Save();
            return true;
        }
    }
}
