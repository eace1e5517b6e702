/*
 * Dialog that lets the user pick a speech document file and submit it for adaptation, either
 * locally or to a remote frontend at a URI typed into the dialog. The mode buttons set a flag and
 * enable or disable the URI box. Submit reads that flag to choose the workflow. It sets
 * DialogResult true on success, or false after showing an error.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PELVOVAN.Reporting;
using PELVOVAN.Workflow;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for AdaptationDlg.xaml
    /// </summary>
    public partial class AdaptationDlg : Window
    {
        /// <summary>
        /// False by default, so submissions go to the local workflow until the remote mode button
        /// is clicked.
        /// </summary>
        private bool _isRemote;

        public AdaptationDlg()
        {
            InitializeComponent();
        }

        #region EventHandlers

        #region Submit Controls

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
                                            {
                                                Title = "Select Speech Document To Submit for Adaptation",
                                                Filter = "Speech Document Files (*.sd)|*.sd",
                                                RestoreDirectory = true
                                            };

            // ShowDialog returns a nullable bool; only an explicit confirmation updates the path,
            // so cancelling leaves it unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                textBoxFilePath.Text = openFileDialog.FileName;
            }
        }

        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            // An empty path does nothing and leaves the dialog open.
            if (textBoxFilePath.Text != string.Empty)
            {
                try
                {
                    SpeechDocument speechDocument = new SpeechDocument(textBoxFilePath.Text);
                    if (!_isRemote)
                    {
                        WorkflowFactory.Adaptation.Submit(speechDocument);
                    }
                    else
                    {
                        // The URI text is passed as typed, with no validation here.
                        WorkflowFactory.RemoteAdaptation.Submit(speechDocument, frontendRemoteURI.Text);
                    }
                    DialogResult = true;
                }
                catch
                {
                    // Any exception, whether from loading the file or from submission, ends up
                    // here.
                    MessageBox.Show(string.Format("Submitting file {0} for adaptation failed.", textBoxFilePath.Text));
                    DialogResult = false;
                }
            }
        }

        #endregion

        #region ReportingMode
        private void Frontend_Click(object sender, RoutedEventArgs e)
        {
            _isRemote = false;
            // Disabling the URI box shows that its value is ignored in local mode.
            frontendRemoteURI.IsEnabled = false;
        }

        private void FrontendRemote_Click(object sender, RoutedEventArgs e)
        {
            _isRemote = true;
            frontendRemoteURI.IsEnabled = true;
        }
        #endregion

        #endregion
    }
}
