/*
 * Shows one node's machine data and activity assignments, and writes edited assignments back.
 * UpdateDetailsviewControl copies values from the wrapper's Node into read-only fields and into
 * activity rows, each a checkbox, three of them with an amount box. UpdateFromUI reads the
 * checkboxes and amounts back into the same Node object. Whether an activity row can be edited
 * depends on the wrapper's topic assignment and package flags, not on the node. Input errors are
 * collected, shown together in one error dialog and reported as a false return.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Controls;
using PELVOVAN.Internal.Common.Utils;
using System.Windows;


namespace PELVOVAN.Apps.Administration.UIControls
{
    public partial class NodeDetailsviewControl : UserControl
    {
        public NodeDetailsviewControl()
        {
            this.InitializeComponent();
            // Three activity rows show an amount box; the reporting group row gets none, and no
            // amount is read or written for it later.
            this.DeferredRecognitionActivity.ShowAmount(true);
            this.AcousticAdaptationActivity.ShowAmount(true);
            this.FrontendRemoteActivity.ShowAmount(true);

        }
        
        public void SetItemName(string nameOfDetailsItem)
        {
            this.TopHeader.TopTextBlock.Text = nameOfDetailsItem;
        }

        public void UpdateDetailsviewControl(NodeWrapper nodeWrapper)
        {
            // The wrapper itself must not be null; only its Node may be, which selects the
            // clearing branch below.
            PELVOVAN.CentralRepository.Node node = nodeWrapper.Node;

            if (node != null)
            {
                this.SetItemName(node.ComputerName);
                this.ComputerName.Set(node.ComputerName, string.Empty);                
                this.OperatingSystem.Set(node.OperatingSystem, string.Empty);
                // The heartbeat is converted to UTC and formatted with the current culture's
                // default date and time pattern.
                this.Heartbeat.Set(node.LastHeartBeat.ToUniversalTime().ToString(), string.Empty);
                this.CPUcores.Set(node.CpuCoreCount.ToString(), string.Empty);
                this.PhysicalMemory.Set(node.PhysicalMemory.ToString(), string.Empty);
                string MegaBytes = StringResourceHelper.GetString("CommonMessageBoxMegaBytesText");
                // Only free disk space gets a unit, the localized megabytes text.
                this.FreeDiskSpace.Set(node.FreeDiskSpace.ToString(), MegaBytes);


               
                this.AcousticAdaptationActivity.Set(node.IsAssignedAcousticAdaptationActivity);
                this.AcousticAdaptationActivity.IsEnabled = nodeWrapper.IsMachineAssignedToTopic;

                this.AcousticAdaptationActivity.SetAmount(node.NumberAcousticAdaptationActivities);


                this.DeferredRecognitionActivity.Set(node.IsAssignedDeferredRecognitionActivity);
                this.DeferredRecognitionActivity.IsEnabled = nodeWrapper.IsMachineAssignedToTopic;

                this.DeferredRecognitionActivity.SetAmount(node.NumberDeferredRecognitionActivities);

                this.ReportingGroupAdaptationActivity.Set(node.IsAssignedReportingGroupAdaptationActivity);
                // Reporting group adaptation is editable only when the package supports reporting
                // groups and the machine is assigned to a topic; the other rows need only the
                // topic assignment.
                this.ReportingGroupAdaptationActivity.IsEnabled = nodeWrapper.PackageSupportsRepGroups && nodeWrapper.IsMachineAssignedToTopic;


                this.FrontendRemoteActivity.Set(node.IsAssignedFrontendRemote);
                this.FrontendRemoteActivity.IsEnabled = nodeWrapper.IsMachineAssignedToTopic;

                this.FrontendRemoteActivity.SetAmount(node.NumberFrontendRemoteConnections);


            }
            else
            {
                // Clearing resets texts and checkboxes, but the rows' IsEnabled states keep their
                // previous values and the frontend remote amount is not reset.
                this.SetItemName(string.Empty);
                this.ComputerName.Set(string.Empty, string.Empty);
                this.OperatingSystem.Set(string.Empty, string.Empty);
                this.Heartbeat.Set(string.Empty, string.Empty);
                this.CPUcores.Set(string.Empty, string.Empty);
                this.PhysicalMemory.Set(string.Empty, string.Empty);
                this.FreeDiskSpace.Set(string.Empty, string.Empty);                

                this.AcousticAdaptationActivity.Set(false);
                this.AcousticAdaptationActivity.SetAmount(0);

                this.DeferredRecognitionActivity.Set(false);
                this.DeferredRecognitionActivity.SetAmount(0);

                this.ReportingGroupAdaptationActivity.Set(false);

                this.FrontendRemoteActivity.Set(false);
            }
            
        }

        public void SetFocusElement()
        {
            this.AcousticAdaptationActivity.ValueCheck.Focus();
        }

        /// <summary>
        /// No check is made here; amounts are validated while UpdateFromUI parses them.
        /// </summary>
        public bool CheckIfValidInput()
        {
            return true;
           
        }

        /// <summary>
        /// Writes into the Node the wrapper already holds; the reference itself is never replaced.
        /// Each amount is parsed separately. With "abc" for acoustic adaptation and "-1" for
        /// frontend remote, both messages end up in one exception and the valid values are still
        /// stored. The method then returns false after showing the dialog.
        /// </summary>
        public bool UpdateFromUI(ref NodeWrapper extNode)
        {
            string errmsg = string.Empty;

            try
            {
                // IsChecked.Value throws when the checkbox is in its null indeterminate state;
                // that goes to the outer catch, and assignments made before it remain.
                extNode.Node.IsAssignedAcousticAdaptationActivity = this.AcousticAdaptationActivity.ValueCheck.IsChecked.Value;

                try
                {
                    int amountValue = 0;
                    // Non-numeric text and negative numbers are both rejected and the node keeps
                    // its previous amount; zero is accepted.
                    if (!int.TryParse(this.AcousticAdaptationActivity.AmountValue.Text.ToString(), out amountValue) || amountValue < 0)
                    {
                        throw new Exception("Machine Amount for Acoustic Adaptation not valid \n");
                    }
                    extNode.Node.NumberAcousticAdaptationActivities = amountValue;
                }
                catch (Exception ex)
                {
                    errmsg += ex.Message;
                }

                extNode.Node.IsAssignedDeferredRecognitionActivity = this.DeferredRecognitionActivity.ValueCheck.IsChecked.Value;

                try
                {
                    int amountValue = 0;
                    if (!int.TryParse(this.DeferredRecognitionActivity.AmountValue.Text.ToString(), out amountValue) || amountValue < 0)
                    {
                        throw new Exception("Machine Amount for Deferred Recognition not valid \n");
                    }
                    extNode.Node.NumberDeferredRecognitionActivities = amountValue;
                }
                catch (Exception ex)
                {
                    errmsg += ex.Message;
                }


                extNode.Node.IsAssignedReportingGroupAdaptationActivity = this.ReportingGroupAdaptationActivity.ValueCheck.IsChecked.Value;

                try
                {
                    int amountValue = 0;
                    // This block handles the frontend remote amount; that row's checkbox is read
                    // after it, below.
                    if (!int.TryParse(this.FrontendRemoteActivity.AmountValue.Text.ToString(), out amountValue) || amountValue < 0)
                    {
                        throw new Exception("Machine Amount for Frontend Remote not valid \n");
                    }
                    extNode.Node.NumberFrontendRemoteConnections = amountValue;
                }
                catch (Exception ex)
                {
                    errmsg += ex.Message;
                }

                extNode.Node.IsAssignedFrontendRemote = this.FrontendRemoteActivity.ValueCheck.IsChecked.Value;

                // Each message ends in a newline, so the combined exception lists one problem per
                // line.
                if (!string.IsNullOrEmpty(errmsg))
                {
                    throw new Exception(errmsg);
                }

                return true;
            }
            catch (Exception ex)
            {
                string errorMessage = StringResourceHelper.GetString("FactoryManagerUpdateHeader");
                ApplicationLogger.ShowErrorDialog(ex, errorMessage, MessageBoxImage.Exclamation, false);
                return false;
            }
        }

    }
    
}
