/*
 * Loads reporting groups into a list and submits training data to the workflow in one of two ways.
 * The first way takes a list of picked files and sends each one under the selected group's
 * administrator user. The second reads a text file of semicolon-separated lines and sends one
 * submission per line, using the user, group and file named on that line. Both submit handlers run
 * their loop on the UI thread, advance a progress bar through the Dispatcher, show a wait cursor
 * until they finish, and close the dialog with a true result only after every item has gone
 * through.
 */
using Microsoft.Win32;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Workflow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// Interaction logic for SubmitTrainingDataDlg.xaml
    /// </summary>
    public sealed partial class SubmitTrainingDataDlg : Window
    {
        /// <summary>
        /// Matches the shape of SetValue(DependencyProperty, object), so a progress bar's SetValue
        /// can be wrapped and handed to Dispatcher.Invoke, which takes a Delegate plus its
        /// arguments.
        /// </summary>
        private delegate void PropertySetter(DependencyProperty property, object value);

        public SubmitTrainingDataDlg()
        {
            // Must run first, since it creates the named controls that the following lines and
            // GetReportgGroups write to.
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.GroupInfoBox.Text = StringResourceHelper.GetString(@"Adaptation_Configuration_User_Name");
            this.FileFormatBox.Text = StringResourceHelper.GetString(@"Adaptation_Configuration_User_Password");

            this.GroupInfoBox.IsReadOnly = true;
            this.FileFormatBox.IsReadOnly = true;

            // Get list of reporting groups.
            this.GetReportgGroups();
        }

        private void GetReportgGroups()
        {
            try
            {
                // Get the reporting groups.
                List<ReportingGroup> reportingGroups
                    = CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroups();
                // With no groups the list stays empty and nothing is selected, so SelectedValue is
                // null and the submit button handler throws; its catch block reports that.
                if (reportingGroups.Count <= 0)
                {
                    return;
                }

                // Uses ReportingGroup's default comparison, so the list order and the default
                // first entry follow that ordering.
                reportingGroups.Sort();

                // Add each reporting group to the list.
                foreach (ReportingGroup reportingGroup in reportingGroups)
                {
                    // Only the name is stored, so SelectedValue later yields the group name string
                    // that the repository and workflow calls receive.
                    this.ReportingGroupBox.Items.Add(reportingGroup.Name);
                }

                // Assume first in list as default.
                this.ReportingGroupBox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // A failure partway through keeps the items that were added before it and leaves
                // the dialog open.
                string caption = StringResourceHelper.GetString(@"Exception_Caption");
                ApplicationLogger.ShowErrorDialog(ex, caption, MessageBoxImage.Hand, false);
            }
        }

        private void adaptationSubmitCommandFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box.
                OpenFileDialog dlg = new OpenFileDialog();
                string filter = StringResourceHelper.GetString(@"Dialog_File_Browse_Filter");
                dlg.Filter = filter;
                string title = StringResourceHelper.GetString(@"Dialog_File_Submit_Adaptation_Title");
                dlg.Title = title;
                dlg.Multiselect = true;

                if (dlg.ShowDialog() != true)
                {
                    // Continue waiting for right action.
                    return;
                }

                // Picked files are appended and earlier entries are kept; duplicates are not
                // filtered, so a file listed twice is submitted twice.
                foreach (string fname in dlg.FileNames)
                {
                    this.FileListBox.Items.Add(fname);
                }
            }
            catch (Exception ex)
            {
                string caption = StringResourceHelper.GetString(@"Exception_Caption");
                ApplicationLogger.ShowErrorDialog(ex, caption, MessageBoxImage.Hand, false);
            }
        }

        /// <summary>
        /// Submits every listed file under the first user of the selected group who holds the
        /// ReportingGroupAdministrator role, always with DoReportingGroupTraining and no further
        /// options.
        /// </summary>
        private void adaptationCommandSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            // Carries a failure out of the try, so the error dialog appears only after finally has
            // restored the cursor.
            Exception localException = null;

            try
            {
                // Get user's id, deduce the rest from reporting group id.
                List<User> users
                    = CentralRepositoryFactory.ReportingGroupAdministration.GetAssignedUsers(this.ReportingGroupBox.SelectedValue.ToString());
                // Roles is a bit set, so a user holding ReportingGroupAdministrator together with
                // other roles still matches; only the first match is used.
                User userToSubmitFrom = users.Find(u => (u.Roles & UserRoles.ReportingGroupAdministrator) == UserRoles.ReportingGroupAdministrator);
                // If no user of the group holds the administrator role, nothing is submitted; this
                // return still passes through finally.
                if (userToSubmitFrom == null)
                {
                    string message = StringResourceHelper.GetString(@"Management_No_User_Assigned_To_Reporting_Group");
                    string caption = StringResourceHelper.GetString(@"Submit_Training_Data_Dialog_Processing_Results_Title");
                    ApplicationLogger.ShowMessageDialog
                        (
                        string.Format(message, this.ReportingGroupBox.SelectedValue.ToString()),
                        caption,
                        MessageBoxImage.Asterisk,
                        false
                        );

                    return;
                }

                GroupProgressBar.Minimum = 0;
                // Maximum equals the file count, so the bar is full when the last file starts.
                GroupProgressBar.Maximum = this.FileListBox.Items.Count;
                GroupProgressBar.Value = 0;
                GroupProgressBar.Visibility = Visibility.Visible;
                // A double because ProgressBar.ValueProperty is typed double, and the boxed value
                // passed to SetValue must match that type. It also counts the files reached, which
                // the closing message uses.
                double i = 0.0;

                PropertySetter progressBarSetValue
                    = GroupProgressBar.SetValue;

                // Set the Cursor to indicate that we are performing here.
                Mouse.OverrideCursor = Cursors.Wait;

                // submit only by file
                foreach(string fileName in this.FileListBox.Items)
                {
                    // Invoke on the dialog's own thread at Background priority lets queued
                    // higher-priority work, such as rendering, run first. That way the bar
                    // repaints even though this loop holds the UI thread.
                    i = i + 1;
                    (this.Dispatcher).Invoke
                        (
                            progressBarSetValue,
                            DispatcherPriority.Background,
                            ProgressBar.ValueProperty,
                            i
                        );
                    // Logged before the call, so the log shows which file was being attempted when
                    // a submission fails.
                    ApplicationLogger.LogMessage(string.Format(@"user: {0}; rrg: {1}; {2}", userToSubmitFrom.LogonName, this.ReportingGroupBox.SelectedValue.ToString(), fileName), null);
                    // If this throws, the loop stops. Earlier files stay submitted, later ones are
                    // skipped, and the dialog stays open while the error is shown.
                    WorkflowFactory.Adaptation.SubmitTrainingDataFromFile
                        (
                            userToSubmitFrom.LogonName,
                            this.ReportingGroupBox.SelectedValue.ToString(),
                            TrainingFlags.DoReportingGroupTraining,
                            fileName,
                            null,
                            false
                        );
                }

                // Reaching this line means every iteration completed, so i equals the number of
                // listed files, for example "3" for three files.
                string message1 = StringResourceHelper.GetString(@"Submit_Training_Data_Data_Submitted");
                string caption1 = StringResourceHelper.GetString(@"Submit_Training_Data_Dialog_Processing_Results_Title");
                ApplicationLogger.ShowMessageDialog
                    (
                    string.Format(message1, i.ToString()),
                    caption1,
                    MessageBoxImage.Asterisk,
                    false
                    );

                // Closes the dialog when it was shown with ShowDialog and returns true to the
                // caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                if (localException == null)
                {
                    localException = ex;
                }
            }
            finally
            {
                // Runs on every exit, including the early return above, so the wait cursor is
                // always cleared.
                Mouse.OverrideCursor = null;
            }

            if (localException != null)
            {
                string caption = StringResourceHelper.GetString(@"Exception_Caption");
                ApplicationLogger.ShowErrorDialog(localException, caption, MessageBoxImage.Exclamation, false);
            }
        }

        private void adaptationSubmitRangeDataSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            Exception localException = null;

            try
            {
                // The path is opened as typed; an empty or missing path throws, and the catch
                // below reports it. The using block also disposes the reader on the early return
                // after validation.
                using (StreamReader submitDataFile = new StreamReader(this.FilePathBox.Text))
                {
                    // Link Checkboxes to Submit Training Data flags
                    TrainingFlags submitFlags = new TrainingFlags();
                    if (this.TrainingFlagOneBox.IsChecked == true)
                    {
                        submitFlags |= TrainingFlags.DoAcousticTraining;
                    }

                    if (this.TrainingFlagTwoBox.IsChecked == true)
                    {
                        submitFlags |= TrainingFlags.DoReportingGroupTraining;
                    }

                    List<string> lines = new List<string>();
                    List<string> invalidLines = new List<string>();
                    int countLines = 0;
                    // The whole file is read and checked before anything is submitted, so one
                    // malformed line stops the run with nothing sent.
                    while (!submitDataFile.EndOfStream)
                    {
                        string submitDataLine = submitDataFile.ReadLine();
                        string[] processedLines = submitDataLine.Split(';');

                        // Gives the 1-based line number that the invalid-line message shows.
                        countLines++;
                        lines.Add(submitDataLine);

                        // A valid line has exactly five semicolon-separated fields:
                        // "u1;grpA;a.txt;x;true" splits into five. An empty line gives one field
                        // and "u1;grpA;a.txt;x;true;" gives six, so both are reported. No other
                        // check is made on the field contents.
                        if (processedLines.Length != 5)
                        {
                            string format = StringResourceHelper.GetString(@"Submit_Training_Data_Invalid_Line");
                            invalidLines.Add(string.Format(format, countLines));
                        }
                    }

                    if (invalidLines.Count > 0)
                    {
                        string caption = StringResourceHelper.GetString(@"Submit_Training_Data_Dialog_Processing_Results_Title");
                        // The resource format takes a newline as argument 0 and the joined
                        // per-line messages as argument 1.
                        string invalidLinesMessage =
                            string.Format(StringResourceHelper.GetString(@"Submit_Training_Data_Invalid_Values_In_Lines"),
                            Environment.NewLine,
                            string.Join(Environment.NewLine, invalidLines));

                        ApplicationLogger.ShowMessageDialog(
                            invalidLinesMessage,
                            caption,
                            MessageBoxImage.Exclamation,
                            false
                            );
                        return;
                    }

                    // Submit the Adaptation Data
                    double i = 0.0;

                    FileProgressBar.Minimum = 0;
                    // One step per line, so the bar is full when the last line starts.
                    FileProgressBar.Maximum = lines.Count;
                    FileProgressBar.Value = 0;
                    FileProgressBar.Visibility = Visibility.Visible;

                    PropertySetter progressBarSetValue
                        = FileProgressBar.SetValue;

                    // Set the Cursor to indicate that we are performing here.
                    Mouse.OverrideCursor = Cursors.Wait;

                    foreach (string line in lines)
                    {
                        i = i + 1;
                        (this.Dispatcher).Invoke
                            (
                                progressBarSetValue,
                                DispatcherPriority.Background,
                                ProgressBar.ValueProperty,
                                i
                            );
                        // Fields map by position: values[0] is the logon name, values[1] the
                        // reporting group and values[2] the file, in the same argument order as
                        // the call in the other submit handler. values[3] and values[4] fill the
                        // places where that handler passes null and false.
                        string[] values = line.Split(';');
                        ApplicationLogger.LogMessage(
                            string.Format(@"values=<{0}><{1}><{2}><{3}><{4}><{5}>",
                            values[0],
                            values[1],
                            values[2],
                            values[3],
                            values[4],
                            submitFlags.ToString()),
                            null);

                        // Convert.ToBoolean accepts "true" or "false" in any letter case. Text
                        // such as "1" or "yes" throws FormatException, which stops the loop with
                        // earlier lines already submitted.
                        WorkflowFactory.Adaptation.SubmitTrainingDataFromFile(values[0], values[1], submitFlags, values[2], values[3], Convert.ToBoolean(values[4]));
                    }

                    string message2 = StringResourceHelper.GetString(@"Submit_Training_Data_Data_Submitted");
                    string caption2 = StringResourceHelper.GetString(@"Submit_Training_Data_Dialog_Processing_Results_Title");
                    ApplicationLogger.ShowMessageDialog(
                        string.Format(message2, i.ToString()),
                        caption2,
                        MessageBoxImage.Asterisk,
                        false
                        );

                    // Closes the dialog with a true result only after every line was submitted.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                if (localException == null)
                {
                    localException = ex;
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            if (localException != null)
            {
                string caption = StringResourceHelper.GetString(@"Exception_Caption");
                ApplicationLogger.ShowErrorDialog(localException, caption, MessageBoxImage.Exclamation, false);
            }
        }

        private void browseCommandData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box.
                OpenFileDialog dlg = new OpenFileDialog();
                string filter = StringResourceHelper.GetString(@"Submit_Training_Data_File_Dialog_Filter");
                dlg.Filter = filter;
                string title = StringResourceHelper.GetString(@"Submit_Training_Data_File_Dialog_Title");
                dlg.Title = title;

                bool? dialogResult = dlg.ShowDialog();
                if (dialogResult != true)
                {
                    // Continue waiting for right action.
                    return;
                }

                // Only the path is stored here; the file is read when the range submit button is
                // pressed.
                this.FilePathBox.Text = dlg.FileName;
            }
            catch (Exception ex)
            {
                string caption = StringResourceHelper.GetString(@"Exception_Caption");
                ApplicationLogger.ShowErrorDialog(ex, caption, MessageBoxImage.Hand, false);
            }
        }
    }
}
