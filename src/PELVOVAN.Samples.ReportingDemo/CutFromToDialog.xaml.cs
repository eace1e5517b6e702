/*
 * Dialog window whose button click closes it with a true DialogResult, so the caller's ShowDialog
 * returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class CutFromToDialog : Window
    {
        public CutFromToDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

    }
}
