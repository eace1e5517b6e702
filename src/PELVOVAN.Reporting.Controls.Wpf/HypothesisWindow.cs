/*
 * WPF window whose only behavior is loading its markup-defined content.
 */
using System.Windows.Controls;

namespace PELVOVAN.Reporting.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for Hypothesis_Testing_Window.xaml
    /// </summary>
    public partial class HypothesisWindow : System.Windows.Window
    {
        public HypothesisWindow()
        {
            // Loads the markup content; nothing declared there exists before this call.
            this.InitializeComponent();
        }
    }
}
