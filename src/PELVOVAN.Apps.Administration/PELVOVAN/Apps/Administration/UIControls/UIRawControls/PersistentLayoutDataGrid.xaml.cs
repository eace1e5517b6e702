/*
 * Builds data grid columns from a layout provider's column definitions and writes the user's
 * column order, widths, visibility and sorting back to it. SetLayoutProvider must be called first:
 * it stores the provider and runs ApplyLayout, which rebuilds the columns and a header menu with
 * one check item per column. Clicking an item toggles it, and its Checked or Unchecked handler
 * shows or hides the column with the matching header. StoreLayout records every column's state in
 * the provider's layout and then asks the provider to store it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
	public class PersistentLayoutDataGrid : DataGrid
	{
		private LayoutProvider layoutProvider;
		/// <summary>
		/// A single menu is shared by every column header through the header style set in the
		/// constructor, and ApplyLayout refills it.
		/// </summary>
		private ContextMenu headerCtxMenu = new ContextMenu();

		public PersistentLayoutDataGrid()
			: base()
		{
			Style headerStyle = new Style(typeof(DataGridColumnHeader));
			headerStyle.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, this.headerCtxMenu));
			this.ColumnHeaderStyle = headerStyle;
			this.PreviewKeyDown += new KeyEventHandler(PersistentLayoutDataGrid_PreviewKeyDown);
			// The layout is saved after every mouse-up in the grid, also those the column headers
			// handle themselves (resize, reorder, sort), so a changed layout is kept at once; a grid
			// without layout provider keeps none.
			this.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(StoreLayout), true);
		}

		public void StoreLayout(object sender, MouseButtonEventArgs e)
		{
			if (this.layoutProvider != null)
			{
				StoreLayout();
			}
		}

		public void StoreLayout()
		{
			// The flags describe one column at a time and are reset after each Update, so one
			// hidden or sorted column does not mark the columns after it. The header text is the
			// key passed to the layout. This overload needs the provider to be set already.
			bool isHidden = false;
			bool isSorted = false;
			foreach (DataGridColumn column in this.Columns)
			{
				if (column.Visibility != Visibility.Visible)
				{
					isHidden = true;
				}
				if (column.SortDirection != null)
				{
					isSorted = true;
				}
				this.layoutProvider.Layout.Update(column.Header.ToString(), column.DisplayIndex, column.ActualWidth, isHidden, isSorted, column.SortDirection);
				isHidden = false;
				isSorted = false;
			}

			this.layoutProvider.StoreLayout();
		}

		public void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			// The item is toggled here by hand, and the change of IsChecked fires MenuItem_Checked
			// or MenuItem_Unchecked, which show or hide the column.
			if (menuItem.IsChecked == true)
			{
				menuItem.IsChecked = false;
			}
			else
			{
				menuItem.IsChecked = true;
			}
		}

		public void MenuItem_Unchecked(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			foreach (DataGridColumn column in this.Columns)
			{
				// SetColumnLayout set the column header to ColDisplayName, the text GetDisplayHeader
				// gave the menu item, so the two match (unless ColDisplayName is empty).
				if (column.Header.ToString() == menuItem.Header.ToString())
				{
					column.Visibility = Visibility.Hidden;
					break;
				}
			}
		}

		public void MenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			foreach (DataGridColumn column in this.Columns)
			{
				if (column.Header.ToString().Equals(menuItem.Header.ToString()))
				{
					column.Visibility = Visibility.Visible;
					break;
				}
			}
		}

		public void SetContextMenu(ContextMenu contextMenu)
		{
			this.ContextMenu = contextMenu;
		}

		public void SetLayoutProvider(LayoutProvider layoutProv)
		{
			this.layoutProvider = layoutProv;
			ApplyLayout();
		}

		public void ApplyLayout()
		{
			// Rebuilds from scratch. Calling it again removes the existing columns and menu items,
			// then adds one of each per layout definition, in definition order.
			this.Columns.Clear();
			headerCtxMenu.Items.Clear();

			try
			{
				foreach (ColumnLayout columnLayout in this.layoutProvider.Layout.LayoutDefinitions)
				{
					DataGridColumn column;
					if (!String.IsNullOrEmpty(columnLayout.ColTemplate))
					{
						DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();
						templateColumn.Header = columnLayout.ColName;
						// A key that is missing from the application resources leaves the cell
						// template null.
						DataTemplate myResourceTemplate = Application.Current.Resources[columnLayout.ColTemplate] as DataTemplate;
						templateColumn.CellTemplate = myResourceTemplate;
						column = templateColumn;
					}
					else if (columnLayout.ColName.StartsWith("@is"))
					{
						DataGridCheckBoxColumn checkBoxColumn = new DataGridCheckBoxColumn();
						checkBoxColumn.Header = columnLayout.ColName;
						Binding binding = new Binding(columnLayout.ColName);
						checkBoxColumn.Binding = binding;
						column = checkBoxColumn;
					}
					else
					{
						DataGridTextColumn textColumn = new DataGridTextColumn();
						textColumn.Header = columnLayout.ColName;
						Binding binding = new Binding(columnLayout.ColName);
						textColumn.Binding = binding;
						column = textColumn;
					}

					this.Columns.Add(column);
					// Runs only after the column has been added to the grid's Columns collection.
					this.layoutProvider.SetColumnLayout(this, column);

					DataGridBoundColumn boundColumn = column as DataGridBoundColumn;
					if (boundColumn != null)
					{
						Binding binding = boundColumn.Binding as Binding;
						if (binding != null)
						{
							// This case-sensitive substring test on the name does not depend on
							// the branch above. For example, "@isDateSet" becomes a check box
							// column and still gets the DateTimeConverter. Template columns are
							// not bound columns, so they are skipped.
							if (columnLayout.ColName.Contains("Date") || columnLayout.ColName.Contains("Time"))
							{
								binding.Converter = new DateTimeConverter();
							}
						}
					}

					// IsChecked is set before the handlers are attached, so a visible column
					// triggers no Checked call. For a hidden column, unchecking fires
					// MenuItem_Unchecked, and the column is also hidden directly.
					MenuItem menuItem = new MenuItem { IsChecked = true };
					menuItem.Click += new RoutedEventHandler(MenuItem_Click);
					menuItem.Checked += new RoutedEventHandler(MenuItem_Checked);
					menuItem.Unchecked += new RoutedEventHandler(MenuItem_Unchecked);
					menuItem.Header = this.layoutProvider.GetDisplayHeader(columnLayout.ColName);
					if (columnLayout.IsHidden)
					{
						menuItem.IsChecked = false;
						column.Visibility = Visibility.Hidden;
					}
					this.headerCtxMenu.Items.Add(menuItem);
				}
			}
			catch (Exception ex)
			{
				// Any exception ends the loop, but columns and menu items added before it stay.
				// The exception text is formatted into the resource message.
				string message = StringResourceHelper.GetString("CARM_LOAD_LAYOUT_FAILED_MESSAGE");
				string caption = StringResourceHelper.GetString("DLG_CAPTION_ERROR");

				ApplicationLogger.ShowMessageDialog(string.Format(message, ex.Message), caption, MessageBoxImage.Error, false);
			}
		}

		protected void PersistentLayoutDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
		{
		}
	}
}
