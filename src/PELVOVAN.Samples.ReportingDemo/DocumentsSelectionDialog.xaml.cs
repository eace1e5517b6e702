/*
 * Dialog that collects the path of a SpeechDocument (.sd) and, optionally, of a Word document
 * (.docx). A check box enables or disables the WordSelection area, and the browse buttons write
 * the chosen file names into the path text boxes. After OK sets DialogResult to true, the caller
 * reads the paths through SDPath, DocPath and WordDocSpecified.
 */
using Microsoft.Win32;
using System.Windows;

namespace PELVOVAN.Samples.ReportingDemo
{

    public partial class DocumentsSelectionDialog : Window
    {
        public DocumentsSelectionDialog()
        {
            InitializeComponent();

            textBoxInfo.Text =
"This feature is intended for testing purposes only. It shows how to open a " +
"SpeechDocument in a hidden MSWord application. \n\n" +
"In the sample the MSWord document is loaded in hidden MSWord application " +
"and made visible later. This allows to e.g. populate merge fields before " +
"MSWord gets visible. \n\n" +
"If specified the MSWord document is used. It needs to match to the " +
"SpeechDocument. If not specified the MSWord document stored inside the " +
"SpeechDocument is used.";
        }

        public string SDPath()
        {            
            return speechDocumentPath.Text;
        }

        public string DocPath()
        {
            return wordDocumentPath.Text;
        }

        /// <summary>
        /// True only when the Word selection is enabled and a path is entered; a path typed in and
        /// then unchecked counts as not specified, although DocPath still returns it.
        /// </summary>
        public bool WordDocSpecified()
        {
            return (WordSelection.IsEnabled && !string.IsNullOrEmpty(wordDocumentPath.Text));
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            WordSelection.IsEnabled = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            WordSelection.IsEnabled = false;
        }

        private void SDSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            // Limits the picker to .sd files; DocumentSelect_Click does the same for .docx.
            dlg.Filter = "SpeechDocument (*.sd)|*.sd";
            dlg.RestoreDirectory = true;
            
            // ShowDialog returns a nullable bool, so cancelling or closing leaves the previously
            // entered path unchanged.
            if (dlg.ShowDialog() == true)
            {
                speechDocumentPath.Text = dlg.FileName;
            }

        }

        private void DocumentSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "MSWord document (*.docx)|*.docx";
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == true)
            {
                wordDocumentPath.Text = dlg.FileName;
            }

        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
