namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using PELVOVAN.Internal.Common.Utils;

    /// <summary>
    /// Interaction logic for RTFEditorControl.xaml
    /// </summary>
    public partial class RTFEditorControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the RTFEditorControl class.
        /// </summary>
        public RTFEditorControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Method to append text to the rich text control.
        /// </summary>
        /// <param name="text">text to add</param>
        public void AppendText(string text)
        {
            // Adds after the existing content as plain text; no RTF parsing happens here.
            this.Box.AppendText(text);
        }

        /// <summary>
        /// Method to replace the text of the rich text control.
        /// </summary>
        /// <param name="text">text to add</param>
        public void SetText(string text)
        {
            // Removing all blocks clears formatting as well as text before the new text goes in.
            this.Box.Document.Blocks.Clear();
            this.Box.AppendText(text);
        }

        /// <summary>
        /// Method to replace the text of the rich text control with RTF data.
        /// </summary>
        /// <param name="textArray">text to add</param>
        public void SetText(byte[] textArray)
        {
            try
            {
                using (System.IO.Stream stream = new System.IO.MemoryStream(textArray))
                {
                    // Clearing first leaves the selection covering an empty document, so the load
                    // below replaces all content instead of inserting at the caret.
                    this.SetText(string.Empty);
                    // Loading through the selection puts the RTF where the selection is, which
                    // after the clear is the whole document.
                    this.Box.Selection.Load(stream, DataFormats.Rtf);
                }
            }
            catch (Exception ex)
            {
                // Malformed RTF or null input ends here; the user sees an error dialog and the
                // method returns without rethrowing, leaving the box cleared.
                string warningMessageBarInfo = StringResourceHelper.GetString(StringLookup.jk(1707408092));
                ApplicationLogger.ShowErrorDialog(ex, warningMessageBarInfo, System.Windows.MessageBoxImage.Error, true);
            }            
        }

        /// <summary>
        /// Gets text that has been added from the rich text control
        /// </summary>
        /// <returns>the text typed in by the user</returns>
        public byte[] GetText()
        {
            byte[] data = null;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // The end is moved back to the last insertion position so the trailing empty
                // paragraph WPF keeps at the document end is not saved.
                TextRange range = new TextRange(this.Box.Document.ContentStart, this.Box.Document.ContentEnd.GetInsertionPosition(LogicalDirection.Backward));
                range.Save(ms, DataFormats.Rtf);
                // ToArray copies the bytes out so they remain usable after the stream is disposed.
                data = ms.ToArray();
            }

            return data;
        }

        /// <summary>
        /// Callback function when the user wants to import an RTF file into the control.
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">event arguments</param>
        private void ImportRTF_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = StringLookup.jk(1707403763);
            dlg.DefaultExt = StringLookup.jk(1707403265);
            string filters = StringResourceHelper.GetString(StringLookup.jk(1707403281));
            dlg.Filter = filters;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Open document
                string filename = dlg.FileName;

                try
                {
                    // The wait cursor is reset in the finally block so a failing load cannot leave
                    // it stuck.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    // A file deleted after the dialog closed is skipped silently.
                    if (System.IO.File.Exists(filename))
                    {
                        // The range covers the whole document, so a successful load replaces
                        // everything in the box.
                        TextRange range = new TextRange(this.Box.Document.ContentStart, this.Box.Document.ContentEnd);

                        // Open the file as a stream.
                        using (System.IO.FileStream fStream = new System.IO.FileStream(filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                        {
                            try
                            {
                                // Load failures are reported to the user here and not rethrown, so
                                // the cursor reset still runs.
                                range.Load(fStream, DataFormats.Rtf);      
                            }
                            catch (Exception ex)
                            {
                                string warningMessageBarInfo = StringResourceHelper.GetString(StringLookup.jk(1707403296));
                                ApplicationLogger.ShowErrorDialog(ex, warningMessageBarInfo, MessageBoxImage.Error, false);
                            }
                        }
                    }
                }
                finally
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }        
    }
}
