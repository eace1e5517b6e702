/*
 * Exports usage statistics from a WPF dialog in one of two modes: the repository's pending data
 * collection sessions, or every .sdk file under a chosen source folder. OkBtn_Click drives each
 * run. It first calls ZipFilesAndShowStatistics or ExportSourceFolderStatistics, which build a
 * Statistics object and set _destPath to its bulk export directory. Only after that does it write
 * into that directory: DumpUWSettings in both modes, plus DumpWindowsVersion and the reporting
 * group downloads for data collections. Progress reaches the progress bar and status label through
 * two SetValue delegates that are bound in the Loaded handler and run through the dispatcher. The
 * close and export buttons stay disabled for the whole run, and OnClosing refuses to close the
 * window while the close button is disabled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Threading;
using System.Diagnostics;
using System.Text;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.CentralRepository;
using User = PELVOVAN.CentralRepository.User;
using TopicPackage = PELVOVAN.CentralRepository.TopicPackage;
using PELVOVAN.Workflow;
using PELVOVAN.Reporting;
using PELVOVAN.Apps.Administration.Properties;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;


namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// Interaction logic for ExportStatisticsDlg.xaml
    /// </summary>
    public sealed partial class ExportStatisticsDlg : System.Windows.Window
    {
        /// <summary>
        /// Delegate types shaped like DependencyObject.SetValue, so a control's SetValue can be
        /// handed to Dispatcher.Invoke together with a property and a value as arguments.
        /// </summary>
        private delegate void ProgressValueSetter(DependencyProperty prop, object value);
        private delegate void ContentPropertySetter(DependencyProperty prop, object value);
        /// <summary>
        /// Session IDs read once when the dialog is built; the data collection export walks this
        /// snapshot, and the radio button label shows its count.
        /// </summary>
        private List<Guid> dataCollectionSessionIdList;
        /// <summary>
        /// Root folder of the current export, taken from the Statistics object's bulk export
        /// directory; it stays empty until an export has created that object, and every later file
        /// write and the completion message use it.
        /// </summary>
        String _destPath = String.Empty;
        /// <summary>
        /// Bound in the Loaded handler to progressBar.SetValue and statusLabel.SetValue; they stay
        /// null until Loaded runs, and every progress update passes them to Dispatcher.Invoke.
        /// </summary>
        private ExportStatisticsDlg.ProgressValueSetter _statProgressValComplete = null;
        private ExportStatisticsDlg.ContentPropertySetter _statProgressMessage = null;
        /// <summary>
        /// Count of source files copied to FailedFiles; ExportSourceFolderStatistics resets it,
        /// CopyFailedFile raises it, and a non-zero value makes OkBtn_Click show the completion
        /// message that reports failures.
        /// </summary>
        private Int32 _failedFileCount = 0;

        public ExportStatisticsDlg()
        {
            InitializeComponent();

            // Get the list of things available for processing
            dataCollectionSessionIdList = CentralRepositoryFactory.DataCollectionAdministration.GetItems();
            // The localized label is a format string filled with the session count, so 12 pending
            // sessions put 12 into its placeholder.
            dataCollectionsRadioButton.Content = String.Format(StringResourceHelper.GetString("ExportStatisticsDlg.ALLDATACOLLECTIONS"), dataCollectionSessionIdList.Count);

            statusTextBox.Text = StringResourceHelper.GetString("ExportStatisticsDlg.DefaultPath");

            statusTextBox.IsReadOnly = true;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The export disables the close button for its whole run, so while it is disabled the
            // close request is cancelled after the base handler runs; when it is enabled the close
            // goes ahead unchanged.
            if (this.closeButton.IsEnabled == false)
            {
                base.OnClosing(e);
                e.Cancel = true;
            }
        }
        private void ExportStatisticsDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding the setters here, after the named controls exist, gives the export code
            // delegates it can pass through the dispatcher; the destination box is prefilled with
            // the last destination OkBtn_Click stored in settings.
            _statProgressValComplete = new ProgressValueSetter(progressBar.SetValue);
            _statProgressMessage = new ContentPropertySetter(statusLabel.SetValue);
            destinationTextBox.Text = Settings.Default.ExportStatDestination;
        }

        private void RadioCurrentStat_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still creating controls, before later
            // ones in the markup exist, so nothing happens until they are there. Data collection
            // mode needs no source folder, and it offers saving and deleting sessions, both
            // switched on by default.
            if (browseSourceButton != null && sourceTextBox != null)
            {
                browseSourceButton.IsEnabled = false;
                sourceTextBox.IsEnabled = false;
                saveDocumentsCheckBox.IsEnabled = true;
                saveDocumentsCheckBox.IsChecked = true;
                deleteAfterExportCheckBox.IsEnabled = true;
                deleteAfterExportCheckBox.IsChecked = true;
                sourceTextBox.Text = String.Empty;
            }
        }

        private void RadioAllStat_Checked(object sender, RoutedEventArgs e)
        {
            // Source folder mode enables the folder picker and prefills it with the last source
            // stored by OkBtn_Click; saving and deleting are switched off since the source folder
            // path never reads those two boxes.
            if (browseSourceButton != null && sourceTextBox != null)
            {
                browseSourceButton.IsEnabled = true;
                sourceTextBox.IsEnabled = true;
                saveDocumentsCheckBox.IsEnabled = false;
                saveDocumentsCheckBox.IsChecked = false;
                deleteAfterExportCheckBox.IsEnabled = false;
                deleteAfterExportCheckBox.IsChecked = false;
                sourceTextBox.Text = Settings.Default.ExportStatSource;
            }
        }
        //This is the selected statistics folder
        private void StatFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts at the configured data collection path when one is set; cancelling
            // leaves the source box as it was, and the finally block disposes the WinForms dialog
            // on both paths.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

            try
            {
                if (!String.IsNullOrEmpty(Settings.Default.DataCollectionPath))
                {
                    fbd.SelectedPath = Settings.Default.DataCollectionPath;
                }

                fbd.ShowNewFolderButton = true;
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                sourceTextBox.Text = fbd.SelectedPath;
            }
            finally
            {
                fbd.Dispose();

            }
        }
        //This is the save folder path
        private void SaveFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same start folder as the source picker; only a confirmed choice replaces the
            // destination, and the return on cancel still runs the finally that disposes the
            // dialog.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

            try
            {
                if (!String.IsNullOrEmpty(Settings.Default.DataCollectionPath))
                {
                    fbd.SelectedPath = Settings.Default.DataCollectionPath;
                }

                fbd.ShowNewFolderButton = true;
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                destinationTextBox.Text = fbd.SelectedPath;
            }
            finally
            {
                fbd.Dispose();
            }
        }

        /// <summary>
        /// Runs one export synchronously on the UI thread. An empty destination stops it with a
        /// notice before anything is stored or disabled. Every early return after that still passes
        /// through the outer finally, which re-enables both buttons.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            string msg;

            // Setting the destination in the config
            // for back end processing
            if (String.IsNullOrEmpty(destinationTextBox.Text))
            {
                msg = StringResourceHelper.GetString("ExportStatisticsDlg.CHOOSESAVEFOLDER");
                string captionError = StringResourceHelper.GetString("ExportStatisticsDlg.INFORMATION");
                System.Windows.MessageBox.Show(msg,
                                               captionError,
                                               MessageBoxButton.OK);
                return;
            }

            // These values are read back by the Loaded handler and by RadioAllStat_Checked to
            // prefill the boxes next time.
            Settings.Default.ExportStatSource = sourceTextBox.Text;
            Settings.Default.ExportStatDestination = destinationTextBox.Text;
            // Disabling the close button also makes OnClosing cancel any close request until the
            // finally block below enables it again.
            closeButton.IsEnabled = false;
            exportButton.IsEnabled = false;

            try
            {
                // IsChecked is a nullable bool, so comparing with true treats both false and null
                // as source folder mode.
                if (dataCollectionsRadioButton.IsChecked == true)
                {
                    try
                    {
                        // Order matters: this call sets _destPath, which DumpWindowsVersion,
                        // DumpUWSettings and the reporting group download below all write into. It
                        // shows its own setup errors and returns normally, so only errors it lets
                        // escape reach this catch.
                        ZipFilesAndShowStatistics();

                        msg = StringResourceHelper.GetString("ExportStatisticsDlg..EXPORTING.GRAMMAR.FILES");

                        // Invoking at Background priority from the UI thread lets the dispatcher
                        // first run pending higher-priority work such as layout and rendering, so
                        // the label repaints even though the export keeps the UI thread busy.
                        Dispatcher.Invoke(_statProgressMessage, DispatcherPriority.Background, ContentControl.ContentProperty, msg);

                        DumpWindowsVersion();
                        DumpUWSettings();
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Error("ExportStatisticsDlg:", ex);
                        msg = StringResourceHelper.GetString("Common.ERRORMSG");
                        // Any failure in this block ends the export after logging and showing the
                        // error; the return skips the summary message but still re-enables the
                        // buttons.
                        ApplicationLogger.ShowErrorDialog(ex, msg, System.Windows.MessageBoxImage.Error, false);
                        return;
                    }

                    // Add in the reporting groups
                    msg = StringResourceHelper.GetString("ExportStatisticsDlg.DOWNLOADING.REPORTING.GROUP.FILES");
                    Dispatcher.Invoke(_statProgressMessage, DispatcherPriority.Background, ContentControl.ContentProperty, msg);
                    try
                    {
                        double count = 0;

                        // Each reporting group gets its own subfolder, named after the group,
                        // under ReportingGroups in the export root.
                        ReportingGroupCollection list = ManagementDataAccess.ReportingGroupAdministration.GetReportingGroups();

                        progressBar.Minimum = 0;
                        // The bar counts groups, so with 5 groups each iteration moves it one
                        // fifth of the way.
                        progressBar.Maximum = list.Count;
                        progressBar.Value = count;

                        foreach (PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup rg in list)
                        {
                            count++;
                            // Update the progress bar
                            Dispatcher.Invoke(_statProgressValComplete, DispatcherPriority.Background, System.Windows.Controls.ProgressBar.ValueProperty, count);

                            String savePath = System.IO.Path.Combine(_destPath, "ReportingGroups", rg.Name);
                            // A group whose folder already exists is skipped, so its files are
                            // neither downloaded again nor overwritten; a new folder is created
                            // first and then filled by the download.
                            if (!Directory.Exists(savePath))
                            {
                                Directory.CreateDirectory(savePath);

                                // A false result is logged and shown in a dialog naming the group,
                                // and then the loop moves on to the next group rather than
                                // stopping.
                                if (ManagementDataAccess.DataCollection.DownloadAdaptedReportingGroupFiles(rg.Id, savePath) == false)
                                {
                                    string statusMsg = StringResourceHelper.GetString("ExportStatisticsDlg.RGDOWNLOADERROR");
                                    string captionError= StringResourceHelper.GetString("Common.ERRORMSG");

                                    string downloadMsg = string.Format(statusMsg, rg.Name);
                                    PELVOVANContainer.CurrentLog.ErrorFormat(downloadMsg);
                                    ApplicationLogger.ShowMessageDialog(downloadMsg, captionError, MessageBoxImage.Error, false);
                                }
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Error("ExportStatisticsDlg",ex);
                        msg = StringResourceHelper.GetString("Common.ERRORMSG");
                        ApplicationLogger.ShowErrorDialog(ex, msg, System.Windows.MessageBoxImage.Error, false);
                        return;
                    }

                    // Clear the status message
                    Dispatcher.Invoke(_statProgressMessage, DispatcherPriority.Background, ContentControl.ContentProperty, String.Empty);
                }

                else
                {
                    try
                    {
                        // Source folder mode sets _destPath inside this call and writes
                        // UwSettings.txt there, but gathers no server, repository or reporting
                        // group information.
                        ExportSourceFolderStatistics();
                        DumpUWSettings();
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Error("ExportStatisticsDlg",ex);
                        msg = StringResourceHelper.GetString("Common.ERRORMSG");
                        ApplicationLogger.ShowErrorDialog(ex, msg, System.Windows.MessageBoxImage.Error, false);
                        return;
                    }
                }

                // Only the source folder path resets and raises this count.
                if (_failedFileCount > 0)
                {
                    // let user know of the copy failures
                    string mesgWithFailures = StringResourceHelper.GetString("ExportStatisticsDlg.EXPORTEDTOPATHWITHFAILURES");
                    string captionInfoWithFailures = StringResourceHelper.GetString("ExportStatisticsDlg.INFORMATION");
                    // The failure message receives the export root and the number of failed files,
                    // such as the root path and 3.
                    System.Windows.MessageBox.Show(String.Format(mesgWithFailures, _destPath, _failedFileCount), 
                                                   captionInfoWithFailures, MessageBoxButton.OK);
                }
                else
                {
                    // let user know successful exports
                    string mesgComplete = StringResourceHelper.GetString("ExportStatisticsDlg.EXPRTEDTOPATH");
                    string captionInfoComplete = StringResourceHelper.GetString("ExportStatisticsDlg.INFORMATION");
                    System.Windows.MessageBox.Show(String.Format(mesgComplete, _destPath),
                                                   captionInfoComplete, MessageBoxButton.OK);
                }

                this.DialogResult = true;

            }
            finally
            {
                // Runs on success, on every early return and on escaping exceptions, so the dialog
                // can always be closed again after an attempt.
                closeButton.IsEnabled = true;
                exportButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies the embedded UWSettingsSampler.txt resource into UwSettings.txt in the export
        /// root, in 32 KB chunks until Read returns 0. FileMode.CreateNew throws if that file
        /// already exists. A missing resource still leaves an empty file behind, because the file
        /// is opened before the null check.
        /// </summary>
        void DumpUWSettings()
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            using (Stream stream = assem.GetManifestResourceStream("PELVOVAN.Apps.Administration.UWSettingsSampler.txt"))
            {
                using (FileStream fs = System.IO.File.Open(System.IO.Path.Combine(_destPath, "UwSettings.txt"), System.IO.FileMode.CreateNew))
                {
                    if (stream != null)
                    {
                        byte[] buf = new byte[32768];
                        while (true)
                        {
                            int read = stream.Read(buf, 0, buf.Length);
                            if (read <= 0)
                                break;
                            fs.Write(buf, 0, read);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers server-side facts into the export root: the product version, the documents of
        /// completed adaptation jobs when requested, and a text summary of users, groups, nodes,
        /// workflows and jobs appended to UwStatInfo.txt. It needs _destPath to be set first.
        /// </summary>
        void DumpWindowsVersion()
        {
            string version = String.Empty;

            PELVOVANContainer.CurrentLog.Debug("Dump version of Windows Server");
            // Find the versions of the installed components
            Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
            // When both the core and the main assembly are loaded, the one found later in the list
            // wins; if neither is loaded, the version line stays empty.
            foreach (Assembly ass in asses)
            {
                // Find PELVOVAN.Core assembly
                if (ass.GetName().Name == "PELVOVAN.Core" ||
                    ass.GetName().Name == "PELVOVAN")
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(ass.Location);
                    version = String.Format("{0} Version: {1}",fvi.ProductName, fvi.FileVersion);
                }
            }

            List<AcousticAdaptationJob> aal = new List<AcousticAdaptationJob>();
            List<ReportingGroupAdaptationJob> rgal = new List<ReportingGroupAdaptationJob>();

            // Both job lists are fetched inside the data access scope whether or not the box is
            // checked, because the counts written further down use them after the scope ends.
            using (AppDataAccessScope scope = AppDataAccess.Initialize())
            {
                AppDataAccess.ConnectToServer();
                aal = AppDataAccess.AcousticAdaptationManager.GetJobs();
                rgal = AppDataAccess.ReportingGroupAdaptationManager.GetJobs();

                // Documents are exported only with the acoustic jobs box checked. For each
                // completed job the speech document is saved as its SpeechDocumentId with an .sdk
                // extension, and only then is the job aborted through its manager.
                if (acousticJobsCheckBox.IsChecked == true)
                {
                    List<AcousticAdaptationJob> completedJobs = aal.FindAll(delegate(AcousticAdaptationJob job)
                    {
                        return job.Status == JobStatus.Completed;
                    });

                    // The acoustic folder is created only when at least one job is completed; the
                    // loop then scans the full list and filters on Completed again.
                    if (completedJobs.Count > 0)
                    {
                        string acousticPath = System.IO.Path.Combine(_destPath, "AdaptationJobs", "Acoustic");
                        Directory.CreateDirectory(acousticPath);
                        foreach (AcousticAdaptationJob job in aal)
                        {
                            if (job.Status == JobStatus.Completed)
                            {
                                PELVOVANContainer.CurrentLog.InfoFormat("Exporting acoustic adaptation job document {0}", job.SpeechDocumentId);
                                AppDataAccess.AcousticAdaptationManager.GetSpeechDocument(job, System.IO.Path.Combine(acousticPath, job.SpeechDocumentId + @".sdk"));
                                AppDataAccess.AcousticAdaptationManager.AbortJob(job);
                            }
                        }
                    }

                    // The reporting group folder is created whenever any job exists, even if none
                    // of them is completed, so the folder can end up empty.
                    if (rgal.Count > 0)
                    {
                        string reportingGroupPath = System.IO.Path.Combine(_destPath, "AdaptationJobs", "ReportingGroup");
                        Directory.CreateDirectory(reportingGroupPath);
                        foreach (ReportingGroupAdaptationJob job in rgal)
                        {
                            if (job.Status == JobStatus.Completed)
                            {
                                PELVOVANContainer.CurrentLog.InfoFormat("Exporting reporting group adaptation job document {0}", job.SpeechDocumentId);
                                AppDataAccess.ReportingGroupAdaptationManager.GetSpeechDocument(job, System.IO.Path.Combine(reportingGroupPath, job.SpeechDocumentId + @".sdk"));
                                AppDataAccess.ReportingGroupAdaptationManager.AbortJob(job);
                            }
                        }
                    }
                }
            }

            // These lists are fetched before the writer opens and feed both the totals and the
            // per-group and per-node sections.
            List<User> users = CentralRepositoryFactory.UserAdministration.GetUsers();
            List<WorkflowInfo> ml = WorkflowFactory.DeferredRecognition.QueryItems(string.Empty, null);
            List<Node> nodes = CentralRepositoryFactory.NodeAdministration.GetNodes();
            List<PELVOVAN.CentralRepository.ReportingGroup> reportingGroups = CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroups();

            // The writer appends using UTF-8, so if the file already exists in the export root it
            // keeps its content and gains this block after a blank line.
            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(_destPath, "UwStatInfo.txt"), true, Encoding.UTF8))
            {
                sw.WriteLine(String.Empty);
                sw.WriteLine("Total User Accounts: " +  users.Count);
                sw.WriteLine("System Administrator Accounts: " + users.FindAll(delegate(User user)
                {
                    // Roles is a flag set, so a user holding several roles is counted under each
                    // one; a user with both Editor and Author adds one to each count, and the four
                    // role counts can exceed the total.
                    return (user.Roles & UserRoles.SystemAdministrator) == UserRoles.SystemAdministrator;
                }).Count);
                sw.WriteLine("Reporting Group Administrator Accounts: " + users.FindAll(delegate(User user)
                {
                    return (user.Roles & UserRoles.ReportingGroupAdministrator) == UserRoles.ReportingGroupAdministrator;
                }).Count);
                sw.WriteLine("Editor Accounts: " + users.FindAll(delegate(User user)
                {
                    return (user.Roles & UserRoles.Editor) == UserRoles.Editor;
                }).Count);
                sw.WriteLine("Author Accounts: " + users.FindAll(delegate(User user)
                {
                    return (user.Roles & UserRoles.Author) == UserRoles.Author;
                }).Count);
                sw.WriteLine("Reporting Groups: " + reportingGroups.Count);
                sw.WriteLine("Nodes: " + nodes.Count);
                sw.WriteLine("Text Blocks: " + CentralRepositoryFactory.TextBlockAdministration.GetTextBlocks().Count);
                sw.WriteLine("Is Data Collection Enabled: " + SystemConfiguration.DataCollectionEnabled);
                sw.WriteLine("Version of Windows Server loaded: " + version);
                sw.WriteLine(String.Empty);

                // Topic package info
                sw.WriteLine("USING TOPIC PACKAGE WITH REPORTING GROUP");

                sw.WriteLine("Reporting Group Used - Topic Package -  Version");

                // Each reporting group is matched to the first topic package whose ProductId
                // equals its TopicPackageId; the package list is fetched again for each group, and
                // a group with no match gets no line.
                foreach (PELVOVAN.CentralRepository.ReportingGroup rg in reportingGroups)
                {
                    TopicPackage tp = null;

                    tp = CentralRepositoryFactory.TopicPackageAdministration.GetTopicPackages().Find(delegate(TopicPackage obj)
                    {
                        return obj.ProductId == rg.TopicPackageId;
                    });
                    if (tp != null)
                    {
                        sw.WriteLine(String.Format(@"{0} - {1} - {2}", rg.Name, tp.Name, tp.Version));
                    }
                }

                sw.WriteLine(String.Empty);
                sw.WriteLine("DEFERRED RECOGNITION WORKFLOW INFORMATION");
                sw.WriteLine(@"Deferred Recognition Stage - Number Of Reports");

                // All five stage counts come from filtering the single deferred recognition query;
                // items in any other stage appear in none of these lines.
                sw.WriteLine(String.Format(@"{0} - {1}", DeferredRecognitionStages.AwaitingRecognition, ml.FindAll(delegate(WorkflowInfo info)
                {
                    return info.Stage.Equals(DeferredRecognitionStages.AwaitingRecognition);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", DeferredRecognitionStages.InRecognition, ml.FindAll(delegate(WorkflowInfo info)
                {
                    return info.Stage.Equals(DeferredRecognitionStages.InRecognition);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", DeferredRecognitionStages.Finished, ml.FindAll(delegate(WorkflowInfo info)
                {
                    return info.Stage.Equals(DeferredRecognitionStages.Finished);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", DeferredRecognitionStages.Failed, ml.FindAll(delegate(WorkflowInfo info)
                {
                    return info.Stage.Equals(DeferredRecognitionStages.Failed);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", DeferredRecognitionStages.Canceled, ml.FindAll(delegate(WorkflowInfo info)
                {
                    return info.Stage.Equals(DeferredRecognitionStages.Canceled);
                }).Count));

                sw.WriteLine(String.Empty);
                sw.WriteLine("REPORTING GROUP ADAPTATION WORKFLOW INFORMATION");
                sw.WriteLine(@"Reporting Group Adaptation Status - Number Of Adaptation Jobs");

                // Counts come from the job lists fetched at the start of the method, and only the
                // Ready, InProgress, Completed and Error statuses get a line.
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.Ready, rgal.FindAll(delegate(ReportingGroupAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.Ready);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.InProgress, rgal.FindAll(delegate(ReportingGroupAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.InProgress);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.Completed, rgal.FindAll(delegate(ReportingGroupAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.Completed);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.Error, rgal.FindAll(delegate(ReportingGroupAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.Error);
                }).Count));

                sw.WriteLine(String.Empty);
                sw.WriteLine("ACOUSTIC ADAPTATION WORKFLOW INFORMATION");
                sw.WriteLine(@"Acoustic Adaptation Status - Number Of Adaptation Jobs");

                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.Ready, aal.FindAll(delegate(AcousticAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.Ready);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.InProgress, aal.FindAll(delegate(AcousticAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.InProgress);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.Completed, aal.FindAll(delegate(AcousticAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.Completed);
                }).Count));
                sw.WriteLine(String.Format(@"{0} - {1}", JobStatus.Error, aal.FindAll(delegate(AcousticAdaptationJob job)
                {
                    return job.Status.Equals(JobStatus.Error);
                }).Count));
                sw.WriteLine(String.Empty);
                
                sw.WriteLine("DATA COLLECTION SESSION INFORMATION");
                sw.WriteLine("Data Collection Sessions - Number Pending Export");
                // The repository is queried again here instead of using the constructor's
                // snapshot, so after a run that deleted sessions this reports the sessions still
                // left.
                sw.WriteLine(String.Format("DataCollection Sessions Pending Export: {0}", CentralRepositoryFactory.DataCollectionAdministration.GetItems().Count));

                sw.WriteLine(String.Empty);
                sw.WriteLine("NODE INFORMATION");
                sw.WriteLine("Node - DR Activity?-DR Count-AA Activity?-AA Count-RG Adapt Activity?-RG Adapt Count-FrontEndRemote-FE Count-Disk Space-CPU Cores-Total Physical Mem-Last Heart Beat - OS Version");

                foreach (Node node in nodes)
                {
                    // One line per node with 14 values joined by hyphens, in the order of the
                    // header line above, with the operating system in double quotes.
                    sw.WriteLine(String.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}-{10}-{11}-{12}-\"{13}\"",node.ComputerName,node.IsAssignedDeferredRecognitionActivity, node.NumberDeferredRecognitionActivities,
                                                                                                node.IsAssignedAcousticAdaptationActivity, node.NumberAcousticAdaptationActivities, node.IsAssignedReportingGroupAdaptationActivity,
                                                                                                node.NumberReportingGroupActivities, node.IsAssignedFrontendRemote, node.NumberFrontendRemoteConnections,
                                                                                                node.FreeDiskSpace, node.CpuCoreCount, node.PhysicalMemory, node.LastHeartBeat, node.OperatingSystem));
                }
            }
            PELVOVANContainer.CurrentLog.Debug("Done dumping server version");
        }

        /// <summary>
        /// Runs statistics over every .sdk file under the source folder, including subfolders. Each
        /// file is processed on its own: a file that throws is logged, counted and copied to
        /// FailedFiles, and the loop continues. Output files are closed only when the loop
        /// finishes, while the finally disposes the Statistics object and restores the cursor on
        /// every path.
        /// </summary>
        private void ExportSourceFolderStatistics()
        {
            // Directory.GetFiles throws on an empty or missing source path before the progress bar
            // or cursor are touched, and the caller reports that as an error.
            string[] files = Directory.GetFiles(sourceTextBox.Text, "*.sdk", SearchOption.AllDirectories);

            // Setup the progress bar and its related functions
            progressBar.Minimum = 0;
            progressBar.Maximum = files.Length;
            progressBar.Value = 0;
            progressBar.Visibility = Visibility.Visible;

            double count = 0;
            string status = string.Empty;
            // Reset at the start of each run, so the failure count in the summary covers this run
            // only.
            _failedFileCount = 0;
            PELVOVAN.Reporting.Statistics statistics = null;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    statistics = new PELVOVAN.Reporting.Statistics(destinationTextBox.Text,
                                                               (bool)extractComponentsCheckBox.IsChecked,
                                                               true, false, false);
                    // _destPath comes from the Statistics object rather than straight from the
                    // destination box, and both CopyFailedFile and DumpUWSettings write under it.
                    _destPath = statistics._bulkExportDirectoryToExportTo;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("ExportStatisticsDlg", ex);
                    // If Statistics cannot be created, this logs and rethrows, so the caller
                    // reports the error and does not write the settings file.
                    throw;
                }

                foreach (string file in files)
                {
                    string procFilsMsg;
                    try
                    {
                        count++;
                        PELVOVANContainer.CurrentLog.DebugFormat("Processing file '{0}', failed files so far: {1}", file, _failedFileCount);
                        procFilsMsg = StringResourceHelper.GetString("ExportStatisticsDlg.PROCESSING.SOURCEFILES");
                        // The status format gets the current position, the total and the failures
                        // so far; file 4 of 10 after one earlier failure gives 4, 10, 1.
                        status = string.Format(procFilsMsg, count, files.Length, _failedFileCount);

                        // Update the progress bar
                        Dispatcher.Invoke(_statProgressValComplete, DispatcherPriority.Background, System.Windows.Controls.ProgressBar.ValueProperty, count);

                        // Update the processing status message
                        Dispatcher.Invoke(_statProgressMessage, DispatcherPriority.Background, ContentControl.ContentProperty, status);

                        // Loading, processing and saving all sit inside the per-file try, so a
                        // document that throws fails only its own file.
                        PELVOVAN.Reporting.SpeechDocument speechDocument = new PELVOVAN.Reporting.SpeechDocument(file);
                        string sdcDirectory = string.Empty;
                        statistics.ProcessSpeechDocument(speechDocument.GetInternalSpeechDocument(), file, out sdcDirectory);

                        // With component extraction on, Statistics hands back the folder for this
                        // document, and the document is saved there under its DocumentID with an
                        // .sdk extension.
                        if (statistics.ExtractSDComponents)
                        {
                            String saveSDCPath = System.IO.Path.Combine(sdcDirectory, speechDocument.Info.DocumentID.ToString() + @".sdk");
                            // Override any SDC error detection by removing prior errors for this file
                            if (File.Exists(saveSDCPath))
                            {
                                File.Delete(saveSDCPath);
                            }
                            speechDocument.Save(saveSDCPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format("Failed to process file '{0}': {1}", file, ex));
                        // CopyFailedFile raises the failure count first, so the status built next
                        // already includes this file. A copy that throws here escapes the loop,
                        // because this catch has no handler of its own, and ends the whole export.
                        CopyFailedFile(file, _destPath);
                        procFilsMsg = StringResourceHelper.GetString("ExportStatisticsDlg.PROCESSING.SOURCEFILES");
                        status = string.Format(procFilsMsg, count, files.Length, _failedFileCount);
                        Dispatcher.Invoke(_statProgressMessage, DispatcherPriority.Background, ContentControl.ContentProperty, status);
                    }
                }

                // Reached only when the loop ends; an escaping exception skips it and goes
                // straight to disposal.
                statistics.CloseOutputFiles();
            }
            finally
            {
                if (statistics != null)
                {
                    statistics.Dispose();
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Copies a file that failed to process into FailedFiles under the given root, keeping its
        /// file name. The counter is raised before the copy, so the file is counted even if the
        /// copy throws. File.Copy does not overwrite, so two failed files with the same name from
        /// different subfolders make the second copy throw.
        /// </summary>
        private void CopyFailedFile(string file, string destPath)
        {
            string failedPath = System.IO.Path.Combine(destPath, "FailedFiles");
            _failedFileCount++;
            if (!Directory.Exists(failedPath))
            {
                Directory.CreateDirectory(failedPath);
            }
            File.Copy(file, System.IO.Path.Combine(failedPath, System.IO.Path.GetFileName(file)));
        }

        /// <summary>
        /// Processes each session in the constructor's snapshot: it optionally saves the session
        /// under DataCollections, feeds it to Statistics, optionally saves its extracted
        /// components, and optionally deletes it from the repository. A session that cannot be
        /// loaded, or that throws, is logged, counted and skipped. After the loop the output files
        /// are closed, the aggregated report is written, and a warning gives the skip count.
        /// </summary>
        private void ZipFilesAndShowStatistics()
        {
            string dsrSavePath = string.Empty;
            int statsExceptions = 0;

            
            // Created outside the try, so a failing constructor throws straight to OkBtn_Click;
            // once created, the object is disposed by the outer finally on every path.
            PELVOVAN.Reporting.Statistics statistics = new PELVOVAN.Reporting.Statistics(destinationTextBox.Text,
                                                                                (bool)extractComponentsCheckBox.IsChecked,
                                                                                true, false, false);

            try
            {
                try
                {
                    // Setting _destPath here is what lets the caller's later steps write into the
                    // same export root.
                    _destPath = statistics._bulkExportDirectoryToExportTo;

                    // ExportSpeechDocs will have controls for SDCollection output directory
                    if (saveDocumentsCheckBox.IsChecked == true)
                    {
                        dsrSavePath = Path.Combine(_destPath, "DataCollections");
                        Directory.CreateDirectory(dsrSavePath);

                    }
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("ExportStatisticsDlg",ex);
                    string msgErr = StringResourceHelper.GetString("Common.ERRORMSG");

                    // Setup errors are shown here and the method then ends normally, so the caller
                    // does not see them as failures.
                    ApplicationLogger.ShowErrorDialog(ex, msgErr, MessageBoxImage.Error, false);

                    return;
                }

                // Setup the progress bar and its related functions
                progressBar.Minimum = 0;
                // One step per session in the snapshot, so with 4 sessions the second one sets the
                // bar to 2 of 4 and the status to 2, 4.
                progressBar.Maximum = dataCollectionSessionIdList.Count;
                progressBar.Value = 0;
                progressBar.Visibility = Visibility.Visible;

                double count = 0;
                string status = string.Empty;

                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    //Retrieve the files into the bulk extract directory for each session ID
                    foreach (Guid sessionID in dataCollectionSessionIdList)
                    {
                        try
                        {
                            count++;
                            string procFilsMsg = StringResourceHelper.GetString("ExportStatisticsDlg.PROCESSING.FILES");

                            status = string.Format(procFilsMsg, count, dataCollectionSessionIdList.Count);

                            // Update the progress bar
                            Dispatcher.Invoke(_statProgressValComplete, DispatcherPriority.Background, System.Windows.Controls.ProgressBar.ValueProperty, count);

                            // Update the processing status message
                            Dispatcher.Invoke(_statProgressMessage, DispatcherPriority.Background, ContentControl.ContentProperty, status);

                            PELVOVAN.Reporting.SpeechDocument curDataCollection = CentralRepositoryFactory.DataCollectionAdministration.Retrieve(sessionID);
                            
                            // A session that no longer loads is counted with the failures and
                            // skipped without touching the repository.
                            if (curDataCollection == null)
                            {
                                PELVOVANContainer.CurrentLog.Error(string.Format("Failed to load DataCollectionSession with ID: '{0}'!", sessionID));
                                statsExceptions++;
                                continue;
                            }

                            // Doing the bulk export so save the original text documents
                            // along with the coded SpeechDocument
                            if (saveDocumentsCheckBox.IsChecked == true)
                            {
                                //Save the collected SpeechDocument
                                String savePath = System.IO.Path.Combine(dsrSavePath, curDataCollection.Info.DocumentID + @".sdk");
                                curDataCollection.Save(savePath);
                            }
                            // calculate relative statistics
                            string sdcDirectory = string.Empty;
                            // The source label given to Statistics is DataCollection followed by
                            // the document ID, in place of the file path used in source folder
                            // mode.
                            statistics.ProcessSpeechDocument(curDataCollection.GetInternalSpeechDocument(), @"DataCollection" + curDataCollection.Info.DocumentID.ToString(), out sdcDirectory);

                            if (statistics.ExtractSDComponents)
                            {
                                String saveSDCPath = System.IO.Path.Combine(sdcDirectory, curDataCollection.Info.DocumentID.ToString() + @".sdk");
                                // Override any SDC error detection by removing prior errors for this file
                                if (File.Exists(saveSDCPath))
                                {
                                    File.Delete(saveSDCPath);
                                }
                                curDataCollection.Save(saveSDCPath);
                            }

                            // Always delete the data collections if checked
                            if (deleteAfterExportCheckBox.IsChecked == true)
                            {
                                // Deletion is the last step in the try, so a session is removed
                                // only after saving and processing succeeded; a session that threw
                                // earlier stays in the repository.
                                CentralRepositoryFactory.DataCollectionAdministration.Delete(sessionID);
                            }
                        }
                        catch (Exception ex)
                        {
                            PELVOVANContainer.CurrentLog.Error(string.Format("ExportStatisticsDlg dataCollectionSessionIdList - Error: '{0}'!", sessionID), ex);
                            statsExceptions++;
                            continue;
                        }
                    }
                    
                    // Runs only after the loop completes; the report below reads the Aggregates
                    // folder in the export root and writes into Reports.
                    statistics.CloseOutputFiles();

                    PELVOVANContainer.CurrentLog.Debug("Processing completed sucessfully.\nCreating aggregated report");

                    // Create a usage report
                    UWStatDlg usd = new UWStatDlg();
                    usd.WriteReport(Path.Combine(_destPath, @"Aggregates"),
                                    Path.Combine(_destPath, @"Reports"),
                                    true, false);
                    PELVOVANContainer.CurrentLog.DebugFormat("Exception excluded SpeechDocs: {0}", statsExceptions);
                }
                finally
                {
                    Mouse.OverrideCursor = null;

                    // The warning is shown from the finally, so skipped sessions are reported even
                    // when closing the files or writing the report throws.
                    if (statsExceptions != 0)
                    {
                        System.Windows.MessageBox.Show(
                                String.Format(StringResourceHelper.GetString("ExportStatisticsDlg.REPORTGENERATION"), statsExceptions),
                                StringResourceHelper.GetString("ExportStatisticsDlg.REPORTGENERATIONCAPTION"), 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Warning);
                    }
                }
            }
            finally
            {
                statistics.Dispose();
            }
        }

        /// <summary>
        /// Each time the box becomes checked the user must confirm, and No unchecks it again.
        /// Setting true while it is already checked raises no new Checked event, so the prompt does
        /// not repeat; the null check covers events raised during InitializeComponent.
        /// </summary>
        private void ExtractComponentsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (extractComponentsCheckBox != null)
            {
                System.Windows.MessageBoxResult mbResp = System.Windows.MessageBoxResult.No;
                string msgCheck = StringResourceHelper.GetString("ExportStatisticsDlg.ISSPEECHDOCUMENT");
                string mesgCaption = StringResourceHelper.GetString("ExportStatisticsDlg.EXPORTSD");
                mbResp = System.Windows.MessageBox.Show(msgCheck,
                                                        mesgCaption,
                                                        System.Windows.MessageBoxButton.YesNo,
                                                        System.Windows.MessageBoxImage.Question);
                if (mbResp == System.Windows.MessageBoxResult.Yes)
                {
                    extractComponentsCheckBox.IsChecked = true;
                }
                else
                {
                    extractComponentsCheckBox.IsChecked = false;
                }
            }
        }

        private void SaveDocumentsCheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            if (deleteAfterExportCheckBox != null)
            {
                // Deleting is tied to saving: the delete box is enabled and checked exactly when
                // the save box is checked, so sessions are deleted only when their documents are
                // also saved. IsChecked.Value requires the save box to hold true or false, not
                // null.
                deleteAfterExportCheckBox.IsEnabled = saveDocumentsCheckBox.IsChecked.Value;
                deleteAfterExportCheckBox.IsChecked = deleteAfterExportCheckBox.IsEnabled;
            }
        }
    }
}
