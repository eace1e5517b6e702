/*
 * Dialog for editing two settings: whether the SpeechDocument is saved on each session-idle point,
 * and the folder for those saves. The constructor copies both settings into the controls and
 * substitutes a temp-path folder when none is stored. Browse lets the user pick a folder through
 * the WinForms folder dialog. When the checkbox control is enabled, OK rejects an empty folder,
 * writes both values back to Settings.Default and sets a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using PELVOVAN.Reporting.Controls;
using System.Windows.Forms;
using System.IO;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for TestingIntermediateSaveDlg.xaml
    /// </summary>
    public partial class TestingIntermediateSaveDlg : Window
    {
        public TestingIntermediateSaveDlg()
        {
            InitializeComponent();

           
            checkBoxIntermediateSaveEnabled.IsChecked = Properties.Settings.Default.IntermediateSDSaveEnabled;
            // A stored empty folder falls back to a folder under the temp path, e.g. a temp path
            // of C:\Temp\ gives C:\Temp\PELVOVAN\IntermediateSDs.
            if (Properties.Settings.Default.IntermediateSDSaveFolder != string.Empty)
            {
                intermediateSaveFolder.Text = Properties.Settings.Default.IntermediateSDSaveFolder;
            }
            else
            {
                intermediateSaveFolder.Text = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PELVOVAN", "IntermediateSDs");
            }
            
            textBoxInfo.Text = "This feature is intended for testing purposes only to help retesting and tracking down SpeechDocument issues.\n\n" +
                                "If enabled, the SpeechDocument is saved to the specified folder upon each SessionIdle event.\n\n" +
                                "NOTE: intermediate save is done quite aggressively, this can lead to decreased performance for fast start/stop operations.\n" +
                                "Red font color of the reporting mode in the title bar indicates that feature is enabled.";

        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog sdSaveFolderBrowseDialog = new FolderBrowserDialog();
            // Opening the browser at the displayed folder lets the user adjust the current choice.
            sdSaveFolderBrowseDialog.SelectedPath = intermediateSaveFolder.Text;
            sdSaveFolderBrowseDialog.ShowNewFolderButton = true;
            DialogResult retDlgBrowseRes = sdSaveFolderBrowseDialog.ShowDialog();
            // Cancel or close leaves the folder text unchanged.
            if (retDlgBrowseRes == System.Windows.Forms.DialogResult.OK)
            {
                intermediateSaveFolder.Text = sdSaveFolderBrowseDialog.SelectedPath;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxIntermediateSaveEnabled.IsEnabled)
            {
                // Only an exactly empty string is rejected, so text with just spaces passes.
                if (intermediateSaveFolder.Text == string.Empty)
                {
                    System.Windows.MessageBox.Show("Please specify a folder to be used for intermediate save operations");
                    // Returning here leaves the window open and the settings untouched.
                    return;
                }
                // IsChecked is a nullable bool, and Value assumes the box is not in the
                // indeterminate state.
                Properties.Settings.Default.IntermediateSDSaveEnabled = checkBoxIntermediateSaveEnabled.IsChecked.Value;
                // These values are only assigned to Settings.Default, and nothing in this dialog
                // calls Save.
                Properties.Settings.Default.IntermediateSDSaveFolder = intermediateSaveFolder.Text;
                

                // For a window shown with ShowDialog, setting DialogResult closes it and makes
                // ShowDialog return true.
                this.DialogResult = true;
            }
        }
        
    }
}
