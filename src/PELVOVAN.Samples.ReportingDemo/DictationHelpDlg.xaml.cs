/*
 * A window that only loads its XAML layout, so everything it shows comes from that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for DictationHelpDlg.xaml
    /// </summary>
    public partial class DictationHelpDlg : Window
    {
        public DictationHelpDlg()
        {
            InitializeComponent();
        }
    }
}
