/*
 * A WPF user control that loads its markup-defined content when constructed and lets callers
 * replace the text shown in its IconText element.
 */
namespace Graphics
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;


    /// <summary>
    /// AppIcon
    /// </summary>
    public sealed partial class AppIcon : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public AppIcon()
        {
            // Loads the markup and connects named elements such as IconText, which SetText relies
            // on.
            this.InitializeComponent();
        }

        public void SetText(string str)
        {
            this.IconText.Text = str;
        }
    }
}
