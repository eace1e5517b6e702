/*
 * Persists the reporting group grid layout as XML in an application setting, restoring it on
 * construction and saving it in StoreLayout, which always returns true.
 */
using PELVOVAN.Apps.Administration.Properties;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public class ReportingGroupGridLayoutProvider : LayoutProvider
    {
        public ReportingGroupGridLayoutProvider()
        {
            LayoutFromXml(Settings.Default.ReportingGroupGridLayout);
        }
        public override bool StoreLayout()
        {
            Settings.Default.ReportingGroupGridLayout = LayoutToXml();
            Settings.Default.Save();
            return true;
        }
    }
}
