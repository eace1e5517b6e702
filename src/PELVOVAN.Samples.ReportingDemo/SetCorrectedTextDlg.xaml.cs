using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PELVOVAN.Reporting;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for SetCorrectedTextDlg.xaml
    /// </summary>
    public partial class SetCorrectedTextDlg : Window
    {
        public SetCorrectedTextDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the <see cref="ButtonBase.Click"/> event of the <see cref="SpeechDocumentToBrowse"/> button
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">The event data</param>
        private void SpeechDocBrowse_Click(object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            // An empty result means the user cancelled, so the box keeps whatever path it already
            // held.
            if((path = FileBrowse(@"SpeechDocument (*.sd)|*.sd")) != string.Empty)
            {
                SpeechDocumentPath.Text = path;
            }
        }

        /// <summary>
        /// Handles the <see cref="ButtonBase.Click"/> event of the <see cref="TextFileToBrowse"/> button
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">The event data</param>
        private void TextFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            if ((path = FileBrowse(@"SpeechDocument (*.txt)|*.txt")) != string.Empty)
            {
                TextFilePath.Text = path;
            }
        }

        /// <summary>
        /// Handles the <see cref="ButtonBase.Click"/> event of the <see cref="ResultFileToBrowse"/> button
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">The event data</param>
        private void CorrectedFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            // An open-file dialog only offers existing files, so a new target file must be typed
            // into the box by hand.
            if ((path = FileBrowse(@"SpeechDocument (*.sd)|*.sd")) != string.Empty)
            {
                CorrectedDocFilePath.Text = path;
            }
        }

        /// <summary>
        /// Executes a file browse operation
        /// </summary>
        /// <param name="filter">The filter used</param>
        /// <returns>The file path or an empty string</returns>
        private string FileBrowse(string filter)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filter;
            // Puts the process's current directory back after the dialog closes, so relative paths
            // elsewhere are not changed by browsing.
            dlg.RestoreDirectory = true;

            // ShowDialog returns a nullable bool; a null result counts as a cancel, and the method
            // then returns an empty string.
            if(dlg.ShowDialog().GetValueOrDefault() == true)
            {
                return dlg.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Handles the <see cref="ButtonBase.Click"/> event of the OK button
        /// </summary>
        /// <param name="sender">The event source</param>
        /// <param name="e">The event data</param>
        private void SetCorrectedText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // File.Exists also returns false for malformed or inaccessible paths, so these all
                // get the same message.
                if (string.IsNullOrEmpty(SpeechDocumentPath.Text) ||
                    !System.IO.File.Exists(SpeechDocumentPath.Text))
                {
                    MessageBox.Show("Speech document path is incorrect", this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                if (string.IsNullOrEmpty(TextFilePath.Text) ||
                    !System.IO.File.Exists(TextFilePath.Text))
                {
                    MessageBox.Show("Text file path is incorrect", this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Only emptiness is checked here, because the target may be a file that does not
                // exist yet.
                if (string.IsNullOrEmpty(CorrectedDocFilePath.Text))
                {
                    MessageBox.Show("Corrected docuent path is incorrect", this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Nothing is written until all three steps succeed; a failure in loading, reading
                // or applying the text goes to the catch block and no output is saved.
                SpeechDocument sd = new SpeechDocument(SpeechDocumentPath.Text);

                string textFile = System.IO.File.ReadAllText(TextFilePath.Text);

                sd.SetCorrectedText(textFile);

                sd.Save(CorrectedDocFilePath.Text);

                // Setting DialogResult closes the modal dialog; on a failed check or an error the
                // dialog stays open so the paths can be changed.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Formatting the exception uses its ToString, so the message also shows the type
                // and stack trace.
                MessageBox.Show(string.Format("Unexpected error during setting corrected text. [ex={0}]", ex),
                                this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
    }
}
