using System.Collections.Generic;
using System.Windows;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    /// <summary>
    /// Two lists of names, assigned (AssignedData) and not assigned; the buttons move the selected
    /// name from one to the other.
    /// </summary>
    public partial class AssignmentDataGrid
    {
        public AssignmentDataGrid()
        {
            InitializeComponent();
        }

        public void SetTitles(string assignedTitle, string unassignedTitle)
        {
            AssignedTitle.Text = assignedTitle;
            UnassignedTitle.Text = unassignedTitle;
        }

        public void SetCollections(List<string> assigned, List<string> unassigned)
        {
            AssignedData.Items.Clear();
            foreach (string name in assigned)
            {
                AssignedData.Items.Add(name);
            }
            UnassignedData.Items.Clear();
            foreach (string name in unassigned)
            {
                UnassignedData.Items.Add(name);
            }
        }

        public bool SomethingAssigned()
        {
            return AssignedData.Items.Count > 0;
        }

        private void AssignButton_Click(object sender, RoutedEventArgs e)
        {
            object name = UnassignedData.SelectedItem;
            if (name != null)
            {
                UnassignedData.Items.Remove(name);
                AssignedData.Items.Add(name);
            }
        }

        private void UnassignButton_Click(object sender, RoutedEventArgs e)
        {
            object name = AssignedData.SelectedItem;
            if (name != null)
            {
                AssignedData.Items.Remove(name);
                UnassignedData.Items.Add(name);
            }
        }
    }
}
