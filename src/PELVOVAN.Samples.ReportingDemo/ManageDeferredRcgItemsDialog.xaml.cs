/*
 * Lists deferred-recognition workflow items and lets the user delete one or reload the list.
 * Loading and refreshing both query WorkflowFactory.DeferredRecognition with two null arguments
 * and add every result to listViewDocuments.Items. Deleting removes the item from the store first
 * and only then from the view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PELVOVAN.Workflow;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for ManageDeferredRcgDialog.xaml
    /// </summary>
    public partial class ManageDeferredRcgItemsDialog : Window
    {
        public ManageDeferredRcgItemsDialog()
        {
            InitializeComponent();
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteDocument();
        }

        private void DeleteDocument()
        {
            // The as-cast gives null when nothing is selected or the selection is not a
            // WorkflowInfo, and then the click does nothing.
            WorkflowInfo item = listViewDocuments.SelectedItem as WorkflowInfo;
            if (item != null)
            {
                try
                {
                    // The entry leaves the list only after Delete returns; if Delete throws, the
                    // item stays visible and the message shows the reason.
                    WorkflowFactory.DeferredRecognition.Delete(item.DocumentId);
                    listViewDocuments.Items.Remove(item);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Cannot delete Report.\nReason: " + ex.Message);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<WorkflowInfo> issues = new List<WorkflowInfo>(WorkflowFactory.DeferredRecognition.QueryItems(null, null));
            foreach (WorkflowInfo i in issues)
            {
                listViewDocuments.Items.Add(i);
            }
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first stops the new results from being added after the old entries.
            listViewDocuments.Items.Clear();
            List<WorkflowInfo> issues = new List<WorkflowInfo>(WorkflowFactory.DeferredRecognition.QueryItems(null, null));
            foreach (WorkflowInfo i in issues)
            {
                listViewDocuments.Items.Add(i);
            }
        }
    }
}
