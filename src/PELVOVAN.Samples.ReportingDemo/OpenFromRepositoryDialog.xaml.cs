/*
 * Lists the deferred-recognition workflow items whose Stage is Finished, lets the user sort them
 * by clicking column headers, and hands the chosen item's document id back through DocumentId with
 * DialogResult set to true. Window loading and the Refresh button both query the repository and
 * fill one observable collection, which the list view shows. Sorting works on the default
 * collection view of that same collection, and the previously clicked header decides the next
 * direction. Each output-option Checked handler unchecks the other two options. A value converter
 * turns a DateTime into short date and short time joined by a hyphen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PELVOVAN.Workflow;
using log4net;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for OpenFromRepositoryDialog.xaml
    /// </summary>
    public partial class OpenFromRepositoryDialog
    {
        #region Private Stuff

        /// <summary>
        /// Null until the first header click. It is compared by reference to decide whether to flip
        /// the direction, and its arrow template is removed when a different header is clicked.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        /// <summary>
        /// Direction last applied to _lastHeaderClicked. It starts as Ascending, but a first click
        /// on any header is always ascending anyway.
        /// </summary>
        private ListSortDirection _lastDirection;
        /// <summary>
        /// Bound once as ItemsSource and refilled in place rather than replaced, so the binding and
        /// its default collection view stay the same.
        /// </summary>
        private readonly ObservableCollection<WorkflowInfo> _workflowInfoCollection =
            new ObservableCollection<WorkflowInfo>();

        #endregion

        #region Public Stuff

        public OpenFromRepositoryDialog()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because listViewDocuments only exists once the XAML
            // has been loaded.
            listViewDocuments.ItemsSource = _workflowInfoCollection;
        }

        /// <summary>
        /// Stays Guid.Empty until RetrieveDocument stores the selected item's id. The caller reads
        /// it after the dialog returns true.
        /// </summary>
        public Guid DocumentId { get; private set; }

        #endregion

        #region Handlers

        //<Snippet_WindowLoaded>

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // we need to find all of the deferred recognition task that are waiting for user input.
            // in our case, these are the items whose recognition has finished.

            List<WorkflowInfo> items =
                new List<WorkflowInfo>(
                    WorkflowFactory.DeferredRecognition.QueryItems(
                        "Stage", DeferredRecognitionStages.Finished));

            // Items are added one at a time because ObservableCollection has no range add, and
            // each Add raises its own change notification.
            foreach (WorkflowInfo info in items)
            {
                _workflowInfoCollection.Add(info);
            }
        }

        //</Snippet_WindowLoaded>

        //<Snippet_ButtonOpenClick>

        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            RetrieveDocument();
        }

        //</Snippet_ButtonOpenClick>

        //<Snippet_ButtonRefreshClick>

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first stops repeated refreshes from duplicating rows. Sort descriptions
            // stay on the view, so reloaded rows keep the last chosen order.
            _workflowInfoCollection.Clear();

            List<WorkflowInfo> items =
                new List<WorkflowInfo>(
                    WorkflowFactory.DeferredRecognition.QueryItems(
                        "Stage", DeferredRecognitionStages.Finished));

            foreach (WorkflowInfo info in items)
            {
                _workflowInfoCollection.Add(info);
            }
        }

        //</Snippet_ButtonRefreshClick>

        //<Snippet_ListViewDocumentsMouseDoubleClick>

        private void ListViewDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RetrieveDocument();
        }

        //</Snippet_ListViewDocumentsMouseDoubleClick>

        //<Snippet100>

        private void SaveToDisk_Checked(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked to false raises Unchecked, not Checked, so these three handlers do
            // not set each other off.
            if (this.openInWord.IsChecked == true)
            {
                this.openInWord.IsChecked = false;
            }

            if (this.openInDevEx.IsChecked == true)
            {
                this.openInDevEx.IsChecked = false;
            }
        }

        //</Snippet100>

        private void OpenInWord_Checked(object sender, RoutedEventArgs e)
        {
            // disable 'save to disk'

            if (this.saveToDisk.IsChecked == true)
            {
                this.saveToDisk.IsChecked = false;
            }

            if (this.openInDevEx.IsChecked == true)
            {
                this.openInDevEx.IsChecked = false;
            }
        }

        private void OpenInDevEx_Checked(object sender, RoutedEventArgs e)
        {
            // disable 'save to disk'

            if (this.saveToDisk.IsChecked == true)
            {
                this.saveToDisk.IsChecked = false;
            }

            if (this.openInWord.IsChecked == true)
            {
                this.openInWord.IsChecked = false;
            }
        }

        //<Snippet_GridViewColumnHeaderClickHandler>

        private void GridViewColumnHeaderClickedHandler(Object sender,
                                                        RoutedEventArgs e)
        {
            // OriginalSource may be some other element inside the list view. The as-cast then
            // gives null and the click is ignored.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            // A Padding header is the filler area to the right of the last column, so clicks on it
            // do not sort.
            if (headerClicked != null &&
                headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // figure out which direction we're going
                ListSortDirection direction;
                // For example, clicking one header gives Ascending, clicking it again gives
                // Descending, then Ascending again. Clicking a different header starts over at
                // Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }
                // check to see what we're trying to sort on

                string sortBy = headerClicked.Column.Header as string;

                // do the sort

                Sort(sortBy, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    // Templates are looked up in the window's resources. A missing key gives null,
                    // which shows the plain header.
                    headerClicked.Column.HeaderTemplate =
                        this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                        this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header 

                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    // Only the previous header is reset, so at most one column shows an arrow.
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }


                // Saved after sorting so the next click can compare against this header and
                // direction.
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        //</Snippet_GridViewColumnHeaderClickHandler>

        #endregion

        #region Private Methods

        //<Snippet_RetrieveDocument>

        private void RetrieveDocument()
        {
            WorkflowInfo item = listViewDocuments.SelectedItem as WorkflowInfo;
            // With no selection the dialog stays open and DocumentId is left unchanged.
            if (item != null)
            {
                DocumentId = item.DocumentId;
                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return true.
                DialogResult = true;
            }
        }

        //</Snippet_RetrieveDocument>

        //<Snippet_Sort>

        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView =
                CollectionViewSource.GetDefaultView(listViewDocuments.ItemsSource);

            // Clearing keeps a single sort key. The header text is used as the property path, so
            // it has to match a WorkflowInfo property name for the sort to take effect.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        //</Snippet_Sort>

        #endregion
    }

    //<Snippet_ValueConverter>

    /// <summary>
    /// Convert a RDG item into proper time and date
    /// </summary>
    public class RdgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // The unboxing cast throws if value is null or is not a DateTime.
            DateTime rdgTime = (DateTime) value;

            // Uses the current thread culture rather than the culture argument.
            return rdgTime.ToShortDateString() + "-" + rdgTime.ToShortTimeString();
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            // The converter is one-way only, so any binding that writes back through it throws.
            throw new NotSupportedException();
        }
    }

    //</Snippet_ValueConverter>
}
