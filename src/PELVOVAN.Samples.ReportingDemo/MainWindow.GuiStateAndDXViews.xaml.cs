/*
 * Keeps the main window's menu in step with its state and switches the view of the editing
 * control. UpdateWorkingInstructionGUIState finds the eight working-instruction items under the
 * Tools menu by their header text. It then enables or disables them from _workingInstructionState
 * and _workingInstructionStreamEmpty, so callers must set those fields first.
 * TestingIntermediateSaveCmd shows a modal dialog and then colors the reporting-mode title from a
 * saved setting. The three view commands share one path: take the first child of ClientGrid, reach
 * its EditControl dynamically, set ActiveViewType by name, record that name in _currentDXViewType
 * and call ActivateDXTestMenuItems(true).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using PELVOVAN.Samples.ReportingDemo.Properties;


namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Updates the working instructions menu items according to the current working instruction state
        /// </summary>
        /// <remarks>
        /// GUI states for working instructions:
        /// WIGS_Idle: there is no working instruction, initialize or load it
        /// WIGS_Initialized: recording is possible; saving, playing, setting the position and cutting need a non-empty stream.
        /// WIGS_Recording / WIGS_Playing: terminate working instructions.</remarks>
        /// <exception cref="System.Exception"> a working instructions menu item was not found.</exception>
        private void UpdateWorkingInstructionGUIState()
        {
            // Each slot starts null so that the check after the loop can tell whether any expected
            // header was never matched.
            MenuItem wINew = null;
            MenuItem wIOpen = null;
            MenuItem wISave = null;
            MenuItem wIRecord = null;
            MenuItem wIPlay = null;
            MenuItem wIStop = null;
            MenuItem wISetPosition = null;
            MenuItem wICut = null;

            // Only top-level items whose header text is exactly "Tools" are searched, one level
            // deep. If two such menus exist, a match in the later one replaces the earlier.
            foreach (var item in MainMenu.Items)
            {
                MenuItem element = item as MenuItem;
                if (element != null && element.Header.ToString() == "Tools")
                {
                    foreach (var subitem in element.Items)
                    {
                        MenuItem subElement = subitem as MenuItem;

                        if (subElement != null)
                        {

                            // Matching uses StartsWith on the header's ToString result, so a
                            // header such as "WorkingInstructions - save as" would also land in
                            // wISave. The eight prefixes must stay distinct, and a later duplicate
                            // overwrites an earlier one.
                            if (subElement.Header.ToString().StartsWith("WorkingInstructions - new"))
                                wINew = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - open"))
                                wIOpen = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - save"))
                                wISave = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - record"))
                                wIRecord = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - play"))
                                wIPlay = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - stop"))
                                wIStop = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - set position"))
                                wISetPosition = subElement;
                            else if (subElement.Header.ToString().StartsWith("WorkingInstructions - cut"))
                                wICut = subElement;

                        }
                    }
                }
            }

            // check that all was found
            if (wINew == null || wIOpen == null || wISave == null || wIRecord == null || wIPlay == null || wIStop == null || wISetPosition == null || wICut == null)
                throw new System.Exception("GUI update for working instructions failed");


            // launch state dependent
            if (_workingInstructionState == WorkingInstructionsGuiState.WIGS_Idle)
            {
                // GUI like start-up state
                wINew.IsEnabled = true;
                wIOpen.IsEnabled = true;
                wISave.IsEnabled = false;
                wIRecord.IsEnabled = false;
                wIPlay.IsEnabled = false;
                wIStop.IsEnabled = false;
                wISetPosition.IsEnabled = false;
                wICut.IsEnabled = false;
            }
            else if (_workingInstructionState == WorkingInstructionsGuiState.WIGS_Initialized)
            {
                // New, open and record are always available here. Save, play, set position and cut
                // follow the stream flag: with _workingInstructionStreamEmpty true, all four are
                // disabled. Stop stays off because nothing is running.
                wINew.IsEnabled = true;
                wIOpen.IsEnabled = true;
                wISave.IsEnabled = !_workingInstructionStreamEmpty;
                wIRecord.IsEnabled = true;
                wIPlay.IsEnabled = !_workingInstructionStreamEmpty;
                wIStop.IsEnabled = false;
                wISetPosition.IsEnabled = !_workingInstructionStreamEmpty;
                wICut.IsEnabled = !_workingInstructionStreamEmpty;
            }
            else if (_workingInstructionState == WorkingInstructionsGuiState.WIGS_Recording || _workingInstructionState == WorkingInstructionsGuiState.WIGS_Playing)
            {
                // recording or playing
                wINew.IsEnabled = false;
                wIOpen.IsEnabled = false;
                wISave.IsEnabled = false;
                wIRecord.IsEnabled = false;
                wIPlay.IsEnabled = false;
                // Stop is the only item enabled while recording or playing, so the run has to be
                // ended before any other working-instruction action.
                wIStop.IsEnabled = true;
                wISetPosition.IsEnabled = false;
                wICut.IsEnabled = false;
            }
        }

        private void TestingIntermediateSaveCmd(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the setting below is read only after
            // the user has finished with it.
            TestingIntermediateSaveDlg dlg = new TestingIntermediateSaveDlg();
            dlg.Owner = this;
            dlg.ShowDialog();

            // The title turns red when IntermediateSDSaveEnabled is true and white otherwise,
            // giving a visible cue of that setting.
            if (PELVOVAN.Samples.ReportingDemo.Properties.Settings.Default.IntermediateSDSaveEnabled)
                TitleReportingMode.Foreground = new SolidColorBrush(Colors.Red);
            else
                TitleReportingMode.Foreground = new SolidColorBrush(Colors.White);
        }

        private void SwitchToDXViewSimpleCmd(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // This expects the first child of ClientGrid to be a LabelTextBoxCtrl. Otherwise the
            // as-cast yields null and the next line throws.
            LabelTextBoxCtrl control = ClientGrid.Children[0] as LabelTextBoxCtrl;
            dynamic dx = (Control)control.EditControl;
            // The current ActiveViewType is read only to obtain its runtime enum type, since the
            // dynamic control offers no compile-time type to parse against.
            dynamic activeDXView = dx.ActiveViewType;
            // Enum.Parse turns the name into a member of that enum type and throws
            // ArgumentException if no member is named Simple.
            dynamic dxViewType = Enum.Parse(activeDXView.GetType(), "Simple");
            _currentDXViewType = "Simple";
            dx.ActiveViewType = dxViewType;
            // Every view switch ends by calling ActivateDXTestMenuItems(true), after the new view
            // has been assigned.
            ActivateDXTestMenuItems(true);
        }

        private void SwitchToDXViewDraftCmd(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            LabelTextBoxCtrl control = ClientGrid.Children[0] as LabelTextBoxCtrl;
            dynamic dx = (Control)control.EditControl;
            dynamic activeDXView = dx.ActiveViewType;
            // These are the same steps as the Simple handler, differing only in the member name
            // Draft.
            dynamic dxViewType = Enum.Parse(activeDXView.GetType(), "Draft");
            _currentDXViewType = "Draft";
            dx.ActiveViewType = dxViewType;
            ActivateDXTestMenuItems(true);
        }

        private void SwitchToDXViewPrintlayoutCmd(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            LabelTextBoxCtrl control = ClientGrid.Children[0] as LabelTextBoxCtrl;
            dynamic dx = (Control)control.EditControl;
            dynamic activeDXView = dx.ActiveViewType;
            // The name "PrintLayout", with a capital L, must match the enum member's spelling
            // exactly, because this Enum.Parse overload is case-sensitive.
            dynamic dxViewType = Enum.Parse(activeDXView.GetType(), "PrintLayout");
            _currentDXViewType = "PrintLayout";
            dx.ActiveViewType = dxViewType;
            ActivateDXTestMenuItems(true);
        }

    }//class
}//namespace
