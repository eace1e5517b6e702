/*
 * Handles the main window's commands, window events and reporting-session lifecycle: opening
 * dialogs, closing or replacing the current session, tracking which edit control holds speech
 * focus, and keeping the font size combo box in step with the caret. The handlers share the fields
 * _reporting, _focusedTextControl, _previousFocusedTextControl, _controlList and the saved caret
 * offset, so focus events must have run before font and caret work can act on a control. Closing a
 * session follows one pattern. If the reporting state is past SessionIdle, a programmatic Stop is
 * issued and a borderless wait window stays up until SessionIdle is seen. CloseSession then runs,
 * and a not-allowed exception leads to AbortSession and process exit. On a remote reconnect the
 * document is retrieved, the user logged off and on again, controls and devices rebuilt, and the
 * document reopened.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Samples.ReportingDemo.Helpers;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opens the submit dialog modally, owned by this window; the nested collection initializer
        /// calls Add on the author combo box's existing Items collection, so _user is appended to
        /// whatever items the dialog already has.
        /// </summary>
        private void TestingSubmitCmd(object sender, ExecutedRoutedEventArgs e)
        {
            TestingSubmitDlg dlg = new TestingSubmitDlg
            {
                Owner = this,
                comboBoxAuthor = { Items = { _user } }
            };

            dlg.ShowDialog();
        }

        /// <summary>
        /// Same pattern as TestingSubmitCmd for the training dialog: modal, owned by this window,
        /// with _user appended to the author combo box items.
        /// </summary>
        private void TestingSubmitForTrainingCmd(object sender, ExecutedRoutedEventArgs e)
        {
            TestingTrainingDialog dlg = new TestingTrainingDialog
            {
                Owner = this,
                comboBoxAuthor = { Items = { _user } }
            };

            dlg.ShowDialog();
        }

        private void OpenDictationHelpCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // The help file is looked up by this fixed name in the directory of the running
            // executable, taken from the current process's main module.
            string htmlDocumentFile = "DictationHelp - Medical (English UK).html";  
            // Disposing the Process object at the end of the using block only releases this handle
            // to the current process; it does not end the process.
            using (var curProc = System.Diagnostics.Process.GetCurrentProcess()) {     
                // If the file exists, a non-modal help window is opened, with its browser pointed
                // at the file's full path turned into a file URI by System.Uri.
                if (System.IO.File.Exists(Path.Combine(System.IO.Path.GetDirectoryName(curProc.MainModule.FileName).ToString(), htmlDocumentFile))) {
                    var help = new DictationHelpDlg();
                    help.theBrowser.Source = new System.Uri(Path.Combine(System.IO.Path.GetDirectoryName(curProc.MainModule.FileName).ToString(), htmlDocumentFile));
                    help.Owner = this;
                    help.Show();
                } 
                else {
                    // Otherwise the name is prefixed with the relative setup folder it should be
                    // copied from, and the message shows that path together with the executable's
                    // directory as the target.
                    htmlDocumentFile = "Setup\\Install\\InstallBrivarelSDK\\PELVOVANHelp\\" + htmlDocumentFile;
                    MessageBox.Show(string.Format("This is an experimental feature.\n\nPlease copy the file \n<{0}> \nto the folder \n<{1}> \nand try again.", 
                                                    htmlDocumentFile, Path.GetDirectoryName(curProc.MainModule.FileName).ToString()), "PELVOVAN Dictation Help");
                }
             }
        }

        /// <summary>
        /// Shuts down in a fixed order: close any open session, log off, unhook event handlers,
        /// dispose the reporting object and the workflow factory, then release this window's own
        /// resources and save settings. Every step involving _reporting is skipped when it is null.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_reporting != null) {
                if (_reporting.IsSessionOpen) {
                    try {
                        // Close an open session, possibly writing the document to disk
                        _reporting.CloseSession();

                        ActivateDXTestMenuItems(false);
                    } catch (PELVOVANNotAllowedException) {
                        // possibly the session is not in a state where the session can be closed;
                        // abort the session in this case.
                        _reporting.AbortSession();
                        // Environment.Exit ends the process at once, so none of the remaining
                        // shutdown steps below, including the settings save, run on this path.
                        Environment.Exit(-1);
                    }
                }

                // Logoff is attempted for every state at or beyond LoggedOn, which relies on the
                // ordering of the ReportingStates values. The reporting group is copied into
                // settings first, so it is part of the settings saved at the end.
                if (_reporting.CurrentState.Reporting >= ReportingStates.LoggedOn) {
                    try {
                        Properties.Settings.Default.LastReportingGroup = _reporting.ReportingGroup;
                        _reporting.LogOff();
                    } catch (PELVOVANNotAllowedException) {
                        // Cancelling keeps the window open. Returning here also skips disposal and
                        // the settings save, so all resources stay in place for a later close
                        // attempt.
                        e.Cancel = true;
                        return;
                    }
                }

                // The SessionSwitch handler is only unhooked when running in a remote session;
                // SystemEvents events are static, so a handler left attached keeps this window
                // reachable.
                if (SystemParameters.IsRemoteSession) {
                    SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
                }

                ReportingFactory.UnhandledExceptionEvent -= ReportingFactory_UnhandledExceptionEvent;
                // Disposal happens after the unhandled-exception handler was removed, so that
                // handler no longer reaches this window while the factories are torn down.
                ReportingFactory.Dispose(_reporting);
                Workflow.WorkflowFactory.Dispose();
            }

            // Devices and working-instruction audio are released in the order Dispose(bool) gives.
            Dispose();
            // Runs whether or not _reporting existed, so settings changed elsewhere are persisted
            // on every close that gets this far.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Handles a recognized command-and-control phrase. The NewReport rule is matched by
        /// casting the enum member to int; every other rule only shows its id, name, recognized
        /// text and XML payload in a message box.
        /// </summary>
        private void OnUserCommand(object sender, CommandEventArgs args)
        {
            // The voice command "new report" is confirmed in a message dialog (answered by the
            // commands NewReportOk / NewReportCancel); MainWindow_MessageResult then opens the
            // layout chooser.
            if (args.RuleId == (int)CommandAndControlRules.NewReport)
            {
                // Shown with Show rather than ShowDialog, so this handler returns at once and the
                // answer arrives later through the MessageResult event.
                var dlg = new MessageDialog(_reporting, "New report", "Close the current report and start a new one?") { Owner = this };
                dlg.MessageResult += MainWindow_MessageResult;
                dlg.Show();
                return;
            }

            MessageBox.Show(string.Format("Command recognized.\n[RuleId={0}]\n[RuleName={1}]\n[Text={2}]\n\nXML-content:\n{3}", args.RuleId, args.RuleName, args.Text, args.CommandInfoXML),
                            "Command & Control Demo",
                            System.Windows.MessageBoxButton.OK);
        }

        /// <summary>
        /// Shows the Reason and Details of a problem event in a message box owned by this window;
        /// no state is changed.
        /// </summary>
        private void OnProblem(object sender, ProblemEventArgs problemArgs)
        {
            var message = string.Format("OnProblem event received:\n\n[problemArgs.Reason={0}]\n\n[problemArgs.Details={1}]", problemArgs.Reason, problemArgs.Details);            
            MessageBox.Show(this, message);
        }

        /// <summary>
        /// Reacts to remote desktop session changes. On RemoteDisconnect with an open session, it
        /// first drives the reporting state back to SessionIdle, then saves the RichTextBox caret
        /// and selection. On RemoteConnect it either refreshes an open options dialog or rebuilds
        /// logon, devices, controls and session, restoring the caret afterwards. Other reasons only
        /// write the trace line at the end.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if ((e.Reason == SessionSwitchReason.RemoteDisconnect) && _reporting.IsSessionOpen) 
            {
                // In case app is in a state that needs a specific trigger action before the session can be closed,
                // return focus and issue the stop command programmatically.

                if (ReportingFactory.Reporting.CurrentState.Reporting > ReportingStates.SessionIdle)
                {
                    // Borderless wait window without a taskbar entry, owned by this window; it is
                    // shown modally below and closed by the state handler once SessionIdle is
                    // reached.
                    var waitForSessionIdle = new Window
                    {
                        Height = 200,
                        Width = 300,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        WindowStyle = WindowStyle.None,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Content = new Label { Content = "Stop command issued programmatically. Waiting for state change to ensure proper release of resources." },
                        Owner = this
                    };

                    // The delegate subscribes the PropertyChanged handler before calling Stop, so
                    // a state change raised by Stop is not missed. The handler variable is
                    // declared as null first because a lambda can only refer to itself through an
                    // already declared variable, which it needs to unsubscribe.
                    var doSessionStopManually = new DoSessionStopManually(() =>
                    {
                        System.ComponentModel.PropertyChangedEventHandler reportingStateChangedHandler = null;
                        reportingStateChangedHandler = (o, k) =>
                        {
                            // Every property change is checked, but only a Reporting value of
                            // SessionIdle ends the wait; setting DialogResult to true makes the
                            // pending ShowDialog call return true.
                            if ((o as StatusInformation).Reporting == ReportingStates.SessionIdle)
                            {
                                // unsubscribe
                                if (reportingStateChangedHandler != null)
                                {
                                    _reporting.CurrentState.PropertyChanged -= reportingStateChangedHandler;
                                }
                                waitForSessionIdle.DialogResult = true;
                                waitForSessionIdle.Close();
                            }
                        };
                        _reporting.CurrentState.PropertyChanged += reportingStateChangedHandler;
                        _reportingToolbarExtension.Stop();
                    });

                    // async invocation of our custom dialog (sync causes all kind of termination problems)
                    var dispOp = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, doSessionStopManually);
                    // Wait with timeout in any case anyway:
                    dispOp.Wait(new System.TimeSpan(0, 0, 0, 5));
                    // wait for custom dlg result, spin a bit (optional for better processing of xmls, best used for cpu awareness)
                    while (!waitForSessionIdle.ShowDialog().Value)
                    {
                        // The loop reads ShowDialog's nullable result through Value and exits once
                        // the wait window was closed with DialogResult true.
                        System.Threading.Thread.SpinWait(100);
                    }
                }

                // Caret and selection are saved through InvokeIfRequired, and only for a focused
                // RichTextBox; other control types save nothing, so no caret is restored for them
                // on reconnect.
                this.InvokeIfRequired(() => 
                {
                    // if there's an edit control, safe caret position and reactivate it
                    if (_focusedTextControl != null)
                    {
                        if (_focusedTextControl is RichTextBox)
                        {
                            (_focusedTextControl as RichTextBox).Focus();
                            // safe caret position
                            caretPosition = (_focusedTextControl as RichTextBox).CaretPosition;
                            // The caret is also kept as a symbol offset from the document start,
                            // because a TextPointer belongs to one document; after the rebuild the
                            // offset is mapped back with GetPositionAtOffset.
                            offset = (_focusedTextControl as RichTextBox).Document.ContentStart.GetOffsetToPosition(caretPosition);
                            // double click に備えて selection start/end のポイントを保管しておく
                            selectionStart = (_focusedTextControl as RichTextBox).Selection.Start;
                            selectionEnd = (_focusedTextControl as RichTextBox).Selection.End;
                        }
                    }
                });
            }

            if (e.Reason == SessionSwitchReason.RemoteConnect)
            {
                // With an options dialog present, only Refresh is called on it; none of the
                // rebuild below runs, and the saved caret is left untouched.
                if (_options != null)
                {
                    _options.Refresh();
                }
                else
                {
                    // Mode and reporting group are captured before LogOff so the same logon can be
                    // repeated. loadedDocument stays null when no session was open, and then no
                    // session is reopened further down.
                    SpeechDocument loadedDocument = null;
                    ReportingModes mode = _reporting.ReportingMode;
                    string reportingGroup = _reporting.ReportingGroup;

                    RecordingDevice audioSource = null;
                    PlaybackDevice playbackDevice = null;

                    // A device is only kept when it is of the concrete RecordingDevice or
                    // PlaybackDevice type; otherwise the local stays null and the options dialog
                    // is opened below.
                    if ((_reporting.AudioSource != null) && (_reporting.AudioSource is RecordingDevice))
                    {
                        audioSource = _reporting.AudioSource as RecordingDevice;
                    }
                    if ((_reporting.PlaybackDevice != null) && (_reporting.PlaybackDevice is PlaybackDevice))
                    {
                        playbackDevice = _reporting.PlaybackDevice as PlaybackDevice;
                    }

                    if (_reporting.IsSessionOpen)
                    {
                        // RetrieveDocument runs before CloseSession so the dictated content
                        // survives the rebuild and can be passed to OpenSession afterwards.
                        loadedDocument = _reporting.RetrieveDocument(true);
                        _reporting.CloseSession();                        
                    }

                    // Speech-enabled elements are released by control identifier before LogOff.
                    // Only after logoff are the controls and their labels removed from the grid
                    // and recreated by SetupControls.
                    foreach (var cd in _controlList)
                    {
                        _reporting.ReleaseSpeechEnabledUIElement(cd.ControlIdentifier);
                    }

                    _reporting.LogOff();

                    foreach (var cd in _controlList)
                    {
                        RemoveControlFromGrid(cd.ControlIdentifier);
                        RemoveControlFromGrid(cd.LabelIdentifier);
                    }

                    SetupControls();

                    RecordingDevice selectedAudioSource;
                    PlaybackDevice selectedPlaybackDevice;

                    // The null checks short-circuit before Name is read. The options dialog opens
                    // when either device is missing or ValidateAndMatchAudioDevices cannot match
                    // both names; otherwise the matched devices from its out parameters are
                    // assigned.
                    if ((audioSource == null) || (playbackDevice == null) || !ValidateAndMatchAudioDevices(audioSource.Name, playbackDevice.Name, out selectedAudioSource, out selectedPlaybackDevice))
                    {
                        OpenOptionsDlg(this, null);
                    }
                    else
                    {
                        _reporting.AudioSource = selectedAudioSource;
                        _reporting.PlaybackDevice = selectedPlaybackDevice;
                    }

                    // Every mode except FrontendRecognitionRemote logs on once, with no retry; the
                    // reporting group is set before LogOn in both branches.
                    if (!(mode == ReportingModes.FrontendRecognitionRemote))
                    {
                        _reporting.ReportingGroup = reportingGroup;
                        // The credentials check is only skipped when the mode is DigitalDictation and the
                        // omit flag is set.
                        _reporting.LogOn(_user, _userPassword, mode, _omitCredentialsCheck && mode == ReportingModes.DigitalDictation, null);                        
                    }
                    else
                    {
                        // try three times to get logged on in remote context (strange behaviour was experienced)

                        int retries = 0;
                        // The loop retries logon only while the failure reason is
                        // ExclusiveOperationInProgress, up to three extra attempts. Any other reason,
                        // or a fourth failure, shows the message and leaves the loop without being
                        // logged on.
                        while (true)
                        {
                            try
                            {
                                _reporting.ReportingGroup = reportingGroup;
                                // In this branch the mode is always FrontendRecognitionRemote, so the
                                // omit-credentials argument is always false here.
                                _reporting.LogOn(_user, _userPassword, mode, _omitCredentialsCheck && mode == ReportingModes.DigitalDictation, null);
                                break;
                            }
                            catch (PELVOVANRemoteConnectionException e2)
                            {
                                // Trace: ExclusiveOperationInProgress failures at retries 0, 1 and
                                // 2 raise retries to 3 and loop again; a fourth such failure finds
                                // retries at 3 and stops, so LogOn is called at most four times.
                                // Exceptions of other types are not caught here.
                                if ((ConnectionFailures.ExclusiveOperationInProgress != e2.Reason) || (retries >= 3))
                                {
                                    MessageBox.Show("Exclusive logon operation in progress. Please try again.", "Remote connection error");
                                    break;
                                } 
                                else
                                {
                                    retries++;
                                    continue;
                                }
                            }
                        }
                    }

                    // The retrieved document is reopened with RequestEditControl, and its text
                    // blocks are set up with the default filter string.
                    if (loadedDocument != null)
                    {
                        _reporting.OpenSession(loadedDocument, RequestEditControl);
                        _reporting.SetUpTextBlocks(FilterData.GetDefaultFilter().FilterString);
                    }

                    // caretPosition only marks that a caret was saved at disconnect; the restore
                    // uses the numeric offset. Clearing it afterwards stops a later reconnect from
                    // restoring the same position again.
                    if (caretPosition != null)
                    {
                        this.InvokeIfRequired(() =>
                        {
                            if (_focusedTextControl != null)
                            {
                                if (_focusedTextControl is RichTextBox)
                                {
                                    (_focusedTextControl as RichTextBox).Focus();
                                    // GetPositionAtOffset returns null when the offset lies beyond
                                    // the rebuilt document, for example offset 120 in a document
                                    // of 80 symbols; the caret is then left where Focus put it.
                                    TextPointer newCaretPosition = (_focusedTextControl as RichTextBox).Document.ContentStart.GetPositionAtOffset(offset, LogicalDirection.Forward);
                                    if (newCaretPosition != null)
                                    {
                                        (_focusedTextControl as RichTextBox).CaretPosition = newCaretPosition;
                                    }
                                    newCaretPosition = null;
                                }
                            }
                        });
                        caretPosition = null;
                    }
                }
            }

            Trace.WriteLine("SystemEvents_SessionSwitch finished.");
        }

        /// <summary>
        /// Shows the interim recognition text, replacing the previous preview each time.
        /// </summary>
        private void OnRecognitionPreview(object sender, RecognitionPreviewsEventArgs args)
        {
            this.RecognitionPreviewTextBlock.Text = args.Text;
        }

        /// <summary>
        /// Handles the answer to the new-report confirmation. The dialog is unsubscribed and closed
        /// in both cases. No reactivates the recognition topic. Yes opens the non-modal layout
        /// chooser and deactivates the topic until MainWindow_LayoutSelected activates it again.
        /// </summary>
        private void MainWindow_MessageResult(object sender, System.EventArgs e)
        {
            bool result = ((MessageDialog)sender).Result;

            MessageDialog dlg = sender as MessageDialog;
            dlg.MessageResult -= MainWindow_MessageResult;
            dlg.Close();
            dlg = null;

            if (!result)
            {
                // Set demo application in dictating mode again to allow the end user to continue dictation
                // and save the document later on; this is optional: 
                // for some clients there might not be a need to have an interim state after a user cancel
                _reporting.IsRecognitionTopicActive = true;
                return;
            }

            // The chooser is kept in _newDocument so MainWindow_LayoutSelected can unsubscribe
            // from it and close it.
            _newDocument = new NewDocument(_reporting);
            _newDocument.Owner = this;
            _newDocument.LayoutSelected += MainWindow_LayoutSelected;
            _newDocument.Show();

            _reporting.IsRecognitionTopicActive = false;
        }

        /// <summary>
        /// Reads the chosen layout, edit control type and layout file from the chooser before
        /// closing it. It then closes any open session with the same abort-and-exit fallback as
        /// Window_Closing, removes the old controls and creates the new document.
        /// </summary>
        private void MainWindow_LayoutSelected(object sender, System.EventArgs e)
        {
            // The sender is the NewDocument instance also held in _newDocument; its values must be
            // read before Close and before the field is set to null.
            NewDocument.LayoutType selectedLayout = (sender as NewDocument).Layout;
            ControlDescription.Type selectedControlType = (sender as NewDocument).EditControlType;
            string selectedLayoutFile = (sender as NewDocument).LayoutFile;
            _newDocument.LayoutSelected -= MainWindow_LayoutSelected;
            _newDocument.Close();
            _newDocument = null;

            if (_reporting.IsSessionOpen)
            {
                try
                {
                    _reporting.CloseSession();
                    ActivateDXTestMenuItems(false);
                }
                catch (PELVOVANNotAllowedException)
                {
                    _reporting.AbortSession();
                    // Environment.Exit ends the process, so RemoveControls and CreateNewDocument
                    // below are not reached after an abort.
                    Environment.Exit(-1);
                }

                RemoveControls();
                UpdateWindowState();
            }

            // The last argument is an empty string here, while DemoButton_Click passes null; the
            // layout file is whatever the chooser provided.
            CreateNewDocument(selectedControlType, selectedLayout, selectedLayoutFile, "");
            _reporting.IsRecognitionTopicActive = true;
        }

        /// <summary>
        /// A selection change that only removes an item has no added items and is ignored.
        /// </summary>
        private void ComboBoxFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // The unboxing cast needs the combo box items to be boxed int values; any other
                // item type throws InvalidCastException. The int is widened to double for
                // ApplyFontSize.
                int newFontSize = (int)e.AddedItems[0];

                ApplyFontSize(newFontSize);
            }
        }

        /// <summary>
        /// Acts only on a focused RichTextBox; when the focused control is of any other type, or
        /// there is none, nothing changes.
        /// </summary>
        private void ApplyFontSize(double newFontSize)
        {
            RichTextBox richTextBox = _focusedTextControl as RichTextBox;

            if (richTextBox != null)
            {
                TextRange selectedText = new TextRange(richTextBox.Selection.Start, richTextBox.Selection.End);

                // With a non-empty selection, the size goes onto the selected range only.
                if (!selectedText.IsEmpty)
                {
                    selectedText.ApplyPropertyValue(TextElement.FontSizeProperty, newFontSize);
                }
                else
                {
                    // no selection, change default RichTextBox font size setting
                    Run fontSizeSetting = new Run(" ", richTextBox.CaretPosition) { FontSize = newFontSize };

                    // keep caret position at the end
                    richTextBox.CaretPosition = fontSizeSetting.ContentEnd;

                    // remove " " again
                    fontSizeSetting.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Records the control that got focus and moves the speech focus to it by its Name. If the
        /// move is refused, the speech focus and the keyboard focus both go back to the control
        /// that last lost focus.
        /// </summary>
        private void Control_GotFocus(object sender, RoutedEventArgs e)
        {
            _focusedTextControl = sender as Control;

            if (_focusedTextControl != null)
            {
                try
                {     
                    // Name has to match the identifier the control was registered under; an
                    // unregistered name raises the invalid-argument exception, which is swallowed
                    // here.
                    _reporting.FocusUIElement(_focusedTextControl.Name);
                }
                catch (PELVOVANInvalidArgumentException) 
                {
                    // the invalid/unregistered focus for xaml textbox instances might be an invalid handling of the speech focus since the textbox is located in a rich text box
                }
                catch (PELVOVANNotAllowedException ex)
                {
                    var msg = ex.Message;
                    var location = "Speech focus will be reset to UI-control which originally had it.\n[_previousFocusedTextControl.Name=" + _previousFocusedTextControl.Name + "]";

                    msg = ex.InnerException != null ? msg + "\n\n" + "Inner Exception: " + "\n" + location : msg + "\n" + location;

                    MessageBox.Show(msg, "PelvovanNotAllowedException", MessageBoxButton.OK, MessageBoxImage.Error);                                         
                    // _previousFocusedTextControl is the control last recorded by
                    // Control_LostFocus.
                    _reporting.FocusUIElement(_previousFocusedTextControl.Name);
                    _previousFocusedTextControl.Focus();
                } 
            }
        }

        /// <summary>
        /// Remembers the control that lost focus, so Control_GotFocus can hand the speech and
        /// keyboard focus back to it when a move is refused.
        /// </summary>
        private void Control_LostFocus(object sender, RoutedEventArgs e)
        {
            _previousFocusedTextControl = sender as Control;
        }

        /// <summary>
        /// Keeps the font size combo box in step with the selection of the focused RichTextBox.
        /// </summary>
        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            RichTextBox richTextBox = _focusedTextControl as RichTextBox;

            if (richTextBox != null)
            {
                // Avoid double call of ComboBoxFontSize_SelectionChanged handler/delegate which leads to 
                // faulty behaviour
                comboBoxFontSize.SelectionChanged -= ComboBoxFontSize_SelectionChanged; // no RemoveHandler-Syntax as with WinForms

                // Set font size value in ComboBox below to text caret's position font size
                double fontSize;
                // TextRange.GetPropertyValue returns DependencyProperty.UnsetValue when the
                // selection spans runs of different sizes; its text does not parse as a number, so
                // the combo box selection is cleared.
                object objSize = richTextBox.Selection.GetPropertyValue(Control.FontSizeProperty);
                Boolean isNumeric = Double.TryParse(objSize.ToString(), out fontSize);

                if (isNumeric)
                {
                    // Whole sizes show without decimals, for example 12.0 as 12; other sizes use
                    // N2, for example 10.5 as 10.50, with the current culture's separator.
                    if (fontSize == (int)fontSize)
                    {
                        comboBoxFontSize.Text = fontSize.ToString();
                    }
                    else
                    {
                        comboBoxFontSize.Text = fontSize.ToString("N2");
                    }

                }
                else
                {
                    comboBoxFontSize.SelectedItem = null;
                }

                // Re-subscribed only after the combo box was updated, so setting Text or
                // SelectedItem above never reaches ApplyFontSize.
                comboBoxFontSize.SelectionChanged += ComboBoxFontSize_SelectionChanged;
            }
        }

        private void DXRichText_SelectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Formatting, font size and save controls are enabled only while a session is open, and
        /// New and Open stay enabled in both states. The patient list is hidden during a session
        /// and shown again after it, unless reuseEditControls keeps the edit controls in place.
        /// </summary>
        private void UpdateWindowState(bool reuseEditControls = false)
        {
            if (_reporting.IsSessionOpen)
            {
                this.PatientList.Visibility = Visibility.Collapsed;
                btnBold.IsEnabled = true;
                btnItalic.IsEnabled = true;
                btnNew.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnSave.IsEnabled = true;
                btnUnderline.IsEnabled = true;
                comboBoxFontSize.IsEnabled = true;
            }
            else
            {
                if (!reuseEditControls)
                {
                    this.PatientList.Visibility = Visibility.Visible;
                }

                btnBold.IsEnabled = false;
                btnItalic.IsEnabled = false;
                btnNew.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnSave.IsEnabled = false;
                btnUnderline.IsEnabled = false;
                comboBoxFontSize.IsEnabled = false;
            }
        }

        /// <summary>
        /// Asks with a Yes/No box; No returns false without touching the session. Yes closes the
        /// session through CloseSessionAndReleaseEditControls and returns true, whatever that
        /// method returned.
        /// </summary>
        private bool GetConfirmationAndCloseSession(string confirmationQuestion = "Close current session?", bool reuseEditControls = false)
        {
            var res = MessageBox.Show(confirmationQuestion, "New Session", MessageBoxButton.YesNo);

            if (res == MessageBoxResult.No)
            {
                return false;
            }

            CloseSessionAndReleaseEditControls(reuseEditControls);
            return true;
        }

        /// <summary>
        /// Replaces any open session, without asking, with a new document that uses a WPF
        /// RichTextBox, the MEC layout and no layout file.
        /// </summary>
        private void DemoButton_Click(object sender, RoutedEventArgs e)
        {
            if (_reporting.IsSessionOpen)
            {
                CloseSessionAndReleaseEditControls();
            }

            CreateNewDocument(ControlDescription.Type.WPF_RichTextBox, NewDocument.LayoutType.MEC, null, null);
        }

        /// <summary>
        /// Close current session (and especially release the speech-enabled UI
        /// by setting the corresponding bit and triggering a Win-Message).
        /// </summary>
        /// <param name="reuseEditControls">(Optional) flag to indicate, that the current association
        /// between speech-enabled UI and Application-side UI components is to be kept</param>
        private bool CloseSessionAndReleaseEditControls(bool reuseEditControls = false)
        {
            // Nested try blocks. The inner one handles a refusal from the stop and close steps by
            // aborting the session and ending the process. The outer one catches what escapes the
            // inner handler, RemoveControls or UpdateWindowState, and turns it into the return
            // value.
            try
            {
                try
                {
                    if (_reporting.IsSessionOpen)
                    {
                        #region watch termination of session in non-blocking manner

                        // Same stop-and-wait sequence as the remote-disconnect path in
                        // SystemEvents_SessionSwitch: a state past SessionIdle leads to a
                        // programmatic Stop and a modal wait window that stays until SessionIdle
                        // is seen.
                        if (ReportingFactory.Reporting.CurrentState.Reporting > ReportingStates.SessionIdle)
                        {
                            var waitForSessionIdle = new Window
                            {
                                Height = 200,
                                Width = 300,
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                ShowInTaskbar = false,
                                WindowStyle = WindowStyle.None,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Content = new Label { Content = "Stop command issued programmatically. Waiting for state change to ensure proper release of resources." },
                                Owner = this
                            };

                            var doSessionStopManually = new DoSessionStopManually(() =>
                            {
                                System.ComponentModel.PropertyChangedEventHandler reportingStateChangedHandler = null;
                                reportingStateChangedHandler = (o, k) =>
                                {
                                    if ((o as StatusInformation).Reporting == ReportingStates.SessionIdle)
                                    {
                                        // unsubscribe
                                        if (reportingStateChangedHandler != null)
                                        {
                                            _reporting.CurrentState.PropertyChanged -= reportingStateChangedHandler;
                                        }
                                        waitForSessionIdle.DialogResult = true;
                                        waitForSessionIdle.Close();
                                    }
                                };
                                _reporting.CurrentState.PropertyChanged += reportingStateChangedHandler;
                                _reportingToolbarExtension.Stop();
                            });

                            // async invocation of our custom dialog (sync causes all kind of termination problems)
                            var dispOp = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, doSessionStopManually);
                            // Wait with timeout in any case anyway:
                            dispOp.Wait(new System.TimeSpan(0, 0, 0, 5));
                            // wait for custom dlg result, spin a bit (optional for better processing of xmls, best used for cpu awareness)
                            while (!waitForSessionIdle.ShowDialog().Value)
                            {
                                System.Threading.Thread.SpinWait(100);
                            }
                        }

                        #endregion watch termination of session in non-blocking manner

                        // Close an open session, possibly writing the document to disk
                        _reporting.CloseSession();
                        // Reached only after the state was already SessionIdle or the wait above
                        // has seen it return there.
                        ActivateDXTestMenuItems(false);
                    }
                }
                catch (PELVOVANNotAllowedException)
                {
                    // possibly the session is not in a state where the session can be closed;
                    // abort the session in this case
                    _reporting.AbortSession();
                    Environment.Exit(-1);
                }

                // With reuseEditControls the edit controls stay on the window; UpdateWindowState
                // gets the same flag so it does not show the patient list over them.
                if (!reuseEditControls)
                {
                    RemoveControls();
                }

                UpdateWindowState(reuseEditControls);
            }
            catch (PELVOVANNotAllowedException)
            {
                // A not-allowed exception reaching this level, for example one raised by
                // AbortSession inside the inner handler, yields false.
                MessageBox.Show("Closing the session is not allowed in the current state.");
                return false;
            }
            catch (Exception exc)
            {
                MessageBox.Show("An internal error occurred while closing the session. " + exc);
                // For any other exception the result tells whether the session actually ended, so
                // a failure during UI cleanup alone still returns true.
                return !_reporting.IsSessionOpen;
            }

            return true;
        }

        private void DragGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Two or more clicks on the drag area toggle the window between maximized and normal;
            // single clicks do nothing here.
            if (e.ClickCount >= 2)
            {
                if (PELVOVANDemoWindow.WindowState == WindowState.Maximized)
                {
                    PELVOVANDemoWindow.WindowState = WindowState.Normal;
                }
                else
                {
                    PELVOVANDemoWindow.WindowState = WindowState.Maximized;
                }
            }
        }

        /// <summary>
        /// The window handle only exists once SourceInitialized has fired; from then on WindowProc
        /// receives the Win32 messages sent to this window.
        /// </summary>
        private void Win_SourceInitialized(object sender, EventArgs e)
        {
            // In order to react to local system messages somehow, add message hook:           
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(windowHandle).AddHook(new HwndSourceHook(WindowProc));
        }

        private void Exiter_Click(object sender, RoutedEventArgs e)
        {
            // The result of the close is not checked before the application shuts down.
            CloseSessionAndReleaseEditControls();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens a session on the given document and returns whether it is ready for dictation;
        /// each known exception type gets its own message and a false result.
        /// </summary>
        private bool OpenSessionWithDocument(SpeechDocument document)
        {
            try
            {
                _reporting.OpenSession(document, RequestEditControl);
                // The dictation-state menu item is only checked after OpenSession returned without
                // an exception.
                m_MenuItemSetDictationStateActivated.IsChecked = true;
            }
            catch (PELVOVANUnsupportedDataFormatException)
            {
                MessageBox.Show("File open failed because of unknown data format.");
                return false;
            }
            catch (PELVOVANBoundUIElementMismatchException)
            {
                MessageBox.Show("File open failed because UI elements to display it are missing.");
                return false;
            }
            catch (PELVOVANSpeechResourceException)
            {
                MessageBox.Show("File open failed because the required speech recognition resources are missing.");
                return false;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return false;
            }

            // Text blocks are only set up for the FrontendRecognition and FrontendRecognitionRemote modes. Any failure there is
            // reported as a failed open, although the session stays open.
            if (_reporting.ReportingMode == ReportingModes.FrontendRecognition || _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote)
            {
                try
                {
                    _reporting.SetUpTextBlocks(FilterData.GetDefaultFilter().FilterString);
                }
                catch
                {
                    MessageBox.Show("Could not set up text blocks");
                    return false;
                }
            }

            return true;
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private void WaitWithoutBlockingTheMessagePump(int timeoutSeconds)
        {
            // Queues a no-op at Background priority on the current dispatcher and waits up to
            // timeoutSeconds for it to run; DoSessionStopManually only serves as the delegate type
            // wrapping the lambda.
            var doIdle = new DoSessionStopManually(() =>
            {
                System.Threading.Thread.SpinWait(10);
            });

            var dispatcherOp = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, doIdle);
            dispatcherOp.Wait(new System.TimeSpan(0, 0, 0, timeoutSeconds));
        }

        /// <summary>
        /// Handles unhandled exceptions reported by the reporting factory. It unhooks the session
        /// switch handler, takes an Exception out of the event data, shows its message and closes
        /// the window.
        /// </summary>
        private void ReportingFactory_UnhandledExceptionEvent(object sender, UnhandledExceptionEventArgs e)
        {
            if (SystemParameters.IsRemoteSession)
            {
                SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            }

            Exception exc = null;
            // ExceptionObject is checked for two wrapper types, UnhandledExceptionEventArgs and
            // DispatcherUnhandledExceptionEventArgs. Any other object, including a plain
            // Exception, leaves exc null and the message at its default text.
            var uiex = e.ExceptionObject as UnhandledExceptionEventArgs;
            if (uiex != null)
            {
                // it's an UnhandledExceptionEventArgs - UnhandledException event during exception unwinding
                exc = uiex.ExceptionObject as Exception;
            }
            else
            {
                // it's a DispatcherUnhandledExceptionEventArgs - just means that the UnhandledException event was fired during exception unwinding
                var dispex = e.ExceptionObject as System.Windows.Threading.DispatcherUnhandledExceptionEventArgs;
                if (dispex != null)
                {
                    exc = dispex.Exception;
                }
            }

            var msg = "no exception information available";
            if (exc != null)
            {
                msg = exc.Message;
                // Only one level of inner exception is added to the message.
                if (exc.InnerException != null)
                {
                    msg = msg + "\n" + "inner exception:" + "\n" + exc.InnerException.Message;
                }
            }

            MessageBox.Show(this, "An unexpected error occurred. The application needs to terminate.\n" +
                "Sorry for the inconvenience.\n" +
                "\n" +
                "Exception:\n" + msg);

            // Handle exception + exit at same time with "reentrancy"
            try
            {
                // Close raises the window's Closing event; if closing throws, the process is ended
                // with exit code 1.
                Close();
            }
            catch // Reentrant inside exception handler - just do brute force termination
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// CommandBinding.CanExecute event handler
        /// Verifies all prerequisites necessary to run the dedicated action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">event data</param>
        private void CommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // begin: verify general prerequisites
            // must be true for all command-functions:
            if ( _controlList == null || _controlList.Count == 0 || !_reporting.IsSessionOpen)
            {
                // Every command handled here needs an open session and at least one entry in
                // _controlList; the first entry's control type then decides which extract commands
                // apply.
                e.CanExecute = false;
                return;
            }
            // - end: verify general prerequisites

            // begin: every further case has to be handled separately
            if (e.Command == ReportingDemoCommand.ExtractFinalReportCmdToFlowDocument)
            {
                // Example: with DX_RichEdit as the first control type, the FlowDocument and Word
                // extractions are disabled, while ExtractFinalReportCmd and the text extraction
                // are enabled.
                e.CanExecute = _controlList[0].ControlType == ControlDescription.Type.WPF_RichTextBox;
                return;
            }
            if (e.Command == ReportingDemoCommand.ExtractFinalReportCmdToWordDocument)
            {
                e.CanExecute = _controlList[0].ControlType == ControlDescription.Type.MicrosoftWord;
                return;
            }
            if (e.Command == ReportingDemoCommand.ExtractFinalReportCmd)
            {
                e.CanExecute = _controlList[0].ControlType == ControlDescription.Type.DX_RichEdit ||
                               _controlList[0].ControlType == ControlDescription.Type.WPF_RichTextBox;
                return;
            }
            // Text extraction is allowed for any control type once the general checks pass;
            // commands matched by none of these checks keep CanExecute at its default of false.
            if (e.Command == ReportingDemoCommand.ExtractFinalReportCmdToTextDocument)
            {
                e.CanExecute = true;
            } 
            // - end: every further case has to be handled separately
        }

        private void TestOpenExistingCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Opening into existing controls is only offered while the session is idle.
            e.CanExecute = _reporting.CurrentState.Reporting == ReportingStates.SessionIdle;
        }

        /// <summary>
        /// Toggles the read-only menu item and applies its state to the edit control of every
        /// LabelTextBoxCtrl in ClientGrid.
        /// </summary>
        private void IsReadOnlyCmd(object sender, RoutedEventArgs e)
        {
            m_MenuItemIsReadOnly.IsChecked = !m_MenuItemIsReadOnly.IsChecked;

            foreach (var ctrl in ClientGrid.Children.OfType<LabelTextBoxCtrl>())
            {
                // Through dynamic, the property is bound at run time: IsReadOnly is tried first,
                // and if that throws any exception, ReadOnly is set instead; a failure of that
                // second attempt is not caught.
                dynamic temp = ctrl.EditControl;
                try
                {
                    temp.IsReadOnly = m_MenuItemIsReadOnly.IsChecked;//property name varies strangely.
                }
                catch (Exception) 
                {
                    temp.ReadOnly = m_MenuItemIsReadOnly.IsChecked;
                }
            }
        }

        /// <summary>
        /// Sets up edit controls while no session is open. In Correction mode the WPF RichTextBox
        /// with SEC layout is used without asking; every other mode shows the NewDocument dialog,
        /// and cancelling it only refreshes the window state.
        /// </summary>
        private void MenuItemOpenSdExistingCtrl_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_reporting.IsSessionOpen)
            {
                NewDocument newDocParams = new NewDocument
                {
                    EditControlType = ControlDescription.Type.WPF_RichTextBox, // Whatever it is in here, SEC and Winforms control cannot be mixed
                    Layout = NewDocument.LayoutType.SEC,
                };

                // For SR Server settings, let default Server editcontrol selection take effect
                if (_reporting.ReportingMode != ReportingModes.Correction)
                {
                    newDocParams = new NewDocument();

                    // GetValueOrDefault turns a null dialog result into false, so a dialog closed
                    // without a choice counts as cancelled.
                    if (!newDocParams.ShowDialog().GetValueOrDefault())
                    {
                        UpdateWindowState();
                        return;
                    }
                }

                // PrepareEditControl gets the chosen control type, layout and layout file.
                // SetupControls then builds the controls; if it fails, the session is closed, the
                // window state reset and ActivateDXTestMenuItems called with false.
                PrepareEditControl(newDocParams.EditControlType, newDocParams.Layout, newDocParams.LayoutFile);

                try
                {
                    SetupControls();
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Error in setting up the document layout: " + exc.Message, "New Report");
                    CloseSessionAndReleaseEditControls();
                    UpdateWindowState();
                    ActivateDXTestMenuItems(false);
                    return;
                }

                // Reached only when SetupControls succeeded; the patient list is hidden as it is
                // during an open session.
                this.PatientList.Visibility = Visibility.Collapsed;
            }
        }
    }
}
