/*
 * Shows any list of items in a grid whose columns are generated from the items, and drops each
 * generated column whose header contains one of a fixed set of markers. Callers bind the data with
 * Set, read the selection with GetSelectedItem and start editing with SetFocus.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
	public partial class DataInGrid : UserControl
	{
		public DataInGrid()
		{
			this.InitializeComponent();
			// DataElement only exists once InitializeComponent has run, so the column filter is
			// attached here.
			this.DataElement.AutoGeneratingColumn += new EventHandler<DataGridAutoGeneratingColumnEventArgs>(this.AutoGeneratingColum);
		}

		public void Set(IEnumerable items)
		{
			this.DataElement.ItemsSource = items;
		}

		public object GetSelectedItem()
		{
			return this.DataElement.SelectedItem;
		}

		public void Refresh()
		{
			this.DataElement.Items.Refresh();
		}

		public void SetFocus()
		{
			this.Focus();
			this.DataElement.Focus();
			// Focus moves from the grid to the next element inside it, and BeginEdit then puts the
			// current cell into edit mode.
			this.DataElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			this.DataElement.BeginEdit();
		}

		private void AutoGeneratingColum(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			string name = e.Column.Header.ToString();

			// These are case-sensitive substring tests, so a header such as "@titleText" is
			// dropped too, while "@Title" is kept.
			if (name.Contains("@title") ||
				name.Contains("@nodeID") ||
				name.Contains("@EID") ||
				name.Contains("@hasFilter") ||
				name.Contains("@notificationinterval") ||
				name.Contains("@jobId") ||
				name.Contains("@SEID") ||
				name.Contains("@DEID") ||
				name.Contains("@UserID") ||
				name.Contains("@resID") ||
				name.Contains("@selectedResID") ||
				name.Contains("@isWithdrawn") ||
				name.Contains("@repliesEID"))
			{
				e.Cancel = true;
			}
		}
	}
}
