/*
 * Backs a dialog that sends existing text and WAV files for profile training of a chosen author
 * and reporting group. The author list and each author's reporting groups come from central
 * repository queries, each run between OpenDataSession and CloseDataSession. The checkbox handlers
 * build trainingFlags bit by bit, and the browse buttons check the matching box once a file is
 * picked. The submit button passes the selections, flags, file paths and telephony choice to the
 * adaptation workflow.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PELVOVAN.CentralRepository;
using PELVOVAN.Workflow;
using PELVOVAN.Workflow.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class TestingTrainingDialog : Window
    {
        /// <summary>
        /// Built up by the checkbox handlers and passed unchanged to SubmitTrainingDataFromFile.
        /// </summary>
        private TrainingFlags trainingFlags;

        public TestingTrainingDialog()
        {
            InitializeComponent();

            textBoxInfo.AcceptsReturn = true;
            textBoxInfo.Text = "This functionality is intended to quickly test training of profiles \n\n" +
                               "with existing text and/or sound files.\n\n" + 
                               "It does not describe a recommended Reporting use case.\n";
            
            this.comboBoxAuthor.SelectedIndex = 0;
            this.comboBoxReportingGroup.SelectedIndex = 0;
        }

        private void ButtonBrowseTXT_Click(object sender, RoutedEventArgs e)
        {
            string selectedFile = string.Empty;
            // An empty result means the dialog was cancelled; picking a file checks the box, which
            // raises Checked and adds the flag.
            if ((selectedFile = FileBrowse("Text file (*.txt,*.rtf)|*.txt;*.rtf")) != string.Empty)
            {
                this.textBoxTxtFilePath.Text = selectedFile;
                this.checkBoxRGTraining.IsChecked = true;
            }
        }

        private void ButtonBrowseWav_Click(object sender, RoutedEventArgs e)
        {
            string selectedFile = string.Empty;
            if ((selectedFile = FileBrowse("Sound file (*.wav)|*.wav")) != string.Empty)
            {
                this.textBoxWavFilePath.Text = selectedFile;
                this.checkBoxAcousticTraining.IsChecked = true;
            }
        }

        private string FileBrowse(string filter)
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = filter;
            ofd.RestoreDirectory = true;

            // ShowDialog returns a nullable bool, so only an explicit true counts as a chosen
            // file.
            if (ofd.ShowDialog() == true)
            {
                return ofd.FileName;
            }

            return string.Empty;
        }

        private void ButtonSubmitTrainingData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IAdaptation adaptation = WorkflowFactory.Adaptation;

                // SelectedValue is null when a combo box has no selection, so ToString throws; the
                // catch shows that as a message.
                adaptation.SubmitTrainingDataFromFile(
                    this.comboBoxAuthor.SelectedValue.ToString(),
                    this.comboBoxReportingGroup.SelectedValue.ToString(),
                    this.trainingFlags,
                    this.textBoxTxtFilePath.Text,
                    this.textBoxWavFilePath.Text,
                    this.checkBoxTelephony.IsChecked == true);
                    
                // Setting DialogResult closes the window when it was opened with ShowDialog.
                this.DialogResult = true;
            }
            catch(System.Exception ex)
            {
                MessageBox.Show("Submitting file(s) for training failed: " + ex.Message);
            }
        }

        private void CheckBoxRGTraining_Checked(object sender, RoutedEventArgs e)
        {
            // OR sets the reporting-group bit and keeps any other bits.
            this.trainingFlags = this.trainingFlags | TrainingFlags.DoReportingGroupTraining;
        }

        private void CheckBoxAcousticTraining_Checked(object sender, RoutedEventArgs e)
        {
            this.trainingFlags = this.trainingFlags | TrainingFlags.DoAcousticTraining;
        }

        private void CheckBoxRGTraining_Unchecked(object sender, RoutedEventArgs e)
        {
            // XOR clears the bit only when it is set, as it is when this follows a Checked event;
            // without one it would set the bit instead.
            this.trainingFlags = this.trainingFlags ^ TrainingFlags.DoReportingGroupTraining;
        }

        private void CheckBoxAcousticTraining_Unchecked(object sender, RoutedEventArgs e)
        {
            this.trainingFlags = this.trainingFlags ^ TrainingFlags.DoAcousticTraining;
        }

        private void ButtonRetrieveAuthors_Click(object sender, RoutedEventArgs e)
        {
            User user = null;
             
            try
            {
                // Every call to the repository needs an open data session, which is closed right
                // after the query.
                CentralRepositoryFactory.OpenDataSession("Administrator", "<password>", out user);
                List<User> users = CentralRepositoryFactory.UserAdministration.GetUsers();
                CentralRepositoryFactory.CloseDataSession();

                // Fill the user combo box
                if (users.Count > 0)
                {
                    // An empty result leaves the existing author list as it was.
                    users.Sort();
                    this.comboBoxAuthor.Items.Clear();

                    foreach (User iter in users)
                    {
                        this.comboBoxAuthor.Items.Add(iter.LogonName);
                    }
                    
                    // Selecting the first author raises SelectionChanged, which reloads that
                    // author's reporting groups.
                    this.comboBoxAuthor.SelectedIndex = 0;
                }
            }
            catch(System.Exception ex)
            {
                MessageBox.Show("Failed to connect to PELVOVAN Central Repository:\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Skipped when the author list is empty, as it is while being cleared and refilled.
        /// </summary>
        private void ComboBoxAuthor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fill the reporting group combo box
            if (this.comboBoxAuthor.Items.Count > 0)
            {
                User user = null;
             
                try
                {
                    CentralRepositoryFactory.OpenDataSession("Administrator", "<password>", out user);

                    // Cleared before the query, so a failed query leaves the list empty.
                    this.comboBoxReportingGroup.Items.Clear();
                    List<ReportingGroup> reportingGroups =
                        CentralRepositoryFactory.UserAdministration.GetAssignedReportingGroups(
                            this.comboBoxAuthor.SelectedItem.ToString());

                    CentralRepositoryFactory.CloseDataSession();
                    if (reportingGroups.Count > 0)
                    {
                        reportingGroups.Sort();
                        
                        foreach (ReportingGroup iter in reportingGroups)
                        {
                            this.comboBoxReportingGroup.Items.Add(iter.Name);
                        }

                        this.comboBoxReportingGroup.SelectedIndex = 0;
                    }
                }
                catch(System.Exception ex)
                {
                    MessageBox.Show("Failed to connect to PELVOVAN Central Repository:\n" + ex.ToString());
                }
            }
        }
    }
}
