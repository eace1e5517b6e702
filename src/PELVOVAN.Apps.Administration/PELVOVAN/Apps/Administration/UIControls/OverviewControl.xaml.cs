/*
 * Wraps a data grid with a header image and a status line showing the item count, for use by
 * hosting screens. Callers pass the image file, data context, item list and selection handler
 * through public methods, and read or set the selection afterwards. Double-clicking the header
 * shows or hides the status line.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using PELVOVAN.Apps.Administration.UIControls.UIRawControls;
using PELVOVAN.Internal.Common.Utils;


namespace PELVOVAN.Apps.Administration.UIControls
{
    public partial class OverviewControl : UserControl
    {
        public OverviewControl()
        {
            InitializeComponent();
        }

        public void SetTopHeaderImage(string filename)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The file name is appended as-is, so it must be a path relative to the Administration
            // images folder.
            bitmap.UriSource = new Uri(@"/Apps/Administration/Images/" + filename, UriKind.Relative);
            bitmap.EndInit();
            TopHeader.TopImage.Source = bitmap;
        }

        public void SetDataContext(object data)
        {
            DataContext = data;
        }

        public void BindData(IEnumerable list)
        {
            ApplicationLogger.LogMessage("Binding begin.", null);
            // Clearing the source first makes the grid rebind even when the same list instance is
            // passed again.
            OverviewDataGrid.ItemsSource = null;
            OverviewDataGrid.ItemsSource = list;
            // The count is read after binding, so 12 bound items shows the "ItemCount" text
            // followed by 12.
            Status.Text = StringResourceHelper.GetString("ItemCount") + OverviewDataGrid.Items.Count;
            ApplicationLogger.LogMessage("Binding ending.", null);
            OverviewDataGrid.ApplyLayout();
        }

        public void SetSelectionChangedHandler(SelectionChangedEventHandler handler)
        {
            // Handlers are only added, so calling this twice subscribes the handler twice.
            OverviewDataGrid.SelectionChanged += handler;
        }

        public object GetSelectedItem()
        {
            return OverviewDataGrid.SelectedItem;
        }

        public void SetSelectedItem(object itemToSelect)
        {
            // A null argument leaves the current selection unchanged rather than clearing it.
            if (itemToSelect != null)
            {
                OverviewDataGrid.SelectedItem = itemToSelect;
                // The selection is read back because an item not in the grid may not be selected,
                // and then nothing is scrolled.
                if (OverviewDataGrid.SelectedItem != null)
                {
                    OverviewDataGrid.ScrollIntoView(OverviewDataGrid.SelectedItem);
                }
            }
        }

        private void TopHeader_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            switch (Status.Visibility)
            {
                case System.Windows.Visibility.Visible:
                    Status.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case System.Windows.Visibility.Collapsed:
                    Status.Visibility = System.Windows.Visibility.Visible;
                    break;
                // Any other state, such as Hidden, becomes Collapsed.
                default:
                    Status.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }
    }
}
