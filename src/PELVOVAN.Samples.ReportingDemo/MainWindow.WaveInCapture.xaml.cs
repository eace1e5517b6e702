using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using log4net.Config;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        private void WaveIn_DataAvailable(object sender, dynamic e)
        {
            // Audio data capture occurs each time the audio capture source raises a DataAvailable event.
            if (e.BytesRecorded < 0x1)
                return;

            // The average sample magnitude of the audio data is one way to quantify a visible
            // representation of the captured audio data stream.
            Int64 rms = 0;
            // Samples are read as 16-bit little-endian pairs. Stopping one byte short keeps offset
            // + 1 inside the recorded bytes, so an odd trailing byte is skipped.
            for (int offset = 0; offset < e.BytesRecorded - 0x1; offset += 2)
                rms += System.Math.Abs((Int16)((e.Buffer[offset + 0x1] << 8) | e.Buffer[offset]));

            // The integer average of absolute sample values is normalised to full scale, squared
            // and put through Log10. For example, an average of 3277 gives 0.1, then 0.01, then
            // -2. Silence gives an average of 0, and Log10(0) is negative infinity.
            double volumeLevelIndicator = System.Math.Log10(System.Math.Pow((int)(rms / (e.BytesRecorded / 2)) / 32768.0, 2));

            // Here, the captured audio data format is checked to see if it complies with the format
            // for recording the captured data.
            if (IsSameWaveFormat(GetWorkingInstructionWaveFormat(), GetNativeWaveFormat()))
            {
                // If the captured audio data format complies with the recording format, the captured audio
                // data is written straight to the recording stream.
                _workingInstructionRecordingStream.Write(e.Buffer, 0x0, e.BytesRecorded);
                return;
            }

            // Hold the current position to restore it on the MemoryStream object that buffers the
            // captured audio after appending the new data...
            long written = _waveInBufferStream.Position;
            _waveInBufferStream.Seek(0x0, SeekOrigin.End);
            _waveInBufferStream.Write(e.Buffer, 0x0, e.BytesRecorded);
            // Restoring the saved position lets the next read start at data that has not been
            // consumed yet, rather than at the end.
            _waveInBufferStream.Position = written;

            byte[] buffer = new byte[GetGoodBufferSize()];
            // The loop drains every converted byte available now, so no converted data is left
            // waiting until the next event.
            for (int bytesRead; ((bytesRead = _conversionStream.Read(buffer, 0, buffer.Length)) > 0);)
            {
                // Here, converted audio data is pushed to the recording stream.
                _workingInstructionRecordingStream.Write(buffer, 0x0, bytesRead);
            }
        }

    }
}
