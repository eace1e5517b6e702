/*
 * Lets the user stop, seek within and cut the in-memory working-instruction audio, all as command
 * handlers on the main window. The handlers share a state field, a MemoryStream of audio bytes,
 * and a wave format whose AverageBytesPerSecond and BlockAlign convert dialog times in
 * milliseconds into byte offsets. Each offset is snapped to a BlockAlign multiple so that the
 * stream never splits a sample frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using PELVOVAN.Reporting.Controls.Wpf;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using log4net;

namespace PELVOVAN.Samples.ReportingDemo
{
    #region Working Instructions

    public partial class MainWindow : Window
    {
        #region Routed Event Handlers
        
        /// <summary>
        /// Stops whichever of recording or playback the state says is active, then refreshes the
        /// GUI.
        /// </summary>
        private void StopWorkingInstruction(object sender, ExecutedRoutedEventArgs e)
        {
            if (_workingInstructionState == WorkingInstructionsGuiState.WIGS_Recording)
            {
                StopRecording();
            }
            else if (_workingInstructionState == WorkingInstructionsGuiState.WIGS_Playing)
            {
                StopPlayback();
            }
            // The reset to Initialized runs in every state, even when nothing was running.
            _workingInstructionState = WorkingInstructionsGuiState.WIGS_Initialized;
            UpdateWorkingInstructionGUIState();
        }

        private void WorkingInstructionSetPosition(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog is seeded with the total length and current position, both in
            // milliseconds.
            WorkingInstructionsDlg dlg = new WorkingInstructionsDlg();
            dlg.Owner = this;
            dlg.WILength = GetWorkingInstructionLengthMs();
            dlg.WIPosition = GetWorkingInstructionPositionMs();
            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                // For example, 1234 ms at 88200 bytes per second gives 108838 bytes after
                // truncation.
                long position = ((long)(dlg.WIPosition / 1000.0 * GetWorkingInstructionWaveFormat().AverageBytesPerSecond));
                // This rounds down to a frame boundary: with BlockAlign 4, 108838 becomes 108836.
                _workingInstructionStream.Position = position - position % GetWorkingInstructionWaveFormat().BlockAlign;
            }
        }

        private void WorkingInstructionCut(object sender, ExecutedRoutedEventArgs e)
        {
            WorkingInstructionsCutDlg dlg = new WorkingInstructionsCutDlg();
            dlg.Owner = this;
            dlg.WILength = GetWorkingInstructionLengthMs();
            dlg.WIPosition = GetWorkingInstructionPositionMs();
            // The dialog starts with the whole recording selected.
            dlg.CutStart = 0;
            dlg.CutEnd = GetWorkingInstructionLengthMs();
            dlg.ShowDialog();
            if (dlg.DialogResult == true)
            {
                Int64 cutStart = (Int64)(dlg.CutStart / 1000.0 * GetWorkingInstructionWaveFormat().AverageBytesPerSecond);
                Int64 cutEnd = (Int64)(dlg.CutEnd / 1000.0 * GetWorkingInstructionWaveFormat().AverageBytesPerSecond);
                // Adjust cut positions to block alignment
                Int64 adjustment = cutStart % GetWorkingInstructionWaveFormat().BlockAlign;
                // The start rounds down and the end rounds up, so the aligned range covers at
                // least the requested span. For example, with BlockAlign 4, an end of 108838
                // becomes 108840.
                if (adjustment != 0)
                    cutStart -= adjustment;
                adjustment = cutEnd % GetWorkingInstructionWaveFormat().BlockAlign;
                if (adjustment != 0)
                    cutEnd += GetWorkingInstructionWaveFormat().BlockAlign - adjustment;
                // Check if cutting all had been requested
                if ((cutStart == 0) && (cutEnd == _workingInstructionStream.Length))
                {
                    // Removing everything leaves a fresh empty stream, sets the empty flag and
                    // resets the state instead of splicing.
                    _workingInstructionStream = new MemoryStream();
                    _workingInstructionStreamEmpty = true;
                    _workingInstructionState = WorkingInstructionsGuiState.WIGS_Initialized;
                    UpdateWorkingInstructionGUIState();
                    return;
                }
                // Copy parts of the original stream to new stream
                byte[] head = null;
                // The head holds the bytes before cutStart. It is skipped when the cut begins at
                // zero.
                if (cutStart > 0)
                {
                    head = new byte[cutStart];
                    _workingInstructionStream.Position = 0;
                    _workingInstructionStream.Read(head, 0, head.Length);
                }
                byte[] tail = null;
                // The tail holds the bytes from cutEnd to the end. It exists only when the cut
                // stops short of the end.
                if (_workingInstructionStream.Length > cutEnd)
                {
                    tail = new byte[_workingInstructionStream.Length - cutEnd];
                    _workingInstructionStream.Position = cutEnd;
                    _workingInstructionStream.Read(tail, 0, tail.Length);
                }
                // The replacement stream holds the head followed by the tail, which drops the cut
                // span. Its position is left after the last written byte.
                _workingInstructionStream = new MemoryStream();
                if (head != null)
                {
                    _workingInstructionStream.Write(head, 0, head.Length);
                }
                if (tail != null)
                {
                    _workingInstructionStream.Write(tail, 0, tail.Length);
                }
            }
        }
        #endregion
    }

    #endregion // Working Instructions
}
