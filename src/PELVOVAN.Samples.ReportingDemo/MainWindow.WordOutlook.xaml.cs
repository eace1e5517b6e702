/*
 * Binds an already open Word document or Outlook inspector to the reporting session and opens a
 * matching SpeechDocument, alongside helpers for sample text, field tracing and view menu state. A
 * command handler calls OpenWordBasedSdInExistingWindow, which refuses to run while a session is
 * open, lets the user pick an item from the running application through one of the two Bind
 * methods, and only after a successful bind asks for a .sd file and calls OpenSession. Both Bind
 * methods register the picked item under the control identifier "Word", so the caller's cleanup
 * covers either source. Exceptions raised along this path reach the user as message boxes in the
 * command handlers.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows.Input;
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using System.Linq;
using _Word = Microsoft.Office.Interop.Word;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Reporting;
using System.Diagnostics;
using _Outlook = Microsoft.Office.Interop.Outlook;

using Microsoft.Win32;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IDisposable
    {
        // The running Word / Outlook instance whose open document is bound; released after binding.
        private _Word.Application _wordApplicationObject;
        /// <summary>
        /// Running Outlook instance, set in BindSelectedOutlookMailItem and used to list its open
        /// inspectors.
        /// </summary>
        private _Outlook.Application _outlookApplicationObject;

        #region Helper

        /// <summary>
        /// enumerates all devexpress fields and writes their code/result/hidden state to the trace output
        /// (verification tool, not integral part of the product)
        /// </summary>
        /// <param name="devexRichText">active DevExpress RichTextEdit control</param>
        private void ListFields(Control devexRichText)
        {
            System.Diagnostics.Trace.WriteLine("UpdateDXFields - pre: field enumeration");
            // Running index printed with each field, starting at 0 for the first field of the
            // document.
            int cnt = 0;
            foreach (dynamic field in ((dynamic)devexRichText).Document.Fields)
            {
                string code1;
                string result1;
                string hidden1;

                // The hidden state can only be read through a character-properties object for the
                // result range, which must be closed again with EndUpdateCharacters after the
                // trace line is written.
                dynamic characters = ((dynamic)devexRichText).Document.BeginUpdateCharacters(field.ResultRange);

                code1 = ((dynamic)devexRichText).Document.GetText(field.CodeRange);

                result1 = ((dynamic)devexRichText).Document.GetText(field.ResultRange);

                // Hidden is nullable, for example when the range is partly hidden, so null is
                // printed as the word "null" rather than calling ToString on it.
                hidden1 = characters.Hidden == null ? "null" : characters.Hidden.ToString();

                System.Diagnostics.Trace.WriteLine(string.Format("UpdateDXFields - Field {0}: code: {1}, result: {2}, hidden: {3}", cnt++, code1, result1, hidden1));

                ((dynamic)devexRichText).Document.EndUpdateCharacters(characters);
            }
        }

        #endregion

        #region Commands and Events
        /// <summary>
        /// binds an active Word document to PELVOVAN
        /// </summary>
        private void OpenInWordCmd(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Exceptions from the whole open sequence, including "A session is already open.",
                // end up here and are shown as a message box without an owner window.
                OpenWordBasedSdInExistingWindow("Word.Application");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void OpenInOutlookCmd(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                OpenWordBasedSdInExistingWindow("Outlook.Application");
            }
            catch (Exception ex)
            {
                // Same flow as the Word command, but the message box is owned by this window.
                MessageBox.Show(this, ex.Message);
            }
        }


        private void OpenWordBasedSdInExistingWindow(string applicationType)
        {
            var success = false;

            // Only one session may exist at a time, so binding is refused before any dialog
            // appears.
            if (_reporting.IsSessionOpen)
            {
                throw new Exception("A session is already open.");
            }

            MessageBox.Show("To test opening an existing SpeechDocument based on Word or Outlook: \n\n1. Open the Word (docx) or Outlook (msg) instance which should be used for PELVOVAN binding\n\n2. Click the 'Ok' button on this dialog\n\n3. Select the corresponding Word or Outlook document within the list.\n\n4. Select the corresponding SpeechDocument within the File selection dialog\n\nIf the Word or Outlook document matches the SpeechDocument content it can be used with PELVOVAN.\n\nIf the Word or Outlook document does not match the SpeechDocument content an exception will be thrown (refer to the 'Integration scenario: Reporting - Frontend Recognition (using Microsoft Word)' for additional information)");


            // An unknown application type matches no case, leaves success false and the method
            // returns without doing anything more.
            switch (applicationType)
            {
                case "Word.Application":
                    success = BindSelectedWordDocument();
                    break;

                case "Outlook.Application":
                    success = BindSelectedOutlookMailItem();
                    break;

                default:
                    break;
            }

            if (success)
            {
                // The file dialog only appears after the user picked and bound a document or
                // inspector.
                var openFileDialog1 = new OpenFileDialog
                {
                    Filter = "SpeechDocuments|*.sd"
                };

                var result = openFileDialog1.ShowDialog();

                if ((result ?? false) && result == true)
                {
                    try
                    {
                        var speechDocument = new SpeechDocument(openFileDialog1.FileName);
                        
                        // OpenSession checks the chosen SpeechDocument against the bound content,
                        // and RequestEditControl is handed over as the callback for edit control
                        // requests.
                        _reporting.OpenSession(speechDocument, RequestEditControl);
                        // Dictation is shown as active once the session is open.
                        m_MenuItemSetDictationStateActivated.IsChecked = true;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // The element bound earlier is released on failure, and any error from
                            // that release is swallowed so the original failure is the one
                            // reported.
                            _reporting.ReleaseSpeechEnabledUIElement("Word");
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch
                        {
                            // Nothing (Doing this because the session could not be opened successfully has priority)
                        }

                        // Only the message of the original exception is carried into the new one.
                        throw new Exception("Failed to open the selected SpeechDocument: " + ex.Message);
                    }

                }
                else
                {
                    // No speech document was chosen, so the "Word" element bound earlier and its
                    // control entry are released again.
                    _reporting.ReleaseSpeechEnabledUIElement("Word");
                    // ToList takes a snapshot so entries can be removed from _controlList while
                    // looping; every entry with the identifier "Word" is removed, including
                    // duplicates.
                    foreach (var control in _controlList.Where(c => c.ControlIdentifier == "Word").ToList())
                    {
                        _controlList.Remove(control);
                    }
                }
            }
        }

        private bool BindSelectedWordDocument()
        {
            Document wordDocument = null;
                var bindingResult = false;
            try
            {
                // Brings the main window back to the foreground before the document list dialog
                // opens.
                System.Windows.Application.Current.MainWindow.Activate();

                // GetActiveObject attaches to the Word instance that is already running; it throws
                // a COMException when none is registered, which the catch below turns into a
                // message.
                _wordApplicationObject = (_Word.Application)Marshal.GetActiveObject("Word.Application");

                var wordDocumentListWindow = new WordDocumentListWindow
                {
                    Documents = _wordApplicationObject.Documents.OfType<Document>().Select(document => (object)document).ToList()
                };


                var result = wordDocumentListWindow.ShowDialog();

                if ((result ?? false) && result == true)
                {
                    wordDocument = (Document)wordDocumentListWindow.SelectedWordDocument;

                    // Binding and the control entry happen only when the user confirmed the
                    // dialog; a cancelled dialog leaves both untouched and the method returns
                    // false.
                    _reporting.BindSpeechEnabledUIElement(wordDocument);
                    _controlList.Add(new ControlDescription { ControlIdentifier = "Word", ControlType = ControlDescription.Type.MicrosoftWord, Phrases = new string[] { } });
                }

                // DialogResult holds the same value ShowDialog returned, so this is true exactly
                // when the selection above was bound.
                if ((wordDocumentListWindow.DialogResult ?? false) &&
                    wordDocumentListWindow.DialogResult == true)
                {
                    bindingResult = true;
                }
            }
            catch (COMException ex)
            {
                // Releases the COM reference if GetActiveObject got that far before the failure.
                if (_wordApplicationObject != null)
                {
                    Marshal.ReleaseComObject(_wordApplicationObject);
                }
                // The code maps two specific error codes to readable messages; every other
                // COMException is rethrown unchanged with its stack trace.
                if (ex.ErrorCode == -2147221021)
                    throw new Exception("Word is not running.");
                else if (ex.ErrorCode == -2146822347)
                    throw new Exception("No Word Document open.");
                else
                    throw;
            }
            return bindingResult;
        }

        private bool BindSelectedOutlookMailItem()
        {
            _Outlook.Inspector wordDocument = null;
            var bindingResult = false;

            try
            {
                System.Windows.Application.Current.MainWindow.Activate();

                // Attaches to the running Outlook instance; each Inspector in its list is an open
                // item window.
                _outlookApplicationObject = (_Outlook.Application)Marshal.GetActiveObject("Outlook.Application");

                var wordDocumentListWindow = new WordDocumentListWindow
                {
                    Documents = _outlookApplicationObject.Inspectors.OfType<_Outlook.Inspector>().Select(document => (object)document).ToList()
                };


                var result = wordDocumentListWindow.ShowDialog();

                if ((result ?? false) && result == true)
                {
                    wordDocument = (_Outlook.Inspector)wordDocumentListWindow.SelectedWordDocument;

                    _reporting.BindSpeechEnabledUIElement(wordDocument);
                    // The Outlook inspector is registered under the same "Word" identifier and
                    // MicrosoftWord type, so the release in the caller matches it.
                    _controlList.Add(new ControlDescription { ControlIdentifier = "Word", ControlType = ControlDescription.Type.MicrosoftWord, Phrases = new string[] { } });
                }

                if ((wordDocumentListWindow.DialogResult ?? false) &&
                    wordDocumentListWindow.DialogResult == true)
                {
                    bindingResult = true;
                }
            }
            catch (COMException ex)
            {
                if (_wordApplicationObject != null)
                {
                    Marshal.ReleaseComObject(_wordApplicationObject);
                }
                if (ex.ErrorCode == -2147221021)
                    throw new Exception("Word is not running.");
                else if (ex.ErrorCode == -2146822347)
                    throw new Exception("No Word Document open.");
                else
                    throw;
            }
            return bindingResult;
        }


        /// <summary>
        /// Returns fixed sample text for indices 0 to 11; any other index, including a negative
        /// one, returns "replacement".
        /// </summary>
        private string GetReplacementText(int i)
        {
            switch (i)
            {
                case 0:
                    return "Max Mustermann";

                case 1:
                    return "48152659";

                case 2:
                    // The embedded \n makes this a two-line value.
                    return "11 Some Road,Royal Heights\nAuckland, WESTIE 6302";

                case 3:
                    return "098298939";

                case 4:
                    return "22/11/1976";

                case 5:
                    return "Male";

                case 6:
                    return "42115";

                case 7:
                    return "13/09/2012 12:00:00 A.M.";

                case 8:
                    return "13/09/2012 12:00:00 a.m.";

                case 9:
                    return "74851255";

                case 10:
                    return "14/09/2012 12:00:00 a.m.";

                case 11:
                    // Two lines: a line of underscores followed by the name below it.
                    return "____________________\nSmith, William";


                default:
                    return "replacement";
            }
        }

        #endregion


        #region UserInterface

        /// <summary>
        /// All six DevExpress test menu items take the given state; when enabling, the item for the
        /// current view is then disabled again, so the active view cannot be chosen twice.
        /// </summary>
        private void ActivateDXTestMenuItems(bool active)
        {
            m_MenuItemSimpleView.IsEnabled = active;
            m_MenuItemDraftView.IsEnabled = active;
            m_MenuItemPrintlayoutView.IsEnabled = active;
            m_MenuItemCleanDXFields.IsEnabled = active;
            m_MenuItemFillDXFields.IsEnabled = active;
            m_MenuItemUpdateDXFields.IsEnabled = active;

            if (active)
            {
                // Any view type other than "Simple" or "Draft", including null, is treated as
                // print layout.
                if (_currentDXViewType == "Simple")
                {
                    m_MenuItemSimpleView.IsEnabled = false;
                }
                else if (_currentDXViewType == "Draft")
                {
                    m_MenuItemDraftView.IsEnabled = false;
                }
                else
                {
                    m_MenuItemPrintlayoutView.IsEnabled = false;
                }
            }
        }

        #endregion
    }
}
