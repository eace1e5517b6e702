/*
 * Handles the main window's commands, menu items and taskbar thumb buttons for a dictation session
 * held in _reporting. These cover exporting and inspecting the open speech document, merging
 * correction data, logging off and on again, text blocks and grammars, deferred recognition and
 * adaptation submissions, opening documents from the repository, and audio and playback options.
 * Handlers that act on the open document first check _reporting.IsSessionOpen and fetch it through
 * RetrieveDocument. Those that replace the session call GetConfirmationAndCloseSession first and
 * stop when it returns false. Settings.Default carries the last reporting group, devices and
 * playback values from the options dialog to the next log-on. Two helpers at the end build the
 * working-instruction wave stream by reflection and compute its length in milliseconds.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Controls.Wpf;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Samples.ReportingDemo.Properties;
using PELVOVAN.Workflow;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml;

namespace PELVOVAN.Samples.ReportingDemo {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		#region Command Handlers
        /// <summary>
        /// Writes the open document's XML info to a file the user picks. With no open session the
        /// command does nothing. Errors from extracting or saving are not caught here.
        /// </summary>
        private void ExtractSpeechDocumentHistoryCmd(object sender, ExecutedRoutedEventArgs e) {
            if (_reporting.IsSessionOpen) {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Xml document (*.xml)|*.xml";
                saveFileDialog.RestoreDirectory = true;

                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // and null as no choice.
                if (saveFileDialog.ShowDialog() == true) {
                    // get the document
                    SpeechDocument sd = _reporting.RetrieveDocument(false);
                    XmlDocument xmlDoc = sd.ExtractSpeechDocumentXmlInfo();
                    xmlDoc.Save(saveFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// The three export handlers differ only in the dialog filter and export format they pass
        /// to ExportDocument. The flow document export pairs the .dat extension with the
        /// XamlPackage format.
        /// </summary>
        private void ExtractFinalReportCmdToFlowDocument(object sender, ExecutedRoutedEventArgs e) {
            ExportDocument("Flow Document Files (*.dat)|*.dat|All Files (*.*)|*.*", SpeechDocumentExportFormats.XamlPackage);
        }

        private void ExtractFinalReportCmdToWordDocument(object sender, ExecutedRoutedEventArgs e) {
            ExportDocument("Word documents (*.docx)|*.docx|All Files (*.*)|*.*", SpeechDocumentExportFormats.Docx);
        }

        private void ExtractFinalReportCmdToTextDocument(object sender, ExecutedRoutedEventArgs e) {
            ExportDocument("Text documents (*.txt)|*.txt|All Files (*.*)|*.*", SpeechDocumentExportFormats.UTF8);
        }

        /// <summary>
        /// Loads a speech document from disk and merges a correction data file into it. The merged
        /// result is either saved to a new .sd file or opened in a new session, depending on the
        /// user's answers.
        /// </summary>
        private void MergeCorrectionDataCmd(object sender, ExecutedRoutedEventArgs e) {
            SpeechDocument currentSD = null;
            try {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "Select Speech Document To Merge Into";
                openFileDialog.Filter = "Speech Document Files (*.sd)|*.sd|All Files (*.*)|*.*";
                openFileDialog.RestoreDirectory = true;

                // Select speech document to merge into
                if (openFileDialog.ShowDialog() == true) {
                    // The document to merge into is loaded from the chosen file, not taken from
                    // the open session. This lets the merge run whether or not a session is open.
                    currentSD = new SpeechDocument(openFileDialog.FileName);

                    OpenFileDialog openFileDialog2 = new OpenFileDialog();
                    openFileDialog2.Title = "Select Correction Data To Be Merged Into Selected Speech Document";
                    openFileDialog2.Filter = "Correction Data Files (*.correctionData)|*.correctionData|All Files (*.*)|*.*";
                    openFileDialog2.RestoreDirectory = true;

                    // Select correction data file
                    if (openFileDialog2.ShowDialog() == true) {
                        byte[] correctionDataToMerge = File.ReadAllBytes(openFileDialog2.FileName);
                        // MergeCorrectionData returns a new SpeechDocument, and only that returned
                        // document is saved or opened below; the loaded document is not written
                        // back.
                        SpeechDocument mergedSD = currentSD.MergeCorrectionData(correctionDataToMerge);

                        // Check Save as new session?
                        var saveToSession = true;
                        if (_reporting.IsSessionOpen) {
                            // With a session open, the user either agrees to close it and open the
                            // merged document there, or declines. Declining keeps the current
                            // session and falls through to the save dialog.
                            if (GetConfirmationAndCloseSession("Close current session and open merged document in a new session?", false)) {
                                // user takes responsibilty for saving the document in the session
                                saveToSession = false;
                            }
                        } else if (MessageBox.Show("Would you like to open the merged document in a new session?", "New Session", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            // user takes responsibilty for saving the document in the session
                            saveToSession = false;
                        }

                        // Cancelling this save dialog discards the merged document without any
                        // message.
                        if (saveToSession) { 
                            SaveFileDialog saveFileDialog = new SaveFileDialog();
                            saveFileDialog.Title = "Save Merged Speech Document";
                            saveFileDialog.Filter = "Speech Document Files (*.sd)|*.sd|All Files (*.*)|*.*";
                            saveFileDialog.RestoreDirectory = true;

                            if (saveFileDialog.ShowDialog() == true) {
                                // This inner try reports save failures itself, so they never reach
                                // the outer catch. The outer catch only sees errors from loading
                                // the files and from merging.
                                try {
                                    mergedSD.Save(saveFileDialog.FileName);
                                } catch (IOException exc) {
                                    MessageBox.Show(exc.Message);
                                } catch(Exception) {
                                    MessageBox.Show("An unexpected error occurred.");
                                }
                            }
                        }else{
                            // The session is opened before UpdateWindowState so that the window
                            // reflects the newly opened session.
                            OpenSessionWithDocument(mergedSD);
                            UpdateWindowState(false);
                        }
                    }
                }


            } catch (IOException exc) {
                MessageBox.Show(exc.Message);
            } catch (Exception exc) {
                // Unlike the inner handler, this one shows the exception message, with the generic
                // text as the caption.
                MessageBox.Show(exc.Message, "An unexpected error occurred.");
            }
        }

        /// <summary>
        /// Shows a modal properties form for the open session's document. With no open session
        /// nothing happens.
        /// </summary>
        private void DocumentPropertiesCmd(object sender, ExecutedRoutedEventArgs e) {
            if (_reporting.IsSessionOpen) {
                // get the document
                SpeechDocument sd = _reporting.RetrieveDocument(false);

                DocumentPropertiesForm form = new DocumentPropertiesForm();
                form.SetDocument(sd);
                form.ShowDialog();
            }
        }

        private void ExitCmd(object sender, ExecutedRoutedEventArgs e) {
            // Shutdown is called explicitly, so exit does not wait for the remaining windows to
            // close.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Closes the session if the user agrees, logs off, restores the saved audio devices and
        /// shows the login window again. Cancelling the login closes the main window.
        /// </summary>
        private void LogOffCmd(object sender, ExecutedRoutedEventArgs e) {
            // check the state of the session
            if (_reporting.IsSessionOpen) {
                if (!GetConfirmationAndCloseSession("Close current session?", false)) {
                    // Declining to close the session cancels the whole log-off, so the user stays
                    // logged on.
                    return;
                }
            }

            // The reporting group is read before LogOff, so it can be stored for the next login.
            Settings.Default.LastReportingGroup = _reporting.ReportingGroup;
            _reporting.LogOff();

            // create devices
            try {
                // The devices are rebuilt from the name and description pairs that OpenOptionsDlg
                // stored in Settings.Default. Both are assigned only if neither constructor nor
                // setter throws an audio device exception.
                RecordingDevice recordingDevice = new RecordingDevice(Settings.Default.LastRecordingDeviceName, Settings.Default.LastRecordingDeviceDescription);
                PlaybackDevice playbackDevice = new PlaybackDevice(Settings.Default.LastPlaybackDeviceName, Settings.Default.LastPlaybackDeviceDescription);

                _reporting.AudioSource = recordingDevice;
                _reporting.PlaybackDevice = playbackDevice;
            } catch (PELVOVANAudioDeviceException) {
                // A saved device that cannot be set (the options dialog saves it before trying it)
                // is picked again in the options dialog, as at start-up.
                if (!TryOptionsDialog())
                    return;
            }

            var dlg = new LoginWindow(_reporting) {Owner = this};
            // The dictation mode box is disabled, so the mode cannot be changed when logging on
            // again after a log-off.
            dlg.dictationModeBox.IsEnabled = false;
            bool? r = dlg.ShowDialog();
            // Cancel and a null result both close the main window instead of leaving it open
            // without a user.
            if (r == null || r == false) {
                Close();
                return;
            }

            // The user name and password are kept for later handlers; for example,
            // SubmitSoundFileForDeferredRcg prefills the author with _user.
            _user = dlg.LoggedOnUser;
            _userPassword = dlg.LoggedOnUserPassword;
        }

        private void ApplicationCommandsClose(object sender, ExecutedRoutedEventArgs e) {
            ApplicationCommandsClose();
        }
        
        private void ThumbButtonRecord_OnClick(object sender, EventArgs e) {
            // The taskbar progress state shows the recorder's state in the taskbar: Normal while
            // recording, None after stop and Paused during playback.
            TaskBarItemReportingToolbar.ProgressState = TaskbarItemProgressState.Normal;
            _reportingTaskbarExtension.PressButton(ReportingControlItemTypes.RecordButton);
        }

        private void ThumbButtonStop_OnClick(object sender, EventArgs e) {
            TaskBarItemReportingToolbar.ProgressState = TaskbarItemProgressState.None;
            _reportingTaskbarExtension.Stop();
        }

        /// <summary>
        /// Only this thumb button guards its call. Any exception goes to the trace output instead
        /// of the user, and the progress state has already been set to Paused by then.
        /// </summary>
        private void ThumbButtonPlay_OnClick(object sender, EventArgs e) {
            try {
                TaskBarItemReportingToolbar.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Paused;
                _reportingTaskbarExtension.PressButton(ReportingControlItemTypes.PlayButton);
            } catch (Exception exc) {
                Trace.WriteLine(String.Format("ThumbButtonPlay_OnClick: exception caught.\nmessage: {0}\ncall stack: {1}", exc.Message, exc.StackTrace));
            }
        }
        
        private void ManageTextBlockFiltersCmd(object sender, ExecutedRoutedEventArgs e) {
            try {
                ManageTextBlockFiltersDialog dlg = new ManageTextBlockFiltersDialog();
                dlg.Owner = this;
                dlg.ShowDialog();
                // The default filter is applied again after the dialog closes, whatever the
                // dialog's result, so edits made in the dialog take effect on the session's text
                // blocks.
                _reporting.SetUpTextBlocks(FilterData.GetDefaultFilter().FilterString);
            }
            catch (Exception ec)
            {
                MessageBox.Show("An error occurred while managing text blocks.\n" + ec.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Inserts a text block either by name from the central repository or from the raw bytes of
        /// a file. Any failure, including reading the file, is shown in one error box.
        /// </summary>
        private void InsertTextBlockCmd(object sender, ExecutedRoutedEventArgs e) {
            try {
                TextBlockDialog dlg = new TextBlockDialog();
                dlg.Owner = this;
                dlg.Reporting = _reporting;

                var r = dlg.ShowDialog();
                // Reading Value throws if the result is null. That exception is caught below and
                // shown like any other failure.
                if (r.Value) {
                    switch (dlg.TextBlockSource) {
                        case TextBlockDialog.TBSource.FromCentralRepository:
                            _reporting.InsertTextBlock(dlg.SelectedTextBlock.Name);
                            break;
                        case TextBlockDialog.TBSource.FromFile:
                            // File blocks are read whole into memory and inserted with 0 as the
                            // second argument.
                            _reporting.InsertTextBlock(File.ReadAllBytes(dlg.TextBlockFilePath), 0);
                            break;
                    }
                }
            }
            catch (Exception ec) {
                MessageBox.Show("An error occurred while inserting text block.\n" + ec.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Registers a text block from a file under a name and a set of commands chosen in the
        /// dialog, then changes its activation.
        /// </summary>
        private void LoadTextBlockDlg(object sender, ExecutedRoutedEventArgs e) {
            LoadTextBlock dlg = new LoadTextBlock();
            bool? res = dlg.ShowDialog();
            if (res != null && (bool)res == true) {
                byte[] recognitionTextBlock = null;
                try {
                    recognitionTextBlock = File.ReadAllBytes(dlg.TextBlockFilePath);
                }
                catch
                {
                    MessageBox.Show(string.Format("Error in reading text block file {0}", dlg.TextBlockFilePath));
                    return;
                }
                    
                // A block with no commands is silently not added.
                if (recognitionTextBlock != null && dlg.Commands.Count > 0) {
                    try {
                        var textBlockForManager = _reporting.TextBlocks.Add(dlg.TextBlockName, dlg.Commands, recognitionTextBlock);
                        // Only the newly added block goes in the first array; the second array of
                        // Guids is empty.
                        _reporting.TextBlocks.ChangeActivation(new[] { textBlockForManager }, new Guid[0]);
                    } catch (PELVOVANNotAllowedException exc) {
                        // The exception reason picks the message: WrongState means the session
                        // state does not allow it now, and any other reason means the current mode
                        // does not allow it.
                        if (exc.Reason == NotAllowedReasons.WrongState) {
                            MessageBox.Show("Text blocks can not be added at the moment.");
                        } else {
                            MessageBox.Show("Adding text blocks is not allowed in this mode.");
                        }
                    }
                }
            }
        }

        private void UserGrammars(object sender, ExecutedRoutedEventArgs e) {
            // The grammar list window is only opened in the two front-end recognition modes; every
            // other mode gets a message instead.
            if (_reporting.ReportingMode == ReportingModes.FrontendRecognition || _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote) {
                var grammarListWindow = new GrammarListWindow(_grammarList, _reporting);
                grammarListWindow.ShowDialog();
            } else {
                MessageBox.Show("Grammar handling is possible only in front-end recognition and front-end recognition remote mode only.");
            }
        }

        private void ToggleSetDictationState(object sender, ExecutedRoutedEventArgs e) {
            // Copies the menu item's current check state straight into the session's recognition
            // topic flag.
            _reporting.IsRecognitionTopicActive = m_MenuItemSetDictationStateActivated.IsChecked;
        }

        private void ToggleShowRecognitionPreviews(object sender, ExecutedRoutedEventArgs e) {
            _reporting.ShowRecognitionPreviews = m_MenuItemShowRecognitionPreviews.IsChecked;
            if (_reporting.ShowRecognitionPreviews) {
                _reporting.RecognitionPreviewEvent -= OnRecognitionPreview;
            } else {
                _reporting.RecognitionPreviewEvent += OnRecognitionPreview;
            }
        }

        /// <summary>
        /// Sends the dialog's text to the session as if it had been recognized. Only the session's
        /// not-allowed exceptions are caught here; other exceptions are not caught in this handler.
        /// </summary>
        private void EmulateRecognition(object sender, ExecutedRoutedEventArgs e) {
            var dlg = new EmulateRecognition();
            var succeeded = dlg.ShowDialog();
            if (succeeded.HasValue && (bool) succeeded) {
                try {
                    _reporting.EmulateSpeechRecognition(dlg.ActiveText);
                } catch (PELVOVANNotAllowedException exc) {
                    if (exc.Reason == NotAllowedReasons.WrongState) {
                        MessageBox.Show("Emulation recognition can be used in recognition mode only.");
                    } else {
                        MessageBox.Show("Emulate recognition can not be executed at the moment.");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the modal dialog for deferred recognition items. The handler adds no logic of its
        /// own.
        /// </summary>
        private void ManageDeferredRcgReportsCmd(object sender, ExecutedRoutedEventArgs e) {
            var dlg = new ManageDeferredRcgItemsDialog();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Opens the submission dialog for wave files, with author and reporting group prefilled
        /// from the logged-on user and the current session.
        /// </summary>
        private void SubmitSoundFileForDeferredRcg(object sender, ExecutedRoutedEventArgs e) {
            bool isSD = false;
            DeferredRcgDialog dlg = new DeferredRcgDialog("Wave Files (*.wav)|*.wav", "Sound file for submission", isSD);
            dlg.Owner = this;
            if (!isSD) {
                dlg.textBoxAuthor.Text = _user;
                dlg.textBoxReportingGroup.Text = _reporting.ReportingGroup;
                dlg.ReportingGroup = _reporting.ReportingGroup;
            }
            dlg.ShowDialog();
        }

        /// <summary>
        /// The same dialog is opened for speech documents, with no fields prefilled.
        /// </summary>
        private void SubmitSpeechDocumentForDeferredRcg(object sender, ExecutedRoutedEventArgs e) {
            bool isSD = true;
            var dlg = new DeferredRcgDialog("SpeechDocuments (*.sd)|*.sd", "SpeechDocument for submission", isSD);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Submits the open session's document for deferred recognition at Normal priority. Success
        /// or failure is reported with the document ID.
        /// </summary>
        private void SubmitCurrentRecordingForDeferredRcg(object sender, ExecutedRoutedEventArgs e) {
            if (_reporting.IsSessionOpen) {
                var doc = _reporting.RetrieveDocument(false);

                // to submit sd to deferred recognition:
                try {
                    WorkflowFactory.DeferredRecognition.Submit(doc, DeferredRecognitionPriorities.Normal, string.Empty);
                    MessageBox.Show(string.Format("Report ({0}) was successfully submitted for Deferred Recognition.", doc.Info.DocumentID),
                                    "Submit current report for Deferred Recognition");
                } catch (Exception exc) {
                    // Only the submission sits inside the try; retrieving the document happens
                    // before it, so the document ID is always available for this message.
                    MessageBox.Show(string.Format("Submitting current report ({0}) for deferred recognition failed." +
                                                  "\n\nAdditional information:\n{1}",
                                                  doc.Info.DocumentID, exc.Message));
                }
            } else {
                MessageBox.Show("No open report - nothing to submit.");
            }
        }

        /// <summary>
        /// Opens a document from the repository in one of four ways: saved to disk, in a Word-like
        /// control, in a DevExpress rich edit control, or in the current controls. Each way is
        /// chosen from the dialog's check boxes.
        /// </summary>
        private void OpenFromRepository(object sender, ExecutedRoutedEventArgs e) {
            if (_reporting.IsSessionOpen) {
                // Declining to close the session returns before UpdateWindowState at the end of
                // this method runs.
                if (!GetConfirmationAndCloseSession("Close current session?", false)) {
                    return;
                }
            }
            var dlg = new OpenFromRepositoryDialog();
            dlg.Owner = this;
            
            if (dlg.ShowDialog() == true) {
                var docId = dlg.DocumentId;
                // Guid.Empty means no document was chosen, so nothing is retrieved.
                if (docId != Guid.Empty) {
                    
                    // The check boxes are tested in order. If several are checked, saving to disk
                    // wins, then Word, then DevExpress.
                    if (dlg.saveToDisk.IsChecked == true) {
                        var saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "Speech Document Files (*.sd)|*.sd|All Files (*.*)|*.*";
                        saveFileDialog.RestoreDirectory = true;

                        if (saveFileDialog.ShowDialog() == true) {
                            // The document is retrieved only after a target path is chosen, so
                            // cancelling the save dialog retrieves nothing.
                            var tmpSd = WorkflowFactory.DeferredRecognition.Retrieve(docId, RetrieveDelegate);
                            try {
                                tmpSd.Save(saveFileDialog.FileName);
                            } catch (IOException exc) {
                                MessageBox.Show(exc.Message);
                            } catch (Exception) {
                                MessageBox.Show("An unexpected error occurred.");
                            }
                        }
                    } else if (dlg.openInWord.IsChecked == true) {
                        var tmpSd = WorkflowFactory.DeferredRecognition.Retrieve(docId, RetrieveDelegate);

                        // Make a control description for MS Word like format
                        _controlList.Clear();
                        _controlList.Add(new ControlDescription {
                            ControlIdentifier = "Word",
                            ControlType = ControlDescription.Type.MicrosoftWord,
                            Phrases = new string[0]
                        });

                        // Show the control and set the window size
                        Height = SlimHeight;
                        // The window is set to SlimHeight just before this, unlike in the
                        // DevExpress branch, which keeps the current height.
                        SetupControls();
                        OpenSessionWithDocument(tmpSd);
                        
                    } else if (dlg.openInDevEx.IsChecked == true) {
                        var tmpSd = WorkflowFactory.DeferredRecognition.Retrieve(docId, RetrieveDelegate);
                        
                        // Make a control description for dev express
                        _controlList.Clear();
                        // The DevExpress control is described with a width and height of 100 and
                        // no phrases.
                        _controlList.Add(new ControlDescription {
                            ControlIdentifier = "DX_RichEdit",
                            ControlType = ControlDescription.Type.DX_RichEdit,
                            Phrases = new string[0],
                            Width = 100,
                            Height = 100
                        });

                        SetupControls();
                        OpenSessionWithDocument(tmpSd);
                    } else {
                        // With no option checked, the document opens in whatever controls are
                        // already set up.
                        var tmpSd = WorkflowFactory.DeferredRecognition.Retrieve(docId, RetrieveDelegate);
                        OpenSessionWithDocument(tmpSd);
                    }
                }
            }
            // This runs after every path through the dialog, including cancel and an empty
            // document ID.
            UpdateWindowState(false);
        }

        /// <summary>
        /// The next two handlers only open their modal dialogs, owned by this window.
        /// </summary>
        private void SetCorrectedText(object sender, ExecutedRoutedEventArgs e) {
            var dlg = new SetCorrectedTextDlg();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void SubmitForAdaptationCmd(object sender, ExecutedRoutedEventArgs e) {
            var dlg = new AdaptationDlg();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Submits the open document for adaptation, but only after the user answers Yes to a
        /// notice about when reports should be submitted.
        /// </summary>
        private void SubmitCurrentReportForAdaptationCmd(object sender, ExecutedRoutedEventArgs e) {
            if (_reporting.IsSessionOpen) {
                if (MessageBox.Show("Please note:" +
                    "\n\n1. only corrected reports must be submitted for Adaptation" +
                    "\n2. the same report must be submitted for Adaptation only once" +
                    "\n\nAre you sure you want to submit the current report for Adaptation?",
                    "Submit current report for Adaptation", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    var doc = _reporting.RetrieveDocument(false);

                    // to submit sd to adaptation:
                    try {
                        // Success and failure are both reported with the document ID, as in the
                        // deferred recognition submission.
                        WorkflowFactory.Adaptation.Submit(doc);
                        MessageBox.Show(string.Format("Report ({0}) was successfully submitted for Adaptation.", doc.Info.DocumentID),
                                        "Submit current report for Adaptation");
                    } catch (Exception exc) {
                        MessageBox.Show(string.Format("Submitting current report ({0}) for adaptation failed." +
                                                      "\n\nAdditional information:\n{1}",
                                                      doc.Info.DocumentID, exc.Message));
                    }
                }
            } else {
                MessageBox.Show("No open report - nothing to submit.");
            }
        }


        /// <summary>
        /// Shows the options window with the current devices, playback options and UI language. On
        /// OK, it applies and stores whatever changed.
        /// </summary>
        private void OpenOptionsDlg(object sender, ExecutedRoutedEventArgs e) {
            // The window is kept in _options only while this method runs; the finally block clears
            // the field even if an exception leaves the method.
            _options = new OptionsWindow();
            try {
                RecordingDevice oldRecDevice = null;
                PlaybackDevice oldPlaybackDevice = null;

                // let's check if we are using a recording device
                if (_reporting.AudioSource != null && _reporting.AudioSource is RecordingDevice) {
                    oldRecDevice = _reporting.AudioSource as RecordingDevice;
                    oldPlaybackDevice = _reporting.PlaybackDevice as PlaybackDevice;

                    _options.RecordingDevice = oldRecDevice;
                    _options.PlaybackDevice = oldPlaybackDevice;
                }

                _options.PlaybackOptions = _reporting.PlaybackOptions;

                _options.UILanguage = _reporting.UILanguage;

                var result = _options.ShowDialog();

                // Cancelling the dialog leaves the session and settings untouched.
                if (result == true) {
                    if (_options.RecordingDevice != null) {
                        // A device counts as changed if its name or its description differs. For
                        // example, the same name with a new description is still assigned again.
                        if (oldRecDevice == null || oldRecDevice.Name != _options.RecordingDevice.Name || oldRecDevice.Description != _options.RecordingDevice.Description) {
                            try {
                                // we are just a recording device
                                Settings.Default.LastRecordingDeviceName = _options.RecordingDevice.Name;
                                Settings.Default.LastRecordingDeviceDescription = _options.RecordingDevice.Description;
                                _reporting.AudioSource = _options.RecordingDevice;
                            } catch (PELVOVANNotAllowedException) {
                                // Not-allowed means the session state blocks the change. The user
                                // is told that the new device takes effect only after a restart.
                                MessageBox.Show("Recording device can not be changed in the current state.\nYou have to restart the application for the changes to become effective.");
                            } catch (PELVOVANAudioDeviceException exc) {
                                // NotSuitable gets its own message; every other audio device
                                // exception gets a generic one.
                                if (exc.Reason == AudioDeviceExceptionReasons.NotSuitable)
                                    MessageBox.Show("The chosen audio device is not suitable for speech recognition");
                                else
                                    MessageBox.Show("The chosen audio device can not be set");
                            }
                        }
                    }

                    if (_options.PlaybackDevice != null) {
                        // The same name-and-description comparison decides whether the playback
                        // device is reassigned. Every failure here is reported and swallowed, so
                        // the remaining options are still applied.
                        if ((oldPlaybackDevice == null || oldPlaybackDevice.Name != _options.PlaybackDevice.Name || oldPlaybackDevice.Description != _options.PlaybackDevice.Description)) { 
                            // new device has been selected, so set it in the speech client
                            try {
                                // As with the recording device, the name and description are
                                // stored before the device is assigned.
                                Settings.Default.LastPlaybackDeviceName = _options.PlaybackDevice.Name;
                                Settings.Default.LastPlaybackDeviceDescription = _options.PlaybackDevice.Description;
                                // let's set playback device only if it is different from the current one
                                _reporting.PlaybackDevice = _options.PlaybackDevice;
                            } catch (PELVOVANNotAllowedException exc) {
                                MessageBox.Show(string.Format("Playback device can not be set in this session state ({0}).\nYou have to restart the application for the changes to become effective.", exc.Reason));
                            } catch (Exception exc) {
                                MessageBox.Show("Failed to set playback device.\nException: " + exc.Message);
                            }
                        }
                    }

                    // Cursor synchronization
                    _reporting.PlaybackOptions.SynchronizeWithTextCursor = _options.PlaybackOptions.SynchronizeWithTextCursor;
                    // The values are copied onto the session's existing PlaybackOptions object
                    // rather than replacing that object.
                    _reporting.PlaybackOptions.AudioBackspaceInterval = _options.PlaybackOptions.AudioBackspaceInterval;

                    // Changes UI Language
                    _reporting.UILanguage = _options.UILanguage;

                    // store last selected options values
                    Settings.Default.LastSynchronizeWithTextCursorValue = _options.PlaybackOptions.SynchronizeWithTextCursor;
                    // These stored values are the ones kept in Settings.Default between runs.
                    Settings.Default.LastAudioBackspaceValue = _options.PlaybackOptions.AudioBackspaceInterval;
                }
            } finally {
                // This clears the field on every exit from the method, including exceptions thrown
                // while showing or applying the options.
                _options = null;
            }
        }
        #endregion

        /// <summary>
        /// The NAudio type is looked up by name at run time and built with Activator. This makes
        /// the call depend on a constructor taking the stream and the wave format, and the result
        /// is returned as object.
        /// </summary>
        private object GetWorkingInstructionWaveStream() {
            // get the RawSourceWaveStream type
            Type rawSourceStreamType = GetNAudioAssembly().GetType("NAudio.Wave.RawSourceWaveStream");
            // initialize the instance
            return Activator.CreateInstance(rawSourceStreamType, _workingInstructionStream, GetWorkingInstructionWaveFormat());
        }

        /// <summary>
        /// Milliseconds are computed as the byte length times 1000, divided by the average bytes
        /// per second. Multiplying first keeps fractions of a second. For example, 48000 bytes at
        /// 32000 bytes per second gives 48000000 / 32000 = 1500 ms, not the 1000 ms that dividing
        /// first would give.
        /// </summary>
        private long GetWorkingInstructionLengthMs() {
            // calculated the stream length
            return (long) ((_workingInstructionStream.Length*1000)/GetWorkingInstructionWaveFormat().AverageBytesPerSecond);
        }
    }
}
