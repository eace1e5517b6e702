/*
 * Part of the main window that handles menu and toolbar commands. Some handlers start the RC.exe
 * executable from the application folder: once with the user's quoted credentials and the last
 * recording device, and otherwise with fixed status arguments. Others show device details, swap
 * two marker strings in every rich text box, and cut an audio range through the toolbar extension,
 * either from the playhead to the end or between positions typed into a dialog. One handler opens
 * a Speech Document in a hidden Word instance and binds it to a reporting session; others switch
 * the UI language or match audio device names.
 */
using Microsoft.Win32;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Controls.Wpf;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Samples.ReportingDemo.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Forms.Application;
using Path = System.IO.Path;

namespace PELVOVAN.Samples.ReportingDemo
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : Window, IDisposable
   {
      #region PELVOVAN Control Launching

      #region Events concerning PELVOVAN Cursors launch

      /// <summary>
      /// Called when [launch PELVOVAN cursor with current user credentials command].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void PELVOVANCursorLaunchWithCurrentUserCredentialsCmd(object sender, RoutedEventArgs e)
      {
         string cursorExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RC.exe");
         // The user and password go through QuoteCommandLineArgument. The microphone value is the
         // saved device name and description joined by a semicolon and wrapped in literal quotes
         // without escaping.
         string programCallArguments = string.Format("{0} -pwd:{1} -mic:\"{2}\"",
                                                     QuoteCommandLineArgument(_user),
                                                     QuoteCommandLineArgument(_userPassword), 
                                                     Settings.Default.LastRecordingDeviceName + ";" + Settings.Default.LastRecordingDeviceDescription);
         try
         {
            // Failure to start, for example when the executable is missing, throws and is reported
            // by the catch below instead of reaching the success message.
            Process.Start(cursorExePath, programCallArguments);
            MessageBox.Show("PELVOVAN Cursor was launched using command line parameters: \n" + programCallArguments, "Info");
         }
         catch (Exception exception)
         {
            MessageBox.Show("PELVOVAN Cursor couldn't be started: " + exception.Message, "Error");
         }
      }

      /// <summary>
      /// Quotes a command line argument if it contains whitespace or quotes.
      /// </summary>
      /// <param name="value">The argument value.</param>
      /// <returns>The argument as it can be placed on a command line.</returns>
      private static string QuoteCommandLineArgument(string value)
      {
         // Values with no space, tab or quote, and null or empty values, are returned as they are.
         // For example, jdoe stays jdoe.
         if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
         {
            return value;
         }

         // Follows the Windows argument-parsing convention: a backslash run is doubled and one
         // more is added when it is followed by a quote, and is kept as it is otherwise. For
         // example, say "hi" becomes "say \"hi\"", and a\b c stays a\b c inside the added quotes.
         StringBuilder sb = new StringBuilder("\"");
         int backslashes = 0;
         foreach (char c in value)
         {
            if (c == '\\')
            {
               backslashes++;
               // Backslashes are only counted here, because how many to write depends on the
               // character that follows the run.
               continue;
            }
            sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            backslashes = 0;
            sb.Append(c);
         }
         // Trailing backslashes are doubled so the closing quote is not escaped. For example,
         // C:\my dir\ becomes "C:\my dir\\".
         sb.Append('\\', backslashes * 2);
         sb.Append('"');
         return sb.ToString();
      }

      /// <summary>
      /// Called when [set PELVOVAN cursor state to active command].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void PELVOVANCursorSetStateToActiveCmd(object sender, RoutedEventArgs e)
      {
         string cursorExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RC.exe");
         // Uses the same executable path as the launch handler, with fixed arguments. No try/catch
         // surrounds this start.
         Process.Start(cursorExePath, "-send ChangeStatus Active");
      }

      /// <summary>
      /// Called when [set PELVOVAN cursor state to inactive command].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void PELVOVANCursorSetStateToInactiveCmd(object sender, RoutedEventArgs e)
      {
         string cursorExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RC.exe");
         Process.Start(cursorExePath, "-send ChangeStatus Inactive");
      }

      /// <summary>
      /// Called when [device checking command].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
      private void DeviceCheckingCmd(object sender, RoutedEventArgs e)
      {
         StringBuilder sb = new StringBuilder();

         // The DLL summary comes from a static call and is placed first, so it is shown even if
         // the device details below fail.
         sb.AppendLine(ReportingControlDevices.SpeechMikeCtrl.GetDeviceDllsString());
         sb.AppendLine();

         // Any exception while creating the device control or reading its details is swallowed.
         // The message box then shows only the DLL part.
         try
         {
            ReportingControlDevices.SpeechMikeCtrl speechMikeControl = new ReportingControlDevices.SpeechMikeCtrl();
            sb.Append(speechMikeControl.GetDeviceDetailsString());
         }
         catch
         {
            
         }

         MessageBox.Show(sb.ToString(), "ReportingDemo", MessageBoxButton.OK, MessageBoxImage.Information);
      }

      private void FlipTextCmd(object sender, RoutedEventArgs e)
      {
         // Only direct children of ClientGrid are searched. A LabelTextBoxCtrl is used only when
         // its EditControl is a RichTextBox.
         IEnumerable<RichTextBox> rtbs = ClientGrid.Children
            .OfType<LabelTextBoxCtrl>()
            .Where(item => item.EditControl is RichTextBox)
            .Select(item => item.EditControl as RichTextBox);

         foreach (var rtb in rtbs)
         {
            FlipTextInRTB(rtb);
         }
      }

      /// <summary>
      /// Swaps every occurrence of pattern1 with pattern2 and the reverse in the rich text box, by
      /// editing the saved RTF text and loading it back.
      /// </summary>
      void FlipTextInRTB(RichTextBox rtb)
      {
         string pattern1 = "Pattern-1-67";
         string temporaryPattern = "TemporaryPatter456";
         string pattern2 = "Pattern-2-significantly-significantly-longer-12345";

         // The range covers the whole document, so both the save and the later load affect all
         // content.
         TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
         string rtfText = null;
         using (MemoryStream ms = new MemoryStream())
         {
            textRange.Save(ms, DataFormats.Rtf);
            // Text is matched in the RTF markup. An occurrence is found only where the pattern is
            // stored unbroken, with no control words inside it.
            rtfText = Encoding.UTF8.GetString(ms.ToArray());
         }
         // The swap needs a temporary marker, because replacing pattern1 with pattern2 directly
         // would let the next step turn those back. Trace with "P1 x P2": it becomes "T x P2",
         // then "T x P1", then "P2 x P1". Any text that already equals the temporary marker would
         // also end up as pattern2.
         rtfText = rtfText.Replace(pattern1, temporaryPattern);
         rtfText = rtfText.Replace(pattern2, pattern1);
         rtfText = rtfText.Replace(temporaryPattern, pattern2);
         using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(rtfText)))
         {
            // Loading into the same range replaces the whole document with the edited RTF.
            textRange.Load(ms, DataFormats.Rtf);
         }
      }

      private void CutAudioFromPositionToEndCmd(object sender, RoutedEventArgs e)
      {
         // The range runs from the current playhead to the audio length, so it covers the
         // remaining audio. It raises the same event the dialog handler uses.
         Range r = new Range()
         {
            Start = _reportingToolbarExtension.AudioPosition,
            End = _reportingToolbarExtension.AudioLength
         };

         _reportingToolbarExtension.RaiseReportingControlEvent(ReportingControlItemTypes.CutFromToButton, r);
      }

      private void CutFromToCmd(object sender, RoutedEventArgs e)
      {
         try
         {
            CutFromToDialog dialog = new CutFromToDialog();
            dialog.Owner = this;

            // The dialog is prefilled with the same values as the cut-to-end command. The user can
            // edit either field.
            dialog.StartPositionInMs.Text = _reportingToolbarExtension.AudioPosition.ToString();
            dialog.EndPositionInMs.Text = _reportingToolbarExtension.AudioLength.ToString();

            // ShowDialog returns a nullable bool, so both true and null count as confirmation.
            if (dialog.ShowDialog() != false)
            {
               int startPositionInMs;
               int endPositionInMs;

               // Text that does not parse as a 32-bit integer throws. The exception is shown by
               // the catch below and no event is raised. Start is not checked against end.
               if (!Int32.TryParse(dialog.StartPositionInMs.Text, out startPositionInMs))
               {
                  throw new ArgumentException("Invalid argument; [StartPositionInMs={0}]", dialog.StartPositionInMs.Text);
               }

               if (!Int32.TryParse(dialog.EndPositionInMs.Text, out endPositionInMs))
               {
                  throw new ArgumentException("Invalid argument; [EndPositionInMs={0}]", dialog.EndPositionInMs.Text);
               }

               Range r = new Range()
               {
                  Start = startPositionInMs,
                  End = endPositionInMs
               };

               _reportingToolbarExtension.RaiseReportingControlEvent(ReportingControlItemTypes.CutFromToButton, r);
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show("Error: " + ex.Message);
         }
      }

      /// <summary>
      /// This method illustrates how to use Interop to open the SD in Microsoft Word and enable the speech-to-text session. 
      /// It requires Microsoft Word to be installed and have Microsoft Office Interop assemblies referenced.
      /// </summary>
      private void OpenHiddenWordCmd(object sender, RoutedEventArgs e)
      {
         Microsoft.Office.Interop.Word.Application winword = null;
         Microsoft.Office.Interop.Word.Document document = null;

         try
         {
            DocumentsSelectionDialog dialog = new DocumentsSelectionDialog();
            dialog.Owner = this;
            if (dialog.ShowDialog() != false)
            {
               // Sets up the edit control for Word with the SEC layout before Word is started.
               PrepareEditControl(ControlDescription.Type.MicrosoftWord, NewDocument.LayoutType.SEC, null);

               // Missing.Value fills the optional parameters of the COM Open call.
               object missing = System.Reflection.Missing.Value;

               // Word starts invisible and is shown only at the end of the method, after binding
               // and session setup have succeeded.
               winword = new Microsoft.Office.Interop.Word.Application() { Visible = false };

               SpeechDocument sd = new SpeechDocument(dialog.SDPath());

               object filename;

               // The user's chosen Word file is opened if one was given. Otherwise the Speech
               // Document's text is exported as a .docx and that file is opened.
               if (dialog.WordDocSpecified())
               {
                  filename = dialog.wordDocumentPath.Text;
                  document = winword.Documents.Open(ref filename,
                                                    ref missing, ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing);
               }
               else
               {
                  // GetTempPath ends with a directory separator, so plain concatenation gives a
                  // valid path. The file name is fixed, so every run uses the same temporary file.
                  string savedDocumentFilePath = Path.GetTempPath() + "word.docx";
                  sd.ExtractTextDocument("Word", savedDocumentFilePath, SpeechDocumentExportFormats.Docx);
                  filename = savedDocumentFilePath;
                  document = winword.Documents.Open(ref filename,
                                                    ref missing, ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing, ref missing, ref missing,
                                                    ref missing, ref missing);
               }


               IReporting reporting = ReportingFactory.Reporting;

               // The Word document must be bound before OpenSession, so the session has a
               // speech-enabled element to work with. RequestEditControl is passed as the
               // callback.
               reporting.BindSpeechEnabledUIElement(document);

               reporting.OpenSession(sd, RequestEditControl);

               // Checks the dictation menu item so it matches the session that was just opened.
               m_MenuItemSetDictationStateActivated.IsChecked = true;

               // Replaces the current selection in Word with the literal text XXXX before the
               // window is shown.
               winword.Selection.Range.Text = "XXXX";

               winword.Visible = true;
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show("Error: " + ex.Message);
         }
      }

      #endregion

      #region Calibration stuff

      /// <summary>
      /// Toggles the calibration.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs" /> instance containing the event data.</param>
      private void ToggleCalibrationLanguageEnglish(object sender,
                                                    System.Windows.Input.ExecutedRoutedEventArgs e)
      {
         // The three language menu items act as one exclusive choice. Each handler sets all three
         // check states before changing the reporting UI language.
         miCalibrationLanguageEnglish.IsChecked = true;
         miCalibrationLanguageGerman.IsChecked = false;
         miCalibrationLanguageFrench.IsChecked = false;
         _reporting.UILanguage = UILanguages.en_US;
      }

      private void ToggleCalibrationLanguageGerman(object sender,
                                                    System.Windows.Input.ExecutedRoutedEventArgs e)
      {
         miCalibrationLanguageEnglish.IsChecked = false;
         miCalibrationLanguageGerman.IsChecked = true;
         miCalibrationLanguageFrench.IsChecked = false;
         _reporting.UILanguage = UILanguages.de_DE;
      }

      private void ToggleCalibrationLanguageFrench(object sender,
                                                    System.Windows.Input.ExecutedRoutedEventArgs e)
      {
         miCalibrationLanguageEnglish.IsChecked = false;
         miCalibrationLanguageGerman.IsChecked = false;
         miCalibrationLanguageFrench.IsChecked = true;
         _reporting.UILanguage = UILanguages.fr_FR;
      }

      #endregion

      #endregion

      /// <summary>
      /// Returns true only when the enumerated recording and playback devices have unique
      /// normalized names and include both current devices. In that case the matching device
      /// objects are returned through the out parameters. On every false path, a message is traced
      /// and shown and both out parameters stay null.
      /// </summary>
      private bool ValidateAndMatchAudioDevices(string currentRecordingDeviceName, string currentPlaybackDeviceName, out RecordingDevice matchedRecordingDevice, out PlaybackDevice matchedPlaybackDevice)
      {
         matchedRecordingDevice = null;
         matchedPlaybackDevice = null;
         // Removes a digit or hyphen that is followed by a hyphen and a space. For example, "Mic
         // (2- USB)" becomes "Mic (USB)", so names differing only in that prefix compare equal.
         string regExPattern = "[0-9-]- ";
         string errMsg = string.Empty;

         currentRecordingDeviceName = Regex.Replace(currentRecordingDeviceName, regExPattern, String.Empty);
         currentPlaybackDeviceName = Regex.Replace(currentPlaybackDeviceName, regExPattern, String.Empty);

         var recordingDevices = RecordingDevice.EnumerateCompliantDevices();
         // The `as` casts reuse the enumeration when it is already an array or list, so it is not
         // enumerated again. The list and the array hold the same devices in the same order, which
         // lets an index found in the list select from the array.
         var recordingDevicesArray = recordingDevices as RecordingDevice[] ?? recordingDevices.ToArray();
         var recordingDevicesList = recordingDevices as IList<RecordingDevice> ?? recordingDevicesArray.ToList();
         HashSet<string> set1 = new HashSet<string>();
         foreach (RecordingDevice rd in recordingDevicesList)
         {
            var normalizedRecordingDeviceName = Regex.Replace(rd.Name, regExPattern, String.Empty);
            // HashSet.Add returns false for a name already present. A duplicate normalized name
            // would make matching by name ambiguous, so the method fails immediately.
            if (!set1.Add(normalizedRecordingDeviceName))
            {
               errMsg = String.Format("Retrieved list of compliant recording devices contains duplicate names! [name={0}]", rd.Name);
               Trace.WriteLine(errMsg);
               MessageBox.Show(errMsg);
               return false;
            }
         }
         var playbackDevices = PlaybackDevice.EnumerateCompliantDevices();
         var playbackDevicesArray = playbackDevices as PlaybackDevice[] ?? playbackDevices.ToArray();
         var playbackDevicesList = playbackDevices as IList<PlaybackDevice> ?? playbackDevicesArray.ToList();
         HashSet<string> set2 = new HashSet<string>();
         foreach (PlaybackDevice pd in playbackDevicesList)
         {
            var normalizedPlaybackDeviceName = Regex.Replace(pd.Name, regExPattern, String.Empty);
            if (!set2.Add(normalizedPlaybackDeviceName))
            {
               errMsg = String.Format("Retrieved list of compliant playback devices contains duplicate names! [name={0}]", pd.Name);
               Trace.WriteLine(errMsg);
               MessageBox.Show(errMsg);
               return false;
            }
         }
         // The sets contain every normalized name, so this check fails when either current device
         // is missing from its list.
         if (!set1.Contains(currentRecordingDeviceName) || !set2.Contains(currentPlaybackDeviceName))
         {
            errMsg = String.Format("Retrieved list of compliant devices does not contain original device! [currentRecordingDeviceName={0}]; [currentPlaybackDeviceName={1}]",
               currentRecordingDeviceName,
               currentPlaybackDeviceName);
            Trace.WriteLine(errMsg);
            MessageBox.Show(errMsg);
            return false;
         }

         // FindIndex uses the same normalization as the sets, so it returns the first device whose
         // normalized name matches.
         int recordingDeviceIndex = recordingDevicesList.ToList()
            .FindIndex(x => Regex.Replace(x.Name, regExPattern, String.Empty).Equals(currentRecordingDeviceName));
         if (recordingDeviceIndex < 0)
         {
            errMsg = String.Format("Retrieved list of compliant recording devices does not contain original device! [currentRecordingDeviceName={0}]",
               currentRecordingDeviceName);
            Trace.WriteLine(errMsg);
            MessageBox.Show(errMsg);
            return false;
         }
         int playbackDeviceIndex = playbackDevicesList.ToList()
            .FindIndex(x => Regex.Replace(x.Name, regExPattern, String.Empty).Equals(currentPlaybackDeviceName));
         if (playbackDeviceIndex < 0)
         {
            errMsg = String.Format("Retrieved list of compliant playback devices does not contain original device! [currentPlaybackDeviceName={0}]",
               currentPlaybackDeviceName);
            Trace.WriteLine(errMsg);
            MessageBox.Show(errMsg);
            return false;
         }
         // The indices come from the list but select from the array, which is valid because both
         // have the same order.
         matchedRecordingDevice = recordingDevicesArray[recordingDeviceIndex];
         matchedPlaybackDevice = playbackDevicesArray[playbackDeviceIndex];

         return true;
      }

      private void PatientList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // Double-clicking the patient list runs the same action as ApplicationCommandsNew.
         ApplicationCommandsNew();
      }
   }
}
