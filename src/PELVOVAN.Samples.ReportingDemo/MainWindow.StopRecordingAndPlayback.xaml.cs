using System;
using System.Windows;
using System.Windows.Controls;
using PELVOVAN.Reporting;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class MainWindow : Window, IDisposable
    {
        #region Private methods
        /// <summary>
        /// Only asks the device to stop; the splice and cleanup happen in WaveIn_RecordingStopped
        /// once the stopped event is raised.
        /// </summary>
        private void StopRecording()
        {
            _waveIn.StopRecording();
        }

        private void WaveIn_RecordingStopped(object sender, EventArgs e)
        {
            // Store position and total length in memory.
            long position = _workingInstructionStream.Position;
            // Counts only the tail after the insertion point; this tail is rewritten after the
            // recording so it is shifted rather than overwritten.
            long totalLength = _workingInstructionStream.Length - position;

            // Read all bytes from the current position to the end and store them in memory.
            byte[] dataAtCurrentPosition = new byte[totalLength];
            // The cast to int limits the tail to int.MaxValue bytes, and the return value is
            // ignored, so a short read would leave zeros in the buffer.
            _workingInstructionStream.Read(dataAtCurrentPosition, 0, (int)totalLength);

            // Reset the position.
            _workingInstructionStream.Position = position;

            // Read all bytes in the recording stream and store them in the sample stream.
            _workingInstructionRecordingStream.Position = 0;
            byte[] dataFromRecordingStream = new byte[GetGoodBufferSize()];
            int bytesRead;
            while ((bytesRead = _workingInstructionRecordingStream.Read(dataFromRecordingStream, 0, dataFromRecordingStream.Length)) > 0)
            {
                _workingInstructionStream.Write(dataFromRecordingStream, 0, bytesRead);
            }

            // Read data previously stored in memory from the sample stream and store them in the end.
            _workingInstructionStream.Write(dataAtCurrentPosition, 0, (int)totalLength);

            // The recording stream reference is dropped, not disposed, while the device is
            // disposed and nulled so a later recording starts fresh.
            _workingInstructionRecordingStream = null;
            _waveIn.Dispose();
            _waveIn = null;
            _workingInstructionState = WorkingInstructionsGuiState.WIGS_Initialized;
            UpdateWorkingInstructionGUIState();
        }

        private void StopPlayback()
        {
            _waveOut.Stop();
        }

        private void WaveOut_PlaybackStopped(object sender, EventArgs e)
        {
            // Null checks let this handler run safely even if one of the resources is already
            // released.
            if (_workingInstructionPlaybackStream != null)
            {
                _workingInstructionPlaybackStream.Dispose();
                _workingInstructionPlaybackStream = null;
            }

            if (_waveOut != null)
            {
                _waveOut.Dispose();
                _waveOut = null;
            }
            _workingInstructionState = WorkingInstructionsGuiState.WIGS_Initialized;
            UpdateWorkingInstructionGUIState();
        }
        #endregion
    }
}
