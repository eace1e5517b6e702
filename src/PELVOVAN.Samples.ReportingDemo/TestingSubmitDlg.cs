using System;
using Microsoft.Win32;
using PELVOVAN.CentralRepository;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Workflow;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Xsl; 

namespace PELVOVAN.Samples.ReportingDemo
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// Interaction logic for TestingSubmitDlg.xaml
    /// </summary>
    //---------------------------------------------------------------------------
    public partial class TestingSubmitDlg : Window
    {
        //-----------------------------------------------------------------------
        /// <summary>
        /// Default constructor
        /// </summary>
        //-----------------------------------------------------------------------
        public TestingSubmitDlg()
        {
            InitializeComponent();


            // The priority list is built from the enum itself, so every defined priority appears
            // in declaration order and new values show up without changes here.
            Array deferredRecognitionPrioritiesValues = Enum.GetValues(typeof(DeferredRecognitionPriorities));
            foreach (var deferredRecognitionPriority in deferredRecognitionPrioritiesValues)
            {
                comboBoxPriority.Items.Add(deferredRecognitionPriority);
            }
            // Index 0 is the first declared enum value, which need not be Low, the fallback used
            // on submit.
            comboBoxPriority.SelectedIndex = 0;

            // At construction the author and group lists are empty, so setting index 0 leaves them
            // with no selection until the lists are filled.
            comboBoxAuthor.SelectedIndex = 0;
            comboBoxReportingGroup.SelectedIndex = 0;

            textBoxInfo.Text = "This functionality is intended to quickly test Deferred Recognition use cases.\n\nIt does not describe a recommended Reporting use case.\n";
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event handler for the Browse button.
        /// </summary>
        /// <param name="sender">Object containing the sender of the event.</param>
        /// <param name="e">Parameters for the event.</param>
        //-----------------------------------------------------------------------
        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "Wave Files (*.wav)|*.wav" ;
            openFile.RestoreDirectory = true;
            if (openFile.ShowDialog() == true)
            {
                textBoxFilePath.Text = openFile.FileName;
                // A job name the user typed is kept; only an empty or whitespace name is replaced
                // by the chosen file name, extension included.
                if (string.IsNullOrWhiteSpace(textBoxJobName.Text))
                {
                    textBoxJobName.Text = System.IO.Path.GetFileName(openFile.FileName);
                }
            }
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event handler for the Submit button.
        /// </summary>
        /// <param name="sender">Object containing the sender of the event.</param>
        /// <param name="e">Parameters for the event.</param>
        //-----------------------------------------------------------------------
        private void ButtonSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty path skips submission; whitespace or a missing file still goes
            // on to the document constructor and its exception handlers.
            if (textBoxFilePath.Text != String.Empty)
            {
                try
                {
                    // SelectedValue is null while the author or group list has no selection, so
                    // ToString throws here and lands in the generic handler.
                    SpeechDocument newDoc =  new SpeechDocument(textBoxFilePath.Text, comboBoxAuthor.SelectedValue.ToString(),
                                             comboBoxReportingGroup.SelectedValue.ToString(), (bool)checkBoxTelephony.IsChecked);

                    DeferredRecognitionPriorities selectedPriority;
                    try
                    {
                        // Unboxing a null or non-enum SelectedItem throws, and the inner catch
                        // then falls back to Normal rather than aborting the submit.
                        selectedPriority = (DeferredRecognitionPriorities)comboBoxPriority.SelectedItem;
                    }
                    catch
                    {
                        selectedPriority = DeferredRecognitionPriorities.Normal;
                    }
                    WorkflowFactory.DeferredRecognition.Submit(newDoc, selectedPriority, textBoxJobName.Text);
                    DialogResult = true;
                }
                catch (PELVOVANUnsupportedDataFormatException)
                {
                    // An unsupported format leaves DialogResult unset, so the dialog stays open
                    // for another file, unlike the generic failure which closes it.
                    MessageBox.Show(string.Format("Submitting file {0} for deferred recognition failed due to unsupported audio format.", textBoxFilePath.Text));
                }
                catch(Exception)
                {
                    MessageBox.Show(string.Format("Submitting file {0} for deferred recognition failed.", textBoxFilePath.Text));
                    // Setting DialogResult to false closes the modal dialog, so any failure other
                    // than an unsupported format ends the dialog.
                    DialogResult = false;                
                }                    
            }        
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event handler for the Fill Author Names button.
        /// </summary>
        /// <param name="sender">Object containing the sender of the event.</param>
        /// <param name="e">Parameters for the event.</param>
        //-----------------------------------------------------------------------
        private void ButtonRetrieveAuthors_Click(object sender, RoutedEventArgs e)
        {            
            try
            {
                // Open the CR to fetch the users
                User user;
                // Each lookup opens and closes its own repository session; if GetUsers throws,
                // CloseDataSession is skipped and the session is left open.
                CentralRepositoryFactory.OpenDataSession("Administrator", "<admin-password>", out user);
                // Fetch the users
                List<User> users = CentralRepositoryFactory.UserAdministration.GetUsers();
                // Close the CR
                CentralRepositoryFactory.CloseDataSession();
                // Check that there were users in the CR
                if (users.Count > 0)
                {
                    // The author list is replaced only when the repository returns users; an empty
                    // result keeps the previous entries.
                    users.Sort();
                    comboBoxAuthor.Items.Clear();
                    // Fill the combobox
                    foreach (User user2 in users)
                    {
                        comboBoxAuthor.Items.Add(user2.LogonName);
                    }
                    // Selecting index 0 raises SelectionChanged, which reloads the reporting
                    // groups for that author.
                    comboBoxAuthor.SelectedIndex = 0;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Failed to connect to PELVOVAN Central Repository:\n" + ex.ToString());
            }            
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event handler for the Author Combo box selection changing.
        /// </summary>
        /// <param name="sender">Object containing the sender of the event.</param>
        /// <param name="e">Parameters for the event.</param>
        //-----------------------------------------------------------------------
        private void ComboBoxAuthor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // fill the reporting group
            if (comboBoxAuthor.Items.Count > 0)
            {
                try
                {
                    User user;
                    CentralRepositoryFactory.OpenDataSession("Administrator", "<admin-password>", out user);

                    // Groups are cleared before the fetch, so a failed lookup leaves the group
                    // list empty instead of showing the previous author's groups.
                    comboBoxReportingGroup.Items.Clear();
                    // Clearing the author list also raises SelectionChanged with SelectedItem null
                    // while Items.Count is already 0, which the count check above skips.
                    List<ReportingGroup> reportGroups = CentralRepositoryFactory.UserAdministration.GetAssignedReportingGroups(comboBoxAuthor.SelectedItem.ToString());

                    // Close the CR
                    CentralRepositoryFactory.CloseDataSession();

                    // Check that there were reporting groups in the CR
                    if (reportGroups.Count > 0)
                    {
                        // An author with no assigned groups leaves the group list empty, and
                        // submitting then fails on the null SelectedValue.
                        reportGroups.Sort();
                        // Fill the combobox
                        foreach (ReportingGroup reportGroup in reportGroups)
                        {
                            comboBoxReportingGroup.Items.Add(reportGroup.Name);
                        }
                        comboBoxReportingGroup.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to connect to PELVOVAN Central Repository:\n" + ex.ToString());
                }                    
            }
        }
    }
}
