/*
 * Provides a dialog that lists unknown words from every reporting group and exports them to
 * semicolon-separated text files. When the window loads, Window_Loaded copies each group's words
 * into exportUnknownWordList and binds that list to the grid. ExportButton_Click asks for a target
 * file, derives a second occurrences file name from it, and calls WriteReport on the UI thread
 * behind a wait cursor. WriteReport reads the words again through the management API rather than
 * from the grid list, but uses the grid list's Count as the progress bar maximum, so the bar
 * depends on Window_Loaded having run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

using log4net;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using ReportingGroup = PELVOVAN.CentralRepository.ReportingGroup;
using PELVOVAN.Apps.Administration.Properties;

namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// Interaction logic for UWStatDlg.xaml
    /// </summary>
    public sealed partial class UWStatDlg : Window
    {
        public UWStatDlg()
        {
            this.InitializeComponent();
            // Created before the window loads so Window_Loaded can add rows to it and WriteReport
            // can read Count even if loading failed.
            this.exportUnknownWordList = new ObservableCollection<ExportUnknownWord>();
        }

        /// <summary>
        /// Exports the unknown words and, optionally, their occurrences.
        /// </summary>
        public void WriteReport(string outputFile, string occurrenceFile, bool exportOccurrences, bool updateProgresss)
        {
            // Counts every word written across all groups. It is a double because it is boxed and
            // passed to SetValue for ProgressBar.ValueProperty, which holds a double.
            double progressCount = 0;

            if (updateProgresss)
            {
                this.progressBar.Minimum = 0;
                // The maximum is the number of rows Window_Loaded loaded, while the loop below
                // counts the words it fetches again per group.
                this.progressBar.Maximum = this.exportUnknownWordList.Count;
                this.progressBar.Value = 0;
                this.progressBar.Visibility = Visibility.Visible;
            }
            // Wraps progressBar.SetValue so Dispatcher.Invoke can call it with the property and
            // the value as arguments.
            DispatcherSetValueDelegate changeEH = new DispatcherSetValueDelegate(this.progressBar.SetValue);

            List<ReportingGroup> reportingGroups = CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroups();
            // Declared outside the try so the finally block can close it. It stays null when
            // occurrences are not exported.
            StreamWriter occurrenceStreamWriter = null;
            try
            {
                if (exportOccurrences == true)
                {
                    occurrenceStreamWriter = new StreamWriter(occurrenceFile, false, System.Text.Encoding.UTF8);
                    // Unlike the main file, this header has no Grapheme column and adds
                    // TextSurrounding at the end.
                    occurrenceStreamWriter.WriteLine("Reporting_Group;Status;Count;DetectedGrapheme;Last_time_detected;Occurrence_Count;TextSurrounding");
                }

                using (StreamWriter outputFileWriter = new StreamWriter(outputFile, false, System.Text.Encoding.UTF8))
                {
                    // These seven columns match, in order, the values joined for each word inside
                    // the loop.
                    outputFileWriter.WriteLine("Reporting_Group;Status;Count;DetectedGrapheme;Grapheme;Last_time_detected;Occurrence_Count");

                    List<UnknownWord> indexWords;
                    foreach (ReportingGroup reportingGroup in reportingGroups)
                    {
                        PELVOVANContainer.CurrentLog.DebugFormat("Reproting_Group_{0}", reportingGroup.Name);
                        indexWords = null;
                        // Each group is looked up again by name through ManagementDataAccess
                        // before its unknown words are fetched.
                        indexWords = ManagementDataAccess.UnknownWordAdministration.GetUnknownWords(ManagementDataAccess.ReportingGroupAdministration.GetReportingGroup(reportingGroup.Name), true);
                        // An ascending sort by Count followed by Reverse gives descending order;
                        // for example, counts 3, 7, 5 become 3, 5, 7 and then 7, 5, 3.
                        indexWords.Sort(delegate(UnknownWord a, UnknownWord b)
                        {
                            return a.Count.CompareTo(b.Count);
                        });
                        indexWords.Reverse();
                        foreach (UnknownWord indexWord in indexWords)
                        {
                            progressCount++;
                            if (updateProgresss)
                            {
                                // When called from the click handler on the UI thread, invoking at
                                // Background priority lets the dispatcher handle queued
                                // higher-priority work, such as rendering, so the bar can repaint
                                // during the export.
                                this.Dispatcher.Invoke(changeEH, DispatcherPriority.Background, ProgressBar.ValueProperty, progressCount);
                            }

                            outputFileWriter.WriteLine(string.Join(";", new object[] { reportingGroup.Name, indexWord.Status, indexWord.Count, indexWord.DetectedGrapheme, indexWord.Grapheme, indexWord.LastTimeDetected, indexWord.Occurrences.Count }));
                            // Created fresh for each word and filled only when occurrences are
                            // exported.
                            List<string> textSurroundings = new List<string>();
                            if (exportOccurrences == true)
                            {
                                foreach (UnknownWordOccurrence indexWordOccurence in indexWord.Occurrences)
                                {
                                    if (!string.IsNullOrEmpty(indexWordOccurence.TextSurrounding))
                                    {
                                        // Both markers become the same single character, so one
                                        // search finds the first marker and one search finds the
                                        // last. For example, "a <em>foo</em> b" becomes "a \0foo\0
                                        // b", so start is 2 and end is 6, and Substring(3, 3)
                                        // yields "foo".
                                        string text = indexWordOccurence.TextSurrounding.Replace("<em>", "\0");
                                        text = text.Replace("</em>", "\0");
                                        int start = text.IndexOf("\0");
                                        int end = text.LastIndexOf("\0");
                                        // end can only be -1 when no marker exists, so start is -1
                                        // too. The substring then starts at index 0 with a length
                                        // of Length - 1.
                                        if (end == -1)
                                        {
                                            end = text.Length - 1;
                                        }

                                        // With exactly one marker, start equals end, so the length
                                        // is -1 and Substring throws. The exception is logged,
                                        // that occurrence is skipped, and the remaining
                                        // occurrences are still processed.
                                        try
                                        {
                                            textSurroundings.Add(text.Substring(start + 1, end - start - 1));
                                        }
                                        catch (Exception e)
                                        {
                                            ApplicationLogger.LogMessage(string.Format("Text substring out of range: {0}", text), e);
                                        }
                                    }
                                }
                                // Writes one line per word, with the surrounding texts joined by
                                // '|'. The line is written even when none were collected, leaving
                                // the last column empty.
                                occurrenceStreamWriter.WriteLine(string.Join(";", new object[] { reportingGroup.Name, indexWord.Status, indexWord.Count, indexWord.DetectedGrapheme, indexWord.LastTimeDetected, indexWord.Occurrences.Count, string.Join("|", textSurroundings.ToArray()) }));
                            }
                        }
                    }

                }

            }
            finally
            {
                // Closes the occurrences writer even when the export throws. The main writer is
                // closed by its using block.
                if (occurrenceStreamWriter != null)
                    occurrenceStreamWriter.Close();
            }
        }

        /// <summary>
        /// Handles the Click event of the ExportButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                string fltstr = StringResourceHelper.GetString("UWStat_Export_Filter");
                dlg.Filter = fltstr;
                fltstr = StringResourceHelper.GetString("UWStat_Export_Title");
                dlg.Title = fltstr;
                // The stored value is the file name saved by the previous export.
                if (!string.IsNullOrEmpty(Settings.Default.UWExportFile))
                    dlg.InitialDirectory = Settings.Default.UWExportFile;
                bool? dialogres = dlg.ShowDialog();
                // Both a null result and false return without exporting.
                if (!(dialogres == true))
                    return;

                Settings.Default.UWExportFile = dlg.FileName;
                // Places the occurrences file next to the chosen file; for example,
                // reports\words.csv gives reports\words_occurrences.txt.
                string occurrenceFile = Path.Combine(Path.GetDirectoryName(Settings.Default.UWExportFile), string.Format("{0}_occurrences.txt", Path.GetFileNameWithoutExtension(Settings.Default.UWExportFile)));

                ApplicationLogger.LogMessage("Export Unknown Words to " + Settings.Default.UWExportFile, null);

                Mouse.OverrideCursor = Cursors.Wait;
                // Comparing with true turns an unchecked or indeterminate checkbox, where
                // IsChecked is false or null, into false.
                this.WriteReport(Settings.Default.UWExportFile, occurrenceFile, true == this.includeOccurrencesCheckBox.IsChecked, true);

                string fmt = StringResourceHelper.GetString("UWStat_Export_Ok");
                string cap = StringResourceHelper.GetString("UWStat_Export_Title");
                ApplicationLogger.ShowMessageDialog(string.Format(fmt, Settings.Default.UWExportFile), cap, MessageBoxImage.Asterisk, false);
            }
            catch (Exception ex)
            {
                string cap = StringResourceHelper.GetString("Error");
                // Any failure, including file errors from WriteReport, ends in this error dialog
                // instead of propagating.
                ApplicationLogger.ShowErrorDialog(ex, cap, MessageBoxImage.Error, false);
            }
            finally
            {
                // Runs on every path, including the early return, so the wait cursor is always
                // cleared.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplicationLogger.LogMessage("Reading all unknown words...", null);
                this.messageTextBox.Text = StringResourceHelper.GetString("UWStat_Info_Txt");
                // Reads from ReportingGroupRepository and UnknownWordManager, which are different
                // sources from those WriteReport queries.
                foreach (ReportingGroup reportingGroup in ReportingGroupRepository.GetInstance().GetGroups())
                {
                    foreach (UnknownWord unknownWord in UnknownWordManager.GetUnknownWordList(reportingGroup))
                    {
                        // Copies only the fields shown in the grid; DetectedGrapheme and
                        // occurrences are not carried over.
                        var uw = new ExportUnknownWord()
                        {
                            Grapheme = unknownWord.Grapheme,
                            LastTimeDetected = unknownWord.LastTimeDetected,
                            Status = unknownWord.Status,
                            ReportingGroup = reportingGroup.Name,
                            Count = unknownWord.Count
                        };
                        this.exportUnknownWordList.Add(uw);
                    }
                }
                this.countLabel.Content = this.exportUnknownWordList.Count.ToString();
                // Bound only after the list is fully built.
                this.wordsGrid.ItemsSource = this.exportUnknownWordList;
            }
            catch (Exception ex)
            {
                // If loading throws, the grid stays unbound, but words already added remain in the
                // list and still count toward WriteReport's progress maximum.
                string cap = StringResourceHelper.GetString("Error");
                ApplicationLogger.ShowErrorDialog(ex, cap, MessageBoxImage.Error, false);
            }
        }

        /// <summary>
        /// Row model for the grid. It declares no interfaces, so its properties raise no change
        /// notifications.
        /// </summary>
        public class ExportUnknownWord
        {
            public ExportUnknownWord()
            {
            }

            /// <summary>
            /// Defaults to an empty string, so ToString joins an empty value rather than null until
            /// the property is set.
            /// </summary>
            private string reportingGroup = string.Empty;
            /// <summary>
            /// The ReportingGroup property 
            /// </summary>
            public string ReportingGroup
            {
                get
                {
                    return this.reportingGroup;
                }
                set
                {
                    this.reportingGroup = value;
                }
            }

            private UnknownWordStatus status;
            /// <summary>
            /// The Status property 
            /// </summary>
            public UnknownWordStatus Status
            {
                get
                {
                    return this.status;
                }
                set
                {
                    this.status = value;
                }
            }

            private string grapheme = string.Empty;
            /// <summary>
            /// The Grapheme property 
            /// </summary>
            public string Grapheme
            {
                get
                {
                    return this.grapheme;
                }
                set
                {
                    this.grapheme = value;
                }
            }

            private DateTime lastTimeDetected;
            /// <summary>
            /// The LastTimeDetected property 
            /// </summary>
            public DateTime LastTimeDetected
            {
                get
                {
                    return this.lastTimeDetected;
                }
                set
                {
                    this.lastTimeDetected = value;
                }
            }

            /// <summary>
            /// The Count property 
            /// </summary>
            public int Count { get; set; }

            public override string ToString()
            {
                // Joins the fields with ';' and formats the time in UTC with the sortable "s"
                // pattern (yyyy-MM-ddTHH:mm:ss). ToUniversalTime treats a time of unspecified kind
                // as local time.
                return string.Join(";", new object[] {reportingGroup, status,
                                                      this.Count, grapheme, 
                                                      this.lastTimeDetected.ToUniversalTime().ToString("s") });
            }
        }

        /// <summary>
        /// Its signature matches DependencyObject.SetValue(DependencyProperty, object), which lets
        /// progressBar.SetValue be wrapped in it.
        /// </summary>
        private delegate void DispatcherSetValueDelegate(DependencyProperty property, object value);

        /// <summary>
        /// Filled by Window_Loaded, used as the grid's ItemsSource, and read by WriteReport only
        /// for its Count.
        /// </summary>
        private ObservableCollection<ExportUnknownWord> exportUnknownWordList;
    }
}
