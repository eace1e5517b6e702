/*
 * Shows a WPF dialog for viewing, adding, editing, deleting and marking as default the TextBlock
 * filters kept in the application settings. The constructor loads every FilterData into
 * filterDataList, and the list view is filled from that list in the same order, so a list-view
 * index can be used directly on filterDataList. Each button handler changes filterDataList, saves
 * the whole list with FilterData.SaveAllFilterDataToAppSettings, rebuilds the view and restores a
 * selection. A selection change copies the chosen filter into the text boxes, and text edits
 * enable Update only while they differ from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace PELVOVAN.Samples.ReportingDemo {

  /// <summary>
  /// Interaction logic for ManageTextBlockFiltersDialog.xaml
  /// </summary>
  public partial class ManageTextBlockFiltersDialog : Window {

    /// <summary>
    /// Source of truth for the filters; the list view only mirrors it item by item, and every
    /// rebuild clears the view and re-adds all items in list order.
    /// </summary>
    List<FilterData> filterDataList = new List<FilterData>();

    /// <summary>
    /// New instance of the ManageTextBlockFiltersDialog.
    /// </summary>
    public ManageTextBlockFiltersDialog() {

      InitializeComponent();

      filterDataList = new List<FilterData>();

      // If loading throws, the error is shown and the dialog still opens with the empty list
      // created just above.
      try {
        // retrieve all available filters from app settings
        filterDataList = FilterData.LoadAllFilterDataFromAppSettings();
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred while reading TextBlock filters. No data retrieved.\n\nError:\n\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }

      // These buttons start disabled and are only enabled by the selection and text-change
      // handlers further down.
      setDefaultButton.IsEnabled = false;
      deleteButton.IsEnabled = false;
      updateButton.IsEnabled = false;

      // present loaded filters
      foreach (FilterData fd in filterDataList) {
        filterListView.Items.Add(fd);
      }

      // select first item if any
      if (filterListView.Items.Count > 0) {
        filterListView.SelectedIndex = 0;
      }

      helpTextBox.Text = "Passing an empty filter loads and activates all TextBlocks for the speech recognition language used.\n\r" +
        "A simple filter which loads and activates all TextBlocks having the customString1 set as \"Demo\" can be defined as: CONTAINS(customString1, \"ReportingDemo\")\n\r" +
        "For an comprehensive overview how to set the filter refer to Brivarel SDK Help/Integration scenarios/TextBlock filter";

    }

    /// <summary>
    /// Makes the selected filter the single default by clearing the flag on every other filter,
    /// setting it on this one and saving the whole list. Rebuilding the view clears its selection,
    /// so the index is stored first and reapplied afterwards.
    /// </summary>
    private void SetDefaultButton_Click(object sender, RoutedEventArgs e) {

      try {
        int selectedFilterIndex = filterListView.SelectedIndex;
        if (selectedFilterIndex >= 0) {
          FilterData fd = filterDataList[selectedFilterIndex];

          // clear any other default set
          int filterIndex = 0;
          foreach (FilterData filter in filterDataList) {
            // The selected index is skipped because that filter is set to true right after the
            // loop.
            if (!filterIndex.Equals(selectedFilterIndex) && filter.DefaultFilter) {
              filter.DefaultFilter = false;
            }
            filterIndex++;
          }

          // set this filter as default
          fd.DefaultFilter = true;

          // save to config
          FilterData.SaveAllFilterDataToAppSettings(filterDataList);

          // update
          filterListView.Items.Clear();
          foreach (FilterData item in filterDataList) {
            filterListView.Items.Add(item);
          }

          // maintain same selection
          filterListView.SelectedIndex = selectedFilterIndex;
        }
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }

    }

    /// <summary>
    /// Copies both text boxes into the selected filter, then rebuilds the view so the entry shows
    /// its new values, and saves the list last.
    /// </summary>
    private void UpdateButton_Click(object sender, RoutedEventArgs e) {

      try {

        int selectedFilterIndex = filterListView.SelectedIndex;
        if (selectedFilterIndex >= 0) {
          FilterData fd = filterDataList[selectedFilterIndex];

          fd.FilterString = this.filterTextBox.Text;
          fd.Descripition = this.descriptionTextBox.Text;

          // present updated filters
          filterListView.Items.Clear();
          foreach (FilterData item in filterDataList) {
            filterListView.Items.Add(item);
          }

          // maintain same selection
          filterListView.SelectedIndex = selectedFilterIndex;

          // save to config
          FilterData.SaveAllFilterDataToAppSettings(filterDataList);
        }

      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }

    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e) {

      try {
        // remove selected filter
        FilterData fd = (FilterData)filterListView.SelectedItem;
        if (fd != null) {
          filterDataList.Remove(fd);
          FilterData.SaveAllFilterDataToAppSettings(filterDataList);

          // Read before Items.Clear, which drops the selection; the view still holds the removed
          // item at this point, so the index is still its old position.
          int selectedFilterIndex = filterListView.SelectedIndex;

          filterListView.Items.Clear();

          // update list
          foreach (FilterData item in filterDataList) {
            filterListView.Items.Add(item);
          }

          // update selection as needed
          if (filterListView.Items.Count <= selectedFilterIndex) {
            selectedFilterIndex--;
          }

          if (0 <= selectedFilterIndex) {
            filterListView.SelectedIndex = selectedFilterIndex;
          }
        }
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Adds a non-default filter named with the smallest non-negative integer not yet used as a
    /// Name. It uses the current text box contents and the current UTC time, then saves the list
    /// and selects the new filter, which sits at the end.
    /// </summary>
    private void AddButton_Click(object sender, RoutedEventArgs e) {

      try {
        // find unused name
        int nameIndex = 0;
        bool nameFound = false;
        int filterIndex;
        // Each pass scans all names for nameIndex and restarts with the next number on a match.
        // For names "0", "1" and "3", passes try 0 and 1, then 2 finishes a scan without a match,
        // so filterIndex equals Count and 2 is used. An empty list gives 0 on the first pass.
        while (!nameFound) {
          for (filterIndex = 0; filterIndex < filterDataList.Count; filterIndex++) {
            if (filterDataList[filterIndex].Name.Equals(nameIndex.ToString())) {
              nameFound = false;
              nameIndex++;
              break;
            }
          }
          if (filterIndex == filterDataList.Count) {
            nameFound = true;
          }
        }

        // add new filter
        FilterData fd = new FilterData(
          nameIndex.ToString(CultureInfo.InvariantCulture), 
          DateTime.UtcNow, 
          filterTextBox.Text, false, 
          descriptionTextBox.Text);
        
        // keep track
        filterDataList.Add(fd);
        FilterData.SaveAllFilterDataToAppSettings(filterDataList);

        // update
        filterListView.Items.Clear();
        // The new filter was appended, so selecting the last index after the rebuild highlights
        // it.
        foreach (FilterData item in filterDataList) {
          filterListView.Items.Add(item);
        }

        // focus new item
        filterListView.SelectedIndex = filterDataList.Count - 1;
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Update is enabled only if a filter is selected and either box differs from its stored
    /// string; the description handler below applies the same test.
    /// </summary>
    private void FilterTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
      try {
        FilterData fd = (FilterData)filterListView.SelectedItem;

        // validate update
        if (fd != null) {
          updateButton.IsEnabled = !fd.FilterString.Equals(this.filterTextBox.Text) || !fd.Descripition.Equals(this.descriptionTextBox.Text);
        }
        else {
          updateButton.IsEnabled = false;
        }
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void DescriptionTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
      try {
        FilterData fd = (FilterData)filterListView.SelectedItem;

        // validate update
        if (fd != null) {
          updateButton.IsEnabled = !fd.FilterString.Equals(this.filterTextBox.Text) || !fd.Descripition.Equals(this.descriptionTextBox.Text);
        }
        else {
          updateButton.IsEnabled = false;
        }
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    // select a filter from the list, pass to edit
    private void FilterListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      try {
        FilterData fd = (FilterData)filterListView.SelectedItem;
        // There are three cases: an item is selected and shown; the view is empty, so the boxes
        // are cleared and all buttons disabled; or items remain but none is selected, so the first
        // one is selected again.
        if (fd != null) {
          // present filter
          this.filterTextBox.Text = fd.FilterString;
          this.descriptionTextBox.Text = fd.Descripition;

          // Set Default stays disabled while the shown filter is already the default.
          setDefaultButton.IsEnabled = !fd.DefaultFilter;
          deleteButton.IsEnabled = true;
        }
        else if (filterListView.Items.Count == 0) {
          // no filters defined
          this.filterTextBox.Text = string.Empty;
          this.descriptionTextBox.Text = string.Empty;

          setDefaultButton.IsEnabled = false;
          deleteButton.IsEnabled = false;
          updateButton.IsEnabled = false;
        }
        else {
          // selected entry removed
          filterListView.SelectedIndex = 0;
        }
      }
      catch (Exception ex) {
        MessageBox.Show("An error occurred.\n\nError:\n" + ex.Message,
            this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }

    }
  }
}
