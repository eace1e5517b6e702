/*
 * Log-on dialog that calls IReporting.LogOn with the entered name, password, mode, credential flag
 * and optional URI. On load it restores the last user and mode index from the settings and shows
 * or hides the mode-specific controls. A successful logon stores the name, password and checkbox
 * state in the public properties and closes with DialogResult true. Name, password and
 * reporting-group failures leave the window open with the offending field outlined in red and a
 * tooltip, while connection, microphone, audio and other errors show a message box and close it.
 * Settings are changed in memory only; this window never calls Save.
 */
using System;
using System.Windows;    
using System.Windows.Controls;
using PELVOVAN.Reporting;
using System.Windows.Media;
using System.Windows.Input;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class LoginWindow : Window
    {
        #region Types and Modules

        /// <summary>
        /// Reporting control used for logging on.
        /// </summary>
        private IReporting _reporting;

        /// <summary>
        /// Captured from the logon text box in Window_Loaded and used to reset both the text box
        /// and the password box after an error.
        /// </summary>
        private Brush _defaultTxtBoxBorderBrush;
        private Thickness _defaultTxtBoxBorderThickness;

        #endregion


        #region Construction and Destruction

        /// <summary>
        /// Creates a new <see cref="LoginWindow"/>.
        /// </summary>
        /// <param name="reporting"><see cref="_reporting"/>.</param>
        public LoginWindow(IReporting reporting)
        {
            // Empty rather than null until a logon succeeds.
            LoggedOnUser = string.Empty;
            _reporting = reporting;
            InitializeComponent();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Taken by casting the combo box index, so the order of the mode entries has to match the
        /// ReportingModes values.
        /// </summary>
        public ReportingModes ReportingMode { get; private set; }

        /// <summary>
        /// Logged on user.
        /// </summary>
        public string LoggedOnUser { get; private set; }

        /// <summary>
        /// Password of the logged on user.
        /// </summary>
        public string LoggedOnUserPassword { get; private set; }

        /// <summary>
        /// Holds the raw checkbox state; LogOn instead receives it only for modes 1 and 2, so a
        /// checked box in mode 0 passes false to LogOn but sets this to true.
        /// </summary>
        public bool OmitCredentialsCheck { get; private set; }

        #endregion


        #region Events

        /// <summary>
        /// Make initializations after the window has been loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured before Text is assigned below, because that assignment raises TextChanged,
            // which restores these values.
            _defaultTxtBoxBorderBrush = textBoxLogonName.BorderBrush;
            _defaultTxtBoxBorderThickness = textBoxLogonName.BorderThickness;
            
            textBoxLogonName.Text = Properties.Settings.Default.LastUser;
            dictationModeBox.SelectedIndex = Properties.Settings.Default.LastModeIndex;

            textBoxLogonName.Focus();
            textBoxLogonName.SelectAll();

            // Called directly in case setting the index raised no SelectionChanged.
            ShowHideControls();
        }

        /// <summary>
        /// Tries to log on.
        /// Closes Dialog with DialogResult.Ok when login succeeds.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // The mode index is stored before the attempt, so it is kept even when the logon
            // fails.
            ReportingMode = (ReportingModes)dictationModeBox.SelectedIndex;

            Properties.Settings.Default.LastModeIndex = dictationModeBox.SelectedIndex;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                
                // A different user must not reuse the previous user's reporting group.
                if (Properties.Settings.Default.LastUser != textBoxLogonName.Text)
                {
                    _reporting.ReportingGroup = string.Empty;
                }

                // The checkbox counts only in modes 1 and 2, the same indexes in which
                // ShowHideControls shows it.
                bool omitCredentials = withoutCredentials.IsChecked.Value
                    && (dictationModeBox.SelectedIndex == 2
                    || dictationModeBox.SelectedIndex == 1);

                // An empty URI field is passed as null; the value is passed in every mode, though
                // the field is visible only in mode 3.
                string ferUri = string.IsNullOrEmpty(tbFerUri.Text) ? null : tbFerUri.Text;

                _reporting.LogOn(textBoxLogonName.Text, passwordBox.Password, ReportingMode, omitCredentials, ferUri); 

                // Reached only when LogOn did not throw, so a failed attempt leaves the stored
                // user and group unchanged.
                if (Properties.Settings.Default.LastUser != textBoxLogonName.Text)
                {
                    Properties.Settings.Default.LastUser = textBoxLogonName.Text;
                    Properties.Settings.Default.LastReportingGroup = string.Empty;
                }

                LoggedOnUser = textBoxLogonName.Text;
                LoggedOnUserPassword = passwordBox.Password;
                OmitCredentialsCheck = withoutCredentials.IsChecked.Value;
                this.DialogResult = true;
            }
            catch (PELVOVANUserLogonException ulex)
            {
                // The fields are cleared before the red border is set, because clearing raises the
                // change handlers that reset the border; the window stays open for another try.
                switch (ulex.AuthenticationResult)
                {
                    case CentralRepository.AuthenticationResult.InsufficientRights:
                        passwordBox.Password = string.Empty;
                        passwordBox.BorderBrush = new SolidColorBrush(Colors.Red);
                        passwordBox.BorderThickness = new Thickness(2);
                        passwordBox.ToolTip = "User is not an author";
                        break;
                    case CentralRepository.AuthenticationResult.InvalidPassword:
                        passwordBox.Password = string.Empty;
                        passwordBox.BorderBrush = new SolidColorBrush(Colors.Red);
                        passwordBox.BorderThickness = new Thickness(2);
                        passwordBox.ToolTip = "Invalid password";
                        break;
                    case CentralRepository.AuthenticationResult.UserNotFound:
                        textBoxLogonName.Text = string.Empty;
                        passwordBox.Password = string.Empty;
                        textBoxLogonName.BorderBrush = new SolidColorBrush(Colors.Red);
                        textBoxLogonName.BorderThickness = new Thickness(2);
                        textBoxLogonName.ToolTip = "Logon name not found";
                        break;
                    // Any other result ends the dialog without setting DialogResult.
                    default:
                        MessageBox.Show(ulex.Message, "Internal error");
                        Close();
                        return;
                }
            }
            catch (PELVOVANReportingGroupNotFoundException)
            {
                // The window stays open, and both stored group values are cleared so the next
                // attempt does not ask for the same group again.
                textBoxLogonName.BorderBrush = new SolidColorBrush(Colors.Red);
                textBoxLogonName.BorderThickness = new Thickness(2);
                textBoxLogonName.ToolTip = "Reporting Group not assigned anymore";

                // forget assigned reporting group of last logon.
                Properties.Settings.Default.LastReportingGroup = string.Empty;
                _reporting.ReportingGroup = string.Empty;
            }
            catch (PELVOVANRemoteConnectionException rrcex)
            {
                // handle the case where logon fails due to exclusive logon by
                // someone else
                if (rrcex.Reason == ConnectionFailures.ExclusiveOperationInProgress)
                {
                    // Returns without closing so the user can simply press OK again.
                    MessageBox.Show("Exclusive logon operation in progress. Please try again.", "Remote connection error");
                    return;
                }
                // Used for any reason not matched below; the window closes in every case except an
                // exclusive operation.
                string message = "Connection to remote host failed.";
                switch (rrcex.Reason)
                {
                    case ConnectionFailures.EndpointNotFound:
                        message = "Frontend-Remote activity is not available or not reachable.";
                        break;
                    case ConnectionFailures.PermissionDenied:
                        message = "Permission denied when accessing Frontend-Remote activity. Please check firewall settings.";
                        break;
                    case ConnectionFailures.Timeout:
                        message = "Frontend-Remote activity has been reached but did not respond within reasonable time.";
                        break;
                }
                MessageBox.Show(message, "Remote connection error");
                Close();
            }
            catch (PELVOVANUncalibratedMicrophoneException rmex)
            {
                // Microphone and audio failures end the dialog, as the catch-all does.
                MessageBox.Show(string.Format("{0} Reason: {1}", rmex.Message, rmex.Reason),
                   "Reporting Demo", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                return;
            }
            // Capture microphone-Events
            catch (PELVOVANAudioDeviceException aex)
            {
                MessageBox.Show(string.Format("{0}\nReason: {1}", aex.Message, aex.Reason), "Reporting Demo", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                return;
            }
            catch (Exception ex)
            {
                // The inner message is added when there is one, otherwise left empty.
                string message = string.Format("Exception: [{0}]\r\nInner Exception: [{1}] ", ex.Message, ex.InnerException != null ? ex.InnerException.Message : string.Empty);
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                return;
            }
            finally
            {               
                // Runs on every path, including the returns in the catch blocks, so the wait
                // cursor never stays on.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Delete red border and tooltip.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxLogonName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Restores the values captured in Window_Loaded and drops the error tooltip.
            textBoxLogonName.BorderBrush = _defaultTxtBoxBorderBrush;
            textBoxLogonName.BorderThickness = _defaultTxtBoxBorderThickness;
            textBoxLogonName.ToolTip = null;
        }

        /// <summary>
        /// Delete red border and tooltip.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Uses the text box defaults, since only those were captured.
            passwordBox.BorderBrush = _defaultTxtBoxBorderBrush;
            passwordBox.BorderThickness = _defaultTxtBoxBorderThickness;
            passwordBox.ToolTip = null;
        }

        /// <summary>
        /// Configures visbility of controls according to mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DictationModeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowHideControls();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Helper method for the selection of controls according to the reporting
        /// mode.
        /// </summary>
        private void ShowHideControls()
        {
            // Hidden keeps the checkbox's layout space, while the URI controls below use Collapsed
            // and give theirs up.
            if (dictationModeBox.SelectedIndex == 2
                    || dictationModeBox.SelectedIndex == 1)
            {
                withoutCredentials.Visibility = Visibility.Visible;
            }
            else
            {
                withoutCredentials.Visibility = Visibility.Hidden;
            }

            // The URI field is shown only for mode index 3.
            if (dictationModeBox.SelectedIndex == 3)
            {
                lFerUri.Visibility = Visibility.Visible;
                tbFerUri.Visibility = Visibility.Visible;
            }
            else
            {
                lFerUri.Visibility = Visibility.Collapsed;
                tbFerUri.Visibility = Visibility.Collapsed;
            }

        }

        #endregion
    }
}
