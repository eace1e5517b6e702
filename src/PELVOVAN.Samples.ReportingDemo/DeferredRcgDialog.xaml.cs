/*
 * Collects a file, author, reporting group, job name and priority, and submits a speech document
 * for deferred recognition through the workflow factory. The constructor fills the priority list
 * and records whether the file is an existing speech document or raw audio. That flag decides when
 * the document is built: when browsing (from the file, with author and group locked) or when
 * submitting (from the text fields). For speech documents the document field is set only by
 * browsing. A successful submit sets DialogResult to true, which closes the modal dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Win32;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Workflow;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for DeferredRcgDialog.xaml
    /// </summary>
    public partial class DeferredRcgDialog : Window
    {
        /// <summary>
        /// Set from the constructor's isSpeechDocument argument and fixed for the dialog's
        /// lifetime; true means the chosen file is loaded as a speech document instead of being
        /// wrapped as audio.
        /// </summary>
        private bool submitSD;
        /// <summary>
        /// Set in ButtonBrowse_Click for speech documents or in ButtonSubmit_Click for audio, then
        /// handed to the deferred-recognition submit.
        /// </summary>
        private SpeechDocument speechDocumentToSubmit;

        public DeferredRcgDialog(string filter, string fileSelectionText, bool isSpeechDocument)
        {
            InitializeComponent();
            // Every value of the priority enum becomes a combo item in declaration order, and
            // index 0 is then selected, so a priority is chosen before the user touches the list.
            foreach (var prioValue in Enum.GetValues(typeof(DeferredRecognitionPriorities)))
                this.comboBoxPriority.Items.Add(prioValue);
            comboBoxPriority.SelectedIndex = 0;
            this.FileFilter = filter;
            label1.Content = fileSelectionText;
            submitSD = isSpeechDocument;
        }

        public string ReportingGroup { get; set; }

        /// <summary>
        /// Filter string passed to the open-file dialog in ButtonBrowse_Click, in that dialog's
        /// "label|pattern" pair format.
        /// </summary>
        public string FileFilter { get; set; }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = this.FileFilter;
            openFileDialog.RestoreDirectory = true;
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                this.textBoxFilePath.Text = openFileDialog.FileName;
                // Speech documents carry their own author and reporting group, so those fields are
                // filled from the file and cannot be edited: the document is submitted as it is.
                if (submitSD)
                {
                    this.speechDocumentToSubmit = new SpeechDocument(textBoxFilePath.Text);
                    this.textBoxAuthor.Text = this.speechDocumentToSubmit.Info.AuthorName;
                    this.textBoxReportingGroup.Text = this.speechDocumentToSubmit.Info.ReportingGroupName;
                    this.textBoxAuthor.IsReadOnly = this.textBoxReportingGroup.IsReadOnly = true;
                }
                // A job name the user has already typed is kept; only an empty or whitespace name
                // is replaced, e.g. a chosen file dictation.wav gives the job name dictation.wav.
                if (string.IsNullOrWhiteSpace(this.textBoxJobName.Text))
                    this.textBoxJobName.Text = System.IO.Path.GetFileName(openFileDialog.FileName);
            }
        }       

        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            // With an empty path nothing is submitted and the dialog stays open.
            if (this.textBoxFilePath.Text != string.Empty)
            {
                try
                {
                    DeferredRecognitionPriorities prio;
                    // For audio the document is built at submit time from the current fields.
                    if (!submitSD)
                        this.speechDocumentToSubmit = new SpeechDocument(textBoxFilePath.Text, this.textBoxAuthor.Text, this.textBoxReportingGroup.Text, this.checkBoxTelephony.IsChecked == true);
                    try
                    {
                        // Unboxing a null SelectedItem throws, so with nothing selected the catch
                        // falls back to the enum's default value.
                        prio = (DeferredRecognitionPriorities)comboBoxPriority.SelectedItem;
                    }
                    catch
                    {
                        prio = default(DeferredRecognitionPriorities);
                    }
                    WorkflowFactory.DeferredRecognition.Submit(speechDocumentToSubmit, prio, textBoxJobName.Text);
                    this.DialogResult = true;
                }
                catch (PELVOVANUnsupportedDataFormatException)
                {
                    // DialogResult is left unset here, so the dialog stays open for another file;
                    // other failures set it to false, which closes the dialog.
                    MessageBox.Show(string.Format("Submitting file {0} for deferred recognition failed due to unsupported audio format.",
                                                    textBoxFilePath.Text));
                }
                catch
                {
                    MessageBox.Show(string.Format("Submitting file {0} for deferred recognition failed.",
                                                    textBoxFilePath.Text));
                    this.DialogResult = false;
                }
            }
        }
    }
}
