/*
 * Starts recording a working instruction from the input device that matches the reporting audio
 * source, using NAudio only through reflection and dynamic binding. It searches the WaveIn devices
 * for a product name that matches the source, attaches this window's handlers to the DataAvailable
 * and RecordingStopped events by method name, and then rebuilds a stream chain. In that chain a
 * memory buffer is read as a raw wave stream in the native format and fed into a conversion stream
 * to the working-instruction format. It expects _waveIn to be null on entry and leaves it set only
 * when a device was found and recording started.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using PELVOVAN.Reporting.Controls.Wpf;
using PELVOVAN.Reporting;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class MainWindow : Window, IDisposable
    {
        private void RecordWorkingInstruction(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // A non-null _waveIn marks a session still in progress, so a second start throws
            // instead of replacing it.
            if (_waveIn != null)
            {
                throw new Exception(
                    "Wrong state while starting to record working instruction.");
            }

            Type waveInClass = GetNAudioAssembly().GetType("NAudio.Wave.WaveIn");
            _waveIn = Activator.CreateInstance(waveInClass);
            _waveIn.WaveFormat = GetNativeWaveFormat();

            int inDeviceNumber = -1;
            for (int i = 0; i < (int)waveInClass.GetProperty("DeviceCount").GetValue(null, null); i++)
            {
                dynamic waveInCaps = waveInClass.GetMethod("GetCapabilities").Invoke(null, new object[] { i });

                string name = _reporting.AudioSource.Description;
                // Only the first 31 characters are compared, so a 40-character description is
                // matched by its first 31 characters against the device product name.
                name = name.Length > 31 ? name.Substring(0, 31) : name;
                if (
                    string.Equals(name, waveInCaps.ProductName, StringComparison.OrdinalIgnoreCase)
                )
                {
                    inDeviceNumber = i;
                    break;
                }

                // Second attempt uses "Description (Name)", truncated the same way: Description
                // "Microphone" and Name "USB Audio" give "Microphone (USB Audio)".
                name = string.Format("{0} ({1})", _reporting.AudioSource.Description, _reporting.AudioSource.Name);
                name = name.Length > 31 ? name.Substring(0, 31) : name;
                if (
                    string.Equals(name, waveInCaps.ProductName, StringComparison.OrdinalIgnoreCase)
                )
                {
                    inDeviceNumber = i;
                    break;
                }

                // Description is escaped before use in the pattern, so characters such as
                // parentheses in it are matched literally.
                Match match = Regex.Match(waveInCaps.ProductName, Regex.Escape(_reporting.AudioSource.Description) + @" *\([0-9 -]*");
                if (match.Success)
                {
                    // Third attempt: for the product name "Microphone (2- USB Audio" the match is
                    // "Microphone (2- ", which leaves "USB Audio". That remainder is then
                    // prefix-compared with Name in both directions, so a cut-off name still
                    // matches.
                    string matchStr = waveInCaps.ProductName.Replace(match.Value, string.Empty);
                    if (_reporting.AudioSource.Name.StartsWith(matchStr) || matchStr.StartsWith(_reporting.AudioSource.Name))
                    {
                        inDeviceNumber = i;
                        break;
                    }
                }
            }

            // No attempt matched on any device; _waveIn is reset so that the entry check allows a
            // later retry.
            if (inDeviceNumber == -1)
            {
                MessageBox.Show(string.Format(
                    "Recording device used by PELVOVAN could not be found ({0}, {1})",
                    _reporting.AudioSource.Name,
                    _reporting.AudioSource.Description));
                _waveIn = null;
                return;
            }

            Type waveInEventArgsClass = GetNAudioAssembly().GetType("NAudio.Wave.WaveInEventArgs");
            Type stoppedEventArgsClass = GetNAudioAssembly().GetType("NAudio.Wave.StoppedEventArgs");

            // Set only after the search, so -1 never reaches the device.
            _waveIn.DeviceNumber = inDeviceNumber;

            EventInfo dataAvailableEvt = waveInClass.GetEvent(
                "DataAvailable");
            // Looked up on the runtime type, public or not; CreateDelegate throws if the method
            // signature does not fit the event's handler type.
            MethodInfo dataAvailableHandlerMtd = this.GetType().GetMethod(
                "WaveIn_DataAvailable",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);               
            Delegate dataAvailableHandler =
                Delegate.CreateDelegate(dataAvailableEvt.EventHandlerType, this, dataAvailableHandlerMtd);
            dataAvailableEvt.AddEventHandler(_waveIn, dataAvailableHandler);

            EventInfo recordingStoppedEvt = waveInClass.GetEvent(
                "RecordingStopped");
            MethodInfo recordingStoppedHandlerMtd = this.GetType().GetMethod(
                "WaveIn_RecordingStopped",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Delegate recordingStoppedHandler =
                Delegate.CreateDelegate(recordingStoppedEvt.EventHandlerType, this, recordingStoppedHandlerMtd);
            recordingStoppedEvt.AddEventHandler(_waveIn, recordingStoppedHandler);

            // Streams from an earlier recording are disposed before the chain is rebuilt.
            if (_conversionStream != null)
            {
                _conversionStream.Dispose();
            }
            if (_sourceWaveStream != null)
            {
                _sourceWaveStream.Dispose();
            }

            if (_waveInBufferStream != null)
            {
                _waveInBufferStream.Dispose();
            }

            Type rawSourceWaveStreamClass = GetNAudioAssembly().GetType("NAudio.Wave.RawSourceWaveStream");
            Type waveFormatConversionStreamClass = GetNAudioAssembly().GetType("NAudio.Wave.WaveFormatConversionStream");

            // Built in dependency order: each stream wraps the one created just before it.
            _waveInBufferStream = new MemoryStream();
            _sourceWaveStream = Activator.CreateInstance(rawSourceWaveStreamClass, _waveInBufferStream, GetNativeWaveFormat());
            _conversionStream = Activator.CreateInstance(waveFormatConversionStreamClass, GetWorkingInstructionWaveFormat(), _sourceWaveStream);

            // Created before StartRecording, so it already exists when capture begins.
            _workingInstructionRecordingStream = new MemoryStream();
            _waveIn.StartRecording();

            // State changes only after recording has started, and the GUI refresh reads it.
            _workingInstructionStreamEmpty = false;
            _workingInstructionState = WorkingInstructionsGuiState.WIGS_Recording;
            UpdateWorkingInstructionGUIState();

            e.Handled = true;
        }
    }
}
