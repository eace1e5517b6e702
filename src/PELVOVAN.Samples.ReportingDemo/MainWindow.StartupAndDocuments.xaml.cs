using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using ReportingControlDevices;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Controls.Wpf;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Samples.ReportingDemo.Properties;

namespace PELVOVAN.Samples.ReportingDemo
{
  using System.Windows.Media;

  /// <summary>
  /// Class is, beside the App class, the central part of the application.
  /// Main window class implements the UI and the navigation between the screens
  /// and it does call the required API methods.
  /// </summary>
  public partial class MainWindow : Window
  {
    #region Window loaded event handler

    /// <summary>
    /// This method will be activated when the main window is loaded.
    /// It's the place to do initializations and to show the login screen.
    /// </summary>
    /// <param name="sender">Sender delivering the event.</param>
    /// <param name="e">Event data.</param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      string deviceName = string.Empty;
      string deviceDescription = string.Empty;

      ReportingFactory.UnhandledExceptionEvent += ReportingFactory_UnhandledExceptionEvent;
      

      comboBoxFontSize.ItemsSource = _fontSizes;

      // PatientList is created here and only its Patients collection is kept, as the items source
      // of the PatientData grid.
      var pList = new PatientList();
      PatientData.ItemsSource = pList.Patients;

      try
      {
          // Reading ReportingFactory.Reporting is where a missing component shows up. On that
          // exception the window closes before any handler or control is registered, so nothing
          // below may run without _reporting.
          _reporting = ReportingFactory.Reporting; 
      }
      catch (PELVOVANComponentNotInstalledException ex)
      {
        MessageBox.Show(string.Format("A required reporting component is not installed. The application will exit now...\r\n[DependentComponent={0}]", ex.DependentComponent) , "Missing PELVOVAN component");
        Close();
        return;
      }

      // Bindings resolve against the reporting state object. They do not resolve against the
      // window itself.
      this.DataContext = _reporting.CurrentState;

      // Link PELVOVAN user control into UI.
      _reporting.Controls.Add(PelvovanReportingToolbar);

      // ReportingTaskbarExtension (simulating an integration of toolbar
      // buttons into the frame application).
      _reportingTaskbarExtension = new ReportingTaskbarExtension();
      // Controls registered in this collection are driven by the reporting engine, so every
      // toolbar, extension and control device must be added before logon.
      _reporting.Controls.Add(_reportingTaskbarExtension);

      // Help on ReportingToolbarExtension
      _reportingToolbarExtension = new ReportingToolbarExtension();
      // This goes through ReportingFactory.Reporting rather than _reporting. The try above has
      // already read the same property without throwing, so both names refer to the reporting
      // instance used throughout this method.
      ReportingFactory.Reporting.Controls.Add(_reportingToolbarExtension);

      // Keyboard control device: function keys drive recording and playback.
      _reporting.Controls.Add(new KeyboardControlDevice());

      // The handler is attached before logon, so state changes raised during LogOn or by the
      // options dialog already reach it.
      PELVOVAN.Reporting.ReportingFactory.Reporting.CurrentState.PropertyChanged +=CurrentState_PropertyChanged;

      // Note: The change in the window's title is done after the login only,
      // because of change of reporting mode by the PELVOVAN administrator.

      if (Samples.ReportingDemo.Properties.Settings.Default.IntermediateSDSaveEnabled)
      {
        // A red mode title marks that intermediate speech-document saving is enabled in the
        // settings.
        TitleReportingMode.Foreground = new SolidColorBrush(Colors.Red);
      }

      try
      {
        // Playback options come from the last session. Any failure here, such as an out-of-range
        // value, is swallowed so that startup continues with the engine defaults.
        _reporting.PlaybackOptions.SynchronizeWithTextCursor =
          Samples.ReportingDemo.Properties.Settings.Default.LastSynchronizeWithTextCursorValue;

        // The stored setting is cast to ulong. A negative stored value wraps to a very large
        // number or throws, and any throw is absorbed by the empty catch.
        _reporting.PlaybackOptions.AudioBackspaceInterval =
          (ulong)Samples.ReportingDemo.Properties.Settings.Default.LastAudioBackspaceValue;
      }
      catch 
      {
        // ignore exception
      }

      // Check audio device settings.
      if (string.IsNullOrEmpty(Samples.ReportingDemo.Properties.Settings.Default.LastRecordingDeviceName) ||
          string.IsNullOrEmpty(Samples.ReportingDemo.Properties.Settings.Default.LastPlaybackDeviceName))
      {
        // Show options dialog (modal).
        if (!TryOptionsDialog())
          return;
      }
      else // audio settings are available, but may be incorrect
      {
        RecordingDevice recordingDevice;
        PlaybackDevice playbackDevice;

        try
        {
          // deviceName and deviceDescription are declared outside the try so the error message
          // names the device that failed. That is the recording pair or the playback pair,
          // depending on which constructor threw.
          deviceName = Samples.ReportingDemo.Properties.Settings.Default.LastRecordingDeviceName;
          deviceDescription = Samples.ReportingDemo.Properties.Settings.Default.LastRecordingDeviceDescription;
          recordingDevice = new RecordingDevice(deviceName, deviceDescription);

          deviceName = Samples.ReportingDemo.Properties.Settings.Default.LastPlaybackDeviceName;
          deviceDescription = Samples.ReportingDemo.Properties.Settings.Default.LastPlaybackDeviceDescription;
          playbackDevice = new PlaybackDevice(deviceName, deviceDescription);

          // Both devices are built before either is assigned. A failing playback device therefore
          // leaves the audio source unchanged.
          _reporting.AudioSource = recordingDevice;
          _reporting.PlaybackDevice = playbackDevice;
        }
        catch (PELVOVANAudioDeviceException ex)
        {
          string messageHead = "Device is not available";
          string messageBody = string.Format("Previously used device not found.\n\nDetails:\nName: [{0}]\nDescription: [{1}]\nException-text: {2} ",
                                            deviceName, deviceDescription, ex.Message);

          MessageBox.Show(messageBody, messageHead);

          // Show options dialog (modal).
          if (!TryOptionsDialog())
            return;
        }
        catch (PELVOVANInvalidArgumentException)
        {
          // An empty or invalid stored name ends up here. The user picks a device in the options
          // dialog rather than the application exiting.
          MessageBox.Show("Recording device not set - please select one");

          // Show options dialog (modal).
          if (!TryOptionsDialog())
            return;
        }
        catch
        {
          // Any other failure is treated as fatal. The window closes and the rest of
          // initialisation is skipped.
          MessageBox.Show("Unexpected error in setting audio device - terminating...");
          Close();
          return;
        }
      }

      // SpeechMike device setting
      try
      {       
          // These are device-name tests and need both devices set. After the options dialog either
          // one could still be null.
          if (_reporting.AudioSource != null && _reporting.PlaybackDevice != null)
          {
              // The SpeechMike is detected by a substring of either device name. It is added as a
              // control only when the device reports itself present.
              if (_reporting.AudioSource.Name.Contains("SpeechMike") || _reporting.PlaybackDevice.Name.Contains("SpeechMike"))
              {
                  // Constructing the control device throws if its driver is missing. The catch
                  // below turns that into an informational message, not a failure.
                  _speechMike = new ZentevikControlDevice();

                  // Add control device if it is present
                  if (_speechMike.IsPresent)
                  {
                      _reporting.Controls.Add(_speechMike);
                  }
              }
          }
      }
      catch
      {
          Trace.WriteLine("Zentevik SpeechMike (control device) driver not installed.");
         
          // Inform the user that there might be a problem with one of  the control device drivers.
          MessageBox.Show(Properties.Resources.ControlDeviceMessageSpeechMike, "ReportingDemo Information");
      }


      // Olympus/DR control device setting
      try
      {
          if (_reporting.AudioSource != null && _reporting.PlaybackDevice != null)
          {
              // The DR device matches only on exact names. Unlike the SpeechMike branch, it is
              // added without a presence check.
              if (_reporting.AudioSource.Name.Equals("Microphone Control (DR)") || _reporting.PlaybackDevice.Name.Equals("Speaker Control (DR)"))
              {
                  _olympus = new OlympusControlDevice();
                  _reporting.Controls.Add(_olympus);
              }
          }
      }
      catch
      {
          Trace.WriteLine("OlympusControlDevice (control device) driver not installed.");

          // Inform the user that there might be a problem with one of  the control device drivers.
          MessageBox.Show(Properties.Resources.ControlDeviceMessageOlympus, "ReportingDemo Information");
      }



      // Check shift key state, if it's pressed, simulate dictation fro wav input file.
      if (Keyboard.IsKeyDown(Key.LeftShift))
      {
        // Holding left Shift during startup swaps the microphone for a wave file as dictation
        // input. This runs after the device checks, so it overrides the configured recording
        // device.
        var openFile = new OpenFileDialog { Filter = "Wave Files (*.wav)|*.wav|All Files (*.*)|*.*", RestoreDirectory = true };

        // Show open file ,dialog box.
        if (openFile.ShowDialog() == true)
        {
            try
            {
                _reporting.AudioSource = new DictationAudioFile(openFile.FileName);
            }
            catch (PELVOVANAudioDeviceException ex)
            {
                // If the file is rejected, the previously configured audio source stays in effect.
                MessageBox.Show(string.Format("Could not set {0} as audio input. Reason: {1}.", openFile.FileName, ex.Reason));
            }
        }
      }

      // Check alt key state, if it's pressed, show audio options.
      if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
      {
        // Holding Alt forces the options dialog even when stored devices were valid.
        if (!TryOptionsDialog())
          return;
      }

      // Register auxiliary audio event handler.
      _reporting.CommandEvent += OnUserCommand;

      // Register problem event handler.
      _reporting.ProblemEvent += OnProblem;

      // Auto log on or a dialog to log on?
      bool logonWasDone = false;

      try
      {
        // Enter the window. Change cursor to waiting cursor.
        Mouse.OverrideCursor = Cursors.Wait;

        // Auto login only if a non empty user name is available.
        // Auto login is done when the user name is supplied at the command line.

        // Command line login.
        if (App.CommandLineArgs != null && App.CommandLineArgs[0] != string.Empty)
        {
          // CommandLineArgs is assumed to have at least one element when not null. An empty array
          // would throw here, be caught, and fall back to the login dialog.
          _user = App.CommandLineArgs[0];                            
          // Command-line logon always uses frontend recognition mode with an empty password.
          _reporting.LogOn(_user, string.Empty, ReportingModes.FrontendRecognition, false, null);
          logonWasDone = true;
        }
      }
      catch
      {
        // Any logon failure just falls back to the interactive login window.
        logonWasDone = false;
      }
      finally
      {
        // Remove waiting cursor.
        Mouse.OverrideCursor = null;
      }

      // If auto logon could not be performed, bring up the logon window.
      if (!logonWasDone)
      {
        // Pass this window as owner to the logon window for appopriate window placement.
        var loginWindow = new LoginWindow(_reporting) { Owner = this };

        // Bring up login window: Get user name and password as well as reportingMode.
        bool? dialogResult = loginWindow.ShowDialog();

        // A null or false dialog result both mean cancel, and the application exits.
        if ((dialogResult==null)||(dialogResult == false))
        {
          // The user pressed the Cancel button of the login dialog.
          // Exit the application.
          Close();
          return;
        }

        // Set reporting group to value stored in the settings. This will be saved on closing the window.
        ReportingModes mode = _reporting.ReportingMode;
        // The stored reporting group is applied only in these three modes. DeferredCorrection
        // keeps the group chosen at logon.
        if (mode == ReportingModes.DigitalDictation || mode == ReportingModes.FrontendRecognition || mode == ReportingModes.FrontendRecognitionRemote)
        {
          if (!string.IsNullOrEmpty(Samples.ReportingDemo.Properties.Settings.Default.LastReportingGroup))
          {
            _reporting.ReportingGroup = Samples.ReportingDemo.Properties.Settings.Default.LastReportingGroup;
          }
        }

        // Store user name for further usage.
        _user = loginWindow.LoggedOnUser;

        // Store password for further usage.
        _userPassword = loginWindow.LoggedOnUserPassword;

        // Also the ommitting of the check for error frequency and period.
        _omitCredentialsCheck = loginWindow.OmitCredentialsCheck;

        // Adapt window height to selected mode.
        if (loginWindow.ReportingMode == ReportingModes.DigitalDictation)
        {
          // Digital dictation has no text area to show, so the window shrinks to its slim layout.
          Height = MainWindow.SlimHeight;
        }

        // Disable Start document button, if not acting in frontend mode.
        if (loginWindow.ReportingMode == ReportingModes.DigitalDictation || loginWindow.ReportingMode == ReportingModes.Correction)
        {
          // The demo document button needs a frontend recognition session.
          btnDemo.IsEnabled = false;
        }
        
        // Adapt the dynamic toolbar for the mode.

           PelvovanReportingToolbar.GadgetPositions.GadgetPosition7.GadgetType = ReportingControlItemTypes.AudioPositionIndicator;
            // Tell the toolbar to update its layout.
            PelvovanReportingToolbar.UpdateLayout();

        // The title is set here from the mode read after logon, because the administrator may have
        // changed the mode during logon. After a command-line logon this branch is skipped and the
        // title keeps its default.
        switch (mode)
        {
          case ReportingModes.FrontendRecognition:
            TitleReportingMode.Text = @"Frontend Recognition";
            break;
          case ReportingModes.Correction:
            TitleReportingMode.Text = @"Deferred Correction";
            break;
          case ReportingModes.DigitalDictation:
            TitleReportingMode.Text = @"Digital Dictation";
            break;
          case ReportingModes.FrontendRecognitionRemote:
            TitleReportingMode.Text = @"Frontend Remote";
            break;
        }
      }

      // The drag area is taken from the named grid. The null check below guards a layout where
      // that element is absent.
      _title = DragGrid;

      // Register _mouse event handling for the title bar.
      if (_title != null)
      {
        _title.MouseLeftButtonDown += TitleMouseLeftButtonDown;
      }

      // The first state refresh runs only after logon and handler registration, so buttons reflect
      // the logged-on mode.
      UpdateWindowState(false);

      // Update the visibility of buttons/menu items depending on the current state
      UpdateWorkingInstructionGUIState();

      // Make DX test menu items invisible
      ActivateDXTestMenuItems(false);

    }
    #endregion Window loaded event handler

    /// <summary>
    /// Calling the options dialog and clean up on exception.
    /// </summary>
    /// <returns>True if options dialog terminated without exception, otherwise false.</returns>
    private bool TryOptionsDialog()
    {
      // Show options dialog (modal).
      try
      {
        // The options dialog is modal. Any exception it lets out is taken to mean no usable
        // recording device.
        OpenOptionsDlg(this, null);
      }
      catch
      {
        MessageBox.Show("Recording device cannot be set - terminating...");
        // The window is closed and false is returned. Callers must return at once, because
        // initialisation after this point assumes a configured device.
        Close();
        return false;
      }

      return true;
    }

    #region Application command event handler and related methods

    /// <summary>
    /// Event handler for the open command.
    /// </summary>
    private void ApplicationCommandsOpen()
    {
      // Check whether there is a requirement to close an active session 
      if (_reporting.IsSessionOpen && !GetConfirmationAndCloseSession("Close current session?", false))
      {
        // The user declined to close the open session, so the open command is dropped.
        return;
      }

      var openFile = new OpenFileDialog { Filter = "Speech Document Files (*.sd)|*.sd|All Files (*.*)|*.*", RestoreDirectory = true };

      // Show open file ,dialog box.
      if (openFile.ShowDialog() == true)
      {
        SpeechDocument sd;

        try
        {
          // The document is loaded before controls are cleared. A file that cannot be read leaves
          // the current controls untouched.
          sd = new SpeechDocument(openFile.FileName);
          ClearControls();
          // RequestEditControl is passed so the engine can ask the window to create the edit
          // controls the stored document needs.
          _reporting.OpenSession(sd, RequestEditControl);
          m_MenuItemSetDictationStateActivated.IsChecked = true;

    
        }
        catch (PELVOVANUnsupportedDataFormatException)
        {
          // Inform user.
          MessageBox.Show("File open failed because of unknown data format.");
          return;
        }
        catch (PELVOVANBoundUIElementMismatchException)
        {
          MessageBox.Show("File open failed because UI elements to display it are missing.");
          return;
        }
        catch (PELVOVANSpeechResourceException)
        {
          MessageBox.Show("File open failed because the required speech recognition resources are missing.");
          return;
        }
        catch (PELVOVANNotAllowedException ex)
        {
          // Inform user.
          if (ex.Reason == NotAllowedReasons.WrongState)
          {
            // WrongState is also reported when a session is still open, so the message is chosen
            // from IsSessionOpen rather than the reason alone.
            if (_reporting.IsSessionOpen)
            {
              MessageBox.Show("A document is already open. You must close this document to open a new one.");
            }
            else
            {
              MessageBox.Show("You have to log on first to open a document");
            }
          }
          else
          {
            MessageBox.Show("Opening document is currently not possible. Please retry.");
          }
          return;
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
          // Only unexpected errors release edit controls. The specific PELVOVAN exceptions above
          // return with the controls already cleared.
          CloseSessionAndReleaseEditControls(false);
          return;
        }

        if (_reporting.ReportingMode == ReportingModes.FrontendRecognition || 
            _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote)
        {
          try
          {
            // Text blocks use the default filter and exist only in frontend modes. A failure is
            // reported but leaves the document open.
            _reporting.SetUpTextBlocks(FilterData.GetDefaultFilter().FilterString);
          }
          catch
          {
            MessageBox.Show("Could not set up text blocks");
          }
        }
        UpdateWindowState(false);
      }
    }

    /// <summary>
    /// Event handler for the new command.
    /// </summary>
    private void ApplicationCommandsNew()
    {
      // Correction mode only works on existing documents, so a new one is refused before the
      // session is touched.
      if (_reporting.ReportingMode == ReportingModes.Correction)
      {
        MessageBox.Show("Can't create a new document in correction mode.");
        return;
      }

      // Check whether there is a requirement to close an active session
      if (_reporting.IsSessionOpen && !GetConfirmationAndCloseSession("Close current session?", false))
      {
        // After a declined close, the window state is refreshed and the new command stops.
        UpdateWindowState(false);
        return;
      }

      // Inital values - always use layout file
      var popup = new NewDocument
      {
        EditControlType = ControlDescription.Type.WPF_RichTextBox,
        Layout = NewDocument.LayoutType.SEC
      };

      // Configure editABLE document window
      if (_reporting.ReportingMode == ReportingModes.FrontendRecognition  || 
          _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote)
      {
        // In frontend modes the preset SEC/RichTextBox defaults are replaced by the user's choice.
        // In other modes the preset is used without a dialog.
        popup = new NewDocument();
        if (popup.ShowDialog() != true)
        {
          UpdateWindowState(false);
          return;
        }
      }

      // LayoutFile and InitialTemplateFile come from the dialog in frontend modes, and otherwise
      // from a default NewDocument instance.
      CreateNewDocument(popup.EditControlType, popup.Layout, popup.LayoutFile, popup.InitialTemplateFile);
    }

    /// <summary>
    /// Terminates an active session
    /// </summary>
    private void ApplicationCommandsClose()
    {
      // Check whether there is a requirement to close an active session
      if (_reporting.IsSessionOpen && !GetConfirmationAndCloseSession("Close current session?", false))
      {
        UpdateWindowState(false);
      }
    }

    /// <summary>
    /// The method fills _controlList with the edit controls for the chosen layout. A custom layout
    /// always reads the given file, whatever the control type.
    /// </summary>
    private void PrepareEditControl(ControlDescription.Type ctrlType, NewDocument.LayoutType layout, string layoutFile)
    {
      if (layout == NewDocument.LayoutType.Custom)
      {
        // Custom layouts bypass the control-type switch, so a custom file may describe any control
        // type.
        ReadControlDescriptionXML(layoutFile);
        return;
      }

      switch (ctrlType)
      {
        case ControlDescription.Type.WPF_RichTextBox:
          if (layout == NewDocument.LayoutType.SEC)
          {
            // Each RichTextBox layout has its own layout file in the settings. A layout value
            // other than SEC, MEC or MFS loads nothing and leaves _controlList as it was.
            ReadControlDescriptionXML(Settings.Default.Layout_SECFile);
          }
          else if (layout == NewDocument.LayoutType.MEC)
          {
            ReadControlDescriptionXML(Settings.Default.Layout_MECFile);
          }
          else if (layout == NewDocument.LayoutType.MFS)
          {
            ReadControlDescriptionXML(Settings.Default.Layout_MFSFile);
          }
          break;

        case ControlDescription.Type.DX_RichEdit:
          if (layout == NewDocument.LayoutType.SEC)
          {
            // The DX rich edit uses a separate set of layout files per layout.
            ReadControlDescriptionXML(Settings.Default.Layout_DX_SECFile);
          }
          else if (layout == NewDocument.LayoutType.MEC)
          {
            ReadControlDescriptionXML(Settings.Default.Layout_DX_MECFile);
          }
          else if (layout == NewDocument.LayoutType.MFS)
          {
            ReadControlDescriptionXML(Settings.Default.Layout_DX_MFSFile);
          }
          break;

        case ControlDescription.Type.MicrosoftWord:
          _controlList.Clear();
          // Word and Outlook get one control description with the identifier "Word" and no
          // phrases. The layout argument is ignored.
          _controlList.Add(new ControlDescription { ControlIdentifier = "Word", ControlType = ControlDescription.Type.MicrosoftWord, Phrases = new string[0] });
          Height = SlimHeight;
          return; //Do Not continue with initial template setup

        case ControlDescription.Type.MicrosoftOutlook:
          _controlList.Clear();
          _controlList.Add(new ControlDescription { ControlIdentifier = "Word", ControlType = ControlDescription.Type.MicrosoftOutlook, Phrases = new string[0] });
          Height = SlimHeight;
          return; //Do Not continue with initial template setup

        default:
          // Any other control type falls back to the given layout file.
          ReadControlDescriptionXML(layoutFile);
          break;
      }
      
      
    }

    private void CreateNewDocument(ControlDescription.Type ctrlType, NewDocument.LayoutType layout, string layoutFile, string initialTemplate = "")
    {
      // Instantiate controls that are part of the report.

      if (_reporting.ReportingMode == ReportingModes.FrontendRecognition || 
          _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote)
      {
        // Controls are prepared and built only in frontend modes. Other modes open a session
        // without local edit controls.
        PrepareEditControl(ctrlType, layout, layoutFile);

        try
        {
          SetupControls();
        }
        catch (Exception exc)
        {
          // On a layout failure, the partly created controls are released and the DX test items
          // hidden before returning. No session is opened.
          MessageBox.Show("Error in setting up the document layout: " + exc.Message, "New Report");
          CloseSessionAndReleaseEditControls(false);
          UpdateWindowState(false);
          // Make DX test menu items invisible
          ActivateDXTestMenuItems(false);
          return;
        }

        // Store default layout
        Settings.Default.NewDocumentSetting = layout.ToString();
        // The choice is stored only after setup succeeds, so a broken layout is never remembered
        // as the default.
        Settings.Default.NewDocumentControl = ctrlType.ToString();
      }

      // Instantiate a new speech document.
      try
      {
        if (!string.IsNullOrEmpty(initialTemplate) && File.Exists(initialTemplate))
        {
          // A template file that exists seeds the session with its bytes as RTF. A missing path
          // silently falls back to an empty session with the built-in templates.
          _reporting.OpenSession(File.ReadAllBytes(initialTemplate), DataFormats.Rtf);
        }
        else
        {
          // An empty session gets its initial templates only after OpenSession has succeeded.
          _reporting.OpenSession();
          SetupInitialTemplates();
        }
        m_MenuItemSetDictationStateActivated.IsChecked = true;
      }
          // Inform user.
      catch (PELVOVANNotAllowedException ex)
      {
        if (ex.Reason == NotAllowedReasons.WrongMode)
        {
          MessageBox.Show(string.Format("The current mode ({0}) does not allow creating new documents.", _reporting.ReportingMode));
        }
        else if (ex.Reason == NotAllowedReasons.WrongState)
        {
                
          if (_reporting.IsSessionOpen)
          {
            MessageBox.Show("A document is already open. You have to close this document first to open a new one.");
          }
          else
          {
            MessageBox.Show("You have to log on first to open a document");
          }
        }
        else
        {
          MessageBox.Show("Opening document is currently not possible. Please retry.");
        }

        UpdateWindowState(false);
        return;
        
      }

      // OpenSession can return without a session. This is treated as an audio calibration that
      // requires a restart.
      if (_reporting.IsSessionOpen == false)
      {
        MessageBox.Show("The session need to be restarted after audio calibration!");
        UpdateWindowState(false);
        return;
      }

      if (_reporting.ReportingMode == ReportingModes.FrontendRecognition || 
          _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote)
      {
        // for compatibility reasons, a default filter is setup here.
        try
        {
          _reporting.SetUpTextBlocks(FilterData.GetDefaultFilter().FilterString);
        }
        catch
        {
          MessageBox.Show("Could not set up text blocks");
        }
      }
      UpdateWindowState(false);
    }

    /// <summary>
    /// Drag the window by its title bar.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Event data.</param>
    void TitleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DragMove();
    }
    #endregion Application command event handler and related methods

    /// <summary>
    /// Each document field is exported to its own file. With more than one field the field name
    /// goes before the extension. For example, report.rtf with a field named Findings becomes
    /// report.Findings.rtf.
    /// </summary>
    private void ExportDocument(string filterText, SpeechDocumentExportFormats format)
    {
      if (_reporting.IsSessionOpen)
      {
        // Configure save file dialog box.
        var saveFileDialog = new SaveFileDialog
        {
          Filter = filterText,
          RestoreDirectory = true
        };

        // Show save file dialog box.
        if (saveFileDialog.ShowDialog() == true)
        {
          // false requests the full document rather than an intermediate one, the same flag
          // SaveDocument passes for a normal save.
          var sd = _reporting.RetrieveDocument(false);

          // Extract all text document fields and save them.
          var fieldInfoEnum = sd.EnumDocumentFields();

          foreach (DocumentFieldInfo dfi in fieldInfoEnum)
          {
            // Compose row file name for fiel name and base file name. Path is equal.
            var rawFileName = saveFileDialog.FileName;
            if (fieldInfoEnum.Count > 1)
            {
              rawFileName = Path.ChangeExtension(rawFileName, string.Format(".{0}{1}", dfi.Name, Path.GetExtension(rawFileName)));
            }

            try
            {
              // Extract document field to rtf text file.
              sd.ExtractTextDocument(dfi.Name, rawFileName, format);
              // In RTF output, vertical-tab characters are turned into line breaks. Existing line
              // breaks are doubled first so they stay distinct from the converted ones.
              if (format == SpeechDocumentExportFormats.Rtf)
              {
                string tmpRtf = File.ReadAllText(rawFileName);
                if (tmpRtf.Contains("\v"))
                {
                  tmpRtf = tmpRtf.Replace(Environment.NewLine, Environment.NewLine + Environment.NewLine);
                  tmpRtf = tmpRtf.Replace("\v", Environment.NewLine);

                  // write temporary RTF file
                  string filenameTmp = Path.ChangeExtension(rawFileName, string.Format(".converted{0}", Path.GetExtension(rawFileName)));
                  // The converted text goes to a sibling file, such as report.converted.rtf, and
                  // the exported file stays unchanged.
                  File.WriteAllText(filenameTmp, tmpRtf);
                }
              }
            }
            catch (IOException ex)
            {
              MessageBox.Show(ex.Message);
              // An IO failure skips to the next field. Other exceptions also fall through to the
              // next field after the message.
              continue;
            }
            catch (PELVOVANException ex)
            {
              MessageBox.Show(ex.Message);
            }
            catch
            {
              MessageBox.Show("An unexpected error occurred.");
            }
          }
        }
      }
      else
      {
        MessageBox.Show("Nothing to extract.");
      }
    }

    /// <summary>
    /// Builds RTF through WPF, by loading each field's XAML package into a FlowDocument and saving
    /// that as RTF.
    /// </summary>
    private void ConvertDocumentToRtf()
    {
      if (_reporting.IsSessionOpen)
      {
        var saveFileDialog = new SaveFileDialog { Filter = "Rich Text Files (*.rtf)|*.rtf|All Files (*.*)|*.*", RestoreDirectory = true };

        if (saveFileDialog.ShowDialog()!= true) return;

        var sd = _reporting.RetrieveDocument(false);

        var fieldInfoEnum = sd.EnumDocumentFields();

        foreach (DocumentFieldInfo dfi in fieldInfoEnum)
        {
          // Export stops at the first field that is not a WPF XAML document. Fields already
          // written stay on disk.
          if (dfi.DataFormat != SpeechDocumentExportFormats.XamlPackage)
          {
            MessageBox.Show("Conversion to RTF is available only for WPF RichTextBox Xaml Package");
            return;
          }

          // Compose row file name
          string rawFileName = saveFileDialog.FileName;
          if (fieldInfoEnum.Count > 1)
          {
            rawFileName = Path.ChangeExtension(rawFileName, string.Format(".{0}{1}", dfi.Name, Path.GetExtension(rawFileName)));
          }

          byte[] docBuffer = null;
          byte[] rtfBuffer = null;

          try
          {
            // Extract document field
            docBuffer = sd.ExtractTextDocument(dfi.Name, SpeechDocumentExportFormats.XamlPackage);
          }
          catch (IOException ex)
          {
            MessageBox.Show(ex.Message);
          }
          catch (PELVOVANException ex)
          {
            MessageBox.Show(ex.Message);
          }
          catch
          {
            MessageBox.Show("An unexpected error occurred.");
          }

          // Convert XAML to RTF material.
          if (docBuffer != null)
          {
            using (var docStream = new MemoryStream(docBuffer))
            {
              // Load extracted document
              var document = new FlowDocument();
              var documentRange = new TextRange(document.ContentStart, document.ContentEnd);
              // A TextRange spanning the whole empty FlowDocument takes in the loaded package, and
              // Save on the same range then emits all of it.
              documentRange.Load(docStream, DataFormats.XamlPackage);

              // Save the FlowDocument as RTF.
              using (MemoryStream rtfStream = new MemoryStream())
              {
                documentRange.Save(rtfStream, DataFormats.Rtf);
                rtfBuffer = rtfStream.ToArray();
              }
            }
          }

          // Write RTF material.
          if (rtfBuffer != null)
          {
            File.WriteAllBytes(rawFileName, rtfBuffer);
          }
          else
          {
            // rtfBuffer is null only when extraction failed, so this message follows the
            // extraction error shown above.
            MessageBox.Show("Failed to convert document to RTF.");
          }
        }
      }
      else
      {
        MessageBox.Show("Nothing to extract.");
      }
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {

    }
    
    #region Application command event handler and related methods, virtual buttons, command controls

    /// <summary>
    /// Event handler for the new command.
    /// </summary>
    /// <param name="sender">Sender of this command.</param>
    /// <param name="e">CommandEventData.</param>
    private void ApplicationCommandsNew(object sender, ExecutedRoutedEventArgs e)
    {
      ApplicationCommandsNew();
    }

    /// <summary>
    /// Event handler for the open command.
    /// </summary>
    /// <param name="sender">Sender of this command.</param>
    /// <param name="e">CommandEventData.</param>
    private void ApplicationCommandsOpen(object sender, ExecutedRoutedEventArgs e)
    {
      ApplicationCommandsOpen();
    }

    /// <summary>
    /// Event handler for the save command.
    /// </summary>
    /// <param name="sender">Sender of this command.</param>
    /// <param name="e">CommandEventData.</param>
    private void ApplicationCommandsSave(object sender, ExecutedRoutedEventArgs e)
    {
      SaveDocument(false);
    }

    /// <summary>
    /// Event handler for the intermediate save command.
    /// </summary>
    /// <param name="sender">Sender of this command.</param>
    /// <param name="e">CommandEventData.</param>
    private void IntermediateSave(object sender, ExecutedRoutedEventArgs e)
    {
      SaveDocument(true);
    }

    private void SaveDocument(bool intermediate = false)
    {
      if (_reporting.IsSessionOpen)
      {
        // Configure save file dialog box.
        var saveFileDialog = new SaveFileDialog
                             { Filter = "Speech Document Files (*.sd)|*.sd|All Files (*.*)|*.*", RestoreDirectory = true };

        // Show save file dialog box.
        if (saveFileDialog.ShowDialog() == true)
        {
          SpeechDocument sd = null;
          try
          {
            // true returns the intermediate state of the document, for the intermediate-save
            // command.
            sd = _reporting.RetrieveDocument(intermediate);
          }
          catch (PELVOVANRemoteConnectionException)
          {
            // Information
            const string infoMsg = "Could not save the document, because the Frontend Remote Activity is not available. Please try again later.";
            Trace.WriteLine(infoMsg);
            MessageBox.Show(infoMsg);
            return;
          }
          catch (Exception ex)
          {
            // After any other failure, the message is shown and nothing is saved, so an existing
            // file stays untouched.
            Trace.WriteLine(ex.Message);
            MessageBox.Show(ex.Message);
            return;
          }

          try
          {
            // Delete file first if it exists
            if (File.Exists(saveFileDialog.FileName))
            {
              // An existing file is deleted before saving. If the save then fails, the old file is
              // already gone.
              File.Delete(saveFileDialog.FileName);
            }

            sd.Save(saveFileDialog.FileName);
          }
          catch (IOException ex)
          {
            MessageBox.Show(ex.Message);
          }
          catch
          {
            MessageBox.Show("An unexpected error occurred.");
          }
        }
      }
      else
      {
        MessageBox.Show("Nothing to save.");
      }
    }

    /// <summary>
    /// Close current session and recreate a session with an empty text control.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Event data.</param>
    private void NewSessionReuseTextControl(object sender, ExecutedRoutedEventArgs e)
    {
      // Check document state, not allowed in correction mode.
      if (_reporting.ReportingMode == ReportingModes.Correction)
      {
        MessageBox.Show("Can't create a new document in correction mode.");
        return;
      }
        // Check whether there is a requirement to close an active session
      if (_reporting.IsSessionOpen && !GetConfirmationAndCloseSession("Close current session?", true))
      {
        // Passing true keeps the existing text control for reuse instead of releasing it.
        UpdateWindowState(true);
        return;
      }

      // Instantiate a new speech document.
      try
      {
        // Unlike the new command, no layout is prepared here. The session reuses the controls
        // already in place.
        _reporting.OpenSession();
        m_MenuItemSetDictationStateActivated.IsChecked = true;
      }
      catch (PELVOVANNotAllowedException ex)
      {
        if (ex.Reason == NotAllowedReasons.WrongMode)
        {
          MessageBox.Show(string.Format("The current mode ({0}) does not allow creating new documents.", _reporting.ReportingMode));
        }
        else if (ex.Reason == NotAllowedReasons.WrongState)
        {
          MessageBox.Show(_reporting.IsSessionOpen ? "A document is already open. You have to close this document first to open a new one." : "You have to log on first to open a document");
        }
        else
        {
          MessageBox.Show("Opening document is currently not possible. Please retry.");
        }

        UpdateWindowState(true);
        return;
      }

      if (_reporting.IsSessionOpen == false)
      {
        MessageBox.Show("The session need to be restarted after audio calibration!");
        UpdateWindowState(true);
        return;
      }

      if (_reporting.ReportingMode == ReportingModes.FrontendRecognition ||
          _reporting.ReportingMode == ReportingModes.FrontendRecognitionRemote)
      {
        // also for compatibility reasons especially for old backend version,
        // text blocks should be set up here in frontend mode.
        try
        {
          _reporting.SetUpTextBlocks(FilterData.GetDefaultFilter().FilterString);
        }
        catch
        {
          MessageBox.Show("Could not set up text blocks");
        }
      }

      UpdateWindowState(true);
    }

    /// <summary>
    /// Command event handler for 'ExtractSoundFileCmd'.
    /// </summary>
    /// <param name="sender">Sender of command event.</param>
    /// <param name="e">Command event data.</param>
    private void ExtractSoundFileCmd(object sender, ExecutedRoutedEventArgs e)
    {
      if (_reporting.IsSessionOpen)
      {
        // Configure save file dialog box.
        var saveFileDialog = new SaveFileDialog  { Filter = "Wave file PCM (*.wav)|*.wav|Wave file SPEEX (*.wav)|*.wav", RestoreDirectory = true };

        // Show save file dialog box.
        if (saveFileDialog.ShowDialog() == true)
        {
          var sd = _reporting.RetrieveDocument(false);

          try
          {
            // The format comes from the filter index, which is 1-based. The first filter is 16 kHz
            // PCM and any other selection is Speex.
            SupportedAudioFormats audioFormat = saveFileDialog.FilterIndex == 1 ? SupportedAudioFormats.PCM : SupportedAudioFormats.PELVOVANSpeex;
            
            // Extract sound file.
            sd.ExtractSound(saveFileDialog.FileName, audioFormat);
          }
          catch (IOException ex)
          {
            MessageBox.Show(ex.Message);
          }
          catch
          {
            MessageBox.Show("An unexpected error occurred.");
          }
        }
      }
      else
      {
        MessageBox.Show("Nothing to extract.");
      }
    }

    /// <summary>
    /// Command event handler for 'ExtractCorrectionDataCmd'.
    /// </summary>
    /// <param name="sender">Sender of command event.</param>
    /// <param name="e">Command event data.</param>
    private void ExtractCorrectionDataCmd(object sender, ExecutedRoutedEventArgs e)
    {
      if (_reporting.IsSessionOpen)
      {
        // Configure save file dialog box.
        var saveFileDialog = new SaveFileDialog
                             { Filter = "Correction Data Files (*.correctionData)|*.correctionData|All Files (*.*)|*.*", RestoreDirectory = true };

        // Show save file dialog box.
        if (saveFileDialog.ShowDialog() == true)
        {
          var sd = _reporting.RetrieveDocument(false);
          
          try
          {
            // Extract correction data.
            byte[] data = sd.RetrieveCorrectionData();
            // The correction data is written unchanged, as the raw bytes returned by the document.
            File.WriteAllBytes(saveFileDialog.FileName, data);
          }
          catch (IOException ex)
          {
            MessageBox.Show(ex.Message);
          }
          catch
          {
            MessageBox.Show("An unexpected error occurred.");
          }
        }
      }
      else
      {
        MessageBox.Show("Nothing to extract.");
      }
    }

   
    /// <summary>
    /// Command event handler for 'ExtractFinalReportCmd'. Calls method to extract text document.
    /// </summary>
    /// <param name="sender">Sender of command event.</param>
    /// <param name="e">Command event data.</param>
    private void ExtractFinalReportCmd(object sender, ExecutedRoutedEventArgs e)
    {
      // The first control decides the path. A WPF RichTextBox layout converts XAML to RTF through
      // WPF, and any other layout exports RTF directly from the engine.
      if (_controlList.Count > 0 && _controlList[0].ControlType == ControlDescription.Type.WPF_RichTextBox)
      {
        ConvertDocumentToRtf();
      }
      else
      {
        ExportDocument("Rich Text Files (*.rtf)|*.rtf|All Files (*.*)|*.*", SpeechDocumentExportFormats.Rtf);
      }
    }
    #endregion Application command event handler and related methods, virtual buttons, command controls

  }
}
