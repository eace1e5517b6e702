using System.Linq;
using PELVOVAN.Apps.Administration.Properties;

namespace PELVOVAN.Apps.Administration.UIControls
{
    /// <summary>
    /// Wrapper for layout provider methods materializing the use of settings-file for layout-persistence.
    /// </summary>
    public class WorkflowInfoGridLayoutProvider : LayoutProvider
    {
        /// <summary>
        /// Constructor. Loads the layout from the settings-file.
        /// </summary>
        public WorkflowInfoGridLayoutProvider()
        {
            // The layout is restored from the settings value on construction, so a layout stored
            // by StoreLayout is applied the next time this provider is created.
            this.LayoutFromXml(Settings.Default.WorkflowInfoGridLayout);
        }

        /// <summary>
        /// Stores the layout in the settings-file.
        /// </summary>
        /// <returns>Always 'true'.</returns>
        public override bool StoreLayout()
        {
            Settings.Default.WorkflowInfoGridLayout = this.LayoutToXml();
            // Without Save the new layout lives only in memory and is lost when the application
            // exits.
            Settings.Default.Save();
            return true;
        }
    }
}
