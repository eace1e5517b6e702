using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using PELVOVAN.Reporting.Interfaces;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;

namespace PELVOVAN.Samples.ReportingDemo {
    public partial class MainWindow : Window
    {
        //=======================================================
        #region Events

        //-------------------------------------------------------

        private void PlayWorkingInstruction(object sender, ExecutedRoutedEventArgs e)
        {
            // Locate the designated playback device
            int deviceId = -1;
            Type typeWaveOut = GetNAudioAssembly().GetType("NAudio.Wave.WaveOut");
            for (int i = 0; i < (int)(typeWaveOut.GetProperty("DeviceCount").GetValue(null, null)); i++)
            {
                dynamic waveOutCaps = typeWaveOut.GetMethod("GetCapabilities").Invoke(null, new object[] { i });
                if (waveOutCaps.ProductName==(_reporting.PlaybackDevice.Description))
                {
                    deviceId = i;
                    break;
                }

                // Device names may carry a suffix such as " (2- " after the description. The
                // description is escaped, so any regex characters in it match literally.
                Match match = Regex.Match(waveOutCaps.ProductName, Regex.Escape(_reporting.PlaybackDevice.Description) + " *\\([0-9 -]*");
                if (match.Success)
                {
                    string strippedCapName = waveOutCaps.ProductName.Replace(match.Value, string.Empty);
                    // The stripped name and the device name are matched as prefixes in either
                    // direction, so a truncated name on either side still matches.
                    if (_reporting.PlaybackDevice.Name.StartsWith(strippedCapName) || strippedCapName.StartsWith(_reporting.PlaybackDevice.Name))
                    {
                        deviceId = i;
                        break;
                    }
                }
            }
            if (deviceId == -1)
            {
                MessageBox.Show("Playback device used by PELVOVAN could not be found");
                _waveIn = null;
                return;
            }

            // Play back the current Working Instruction
            Type typeWaveCallbackInfo = GetNAudioAssembly().GetType("NAudio.Wave.WaveCallbackInfo");
            _waveOut = Activator.CreateInstance(typeWaveOut, new object[] { typeWaveCallbackInfo.GetMethod("FunctionCallback").Invoke(null, null) });

            _waveOut.DeviceNumber = deviceId;

            // A stream left at its end is rewound, so Play starts over instead of stopping at
            // once.
            if (_workingInstructionStream.Position == _workingInstructionStream.Length) { _workingInstructionStream.Position=(0); }

            _waveOut.DesiredLatency = 2000;

            // Connect the waveProvider to the waveOut
            if (IsSameWaveFormat(GetWorkingInstructionWaveFormat(), GetNativeWaveFormat()))
            {
                // Left null when no conversion is needed, so later code can tell which stream
                // feeds the output.
                _workingInstructionPlaybackStream = null;
                _waveOut.Init(GetWorkingInstructionWaveStream());
            }
            else
            {
                // Need to stream convert between Working Instruction format and playback device sound format
                Type waveFormatConversionStreamType = GetNAudioAssembly().GetType("NAudio.Wave.WaveFormatConversionStream");
                _workingInstructionPlaybackStream = Activator.CreateInstance(waveFormatConversionStreamType, new object[] { GetNativeWaveFormat(), GetWorkingInstructionWaveStream() } );

                // Position is scaled by the ratio of byte rates so playback resumes at the same
                // time offset in the converted stream. Example: 88200 bytes at 44100 bytes/s in
                // the source, with the device at 176400 bytes/s, gives 352800. The ratio is
                // computed in floating point, so any part of a second is kept.
                _workingInstructionPlaybackStream.Position = (long)((double)_workingInstructionStream.Position / GetWorkingInstructionWaveFormat().AverageBytesPerSecond * GetNativeWaveFormat().AverageBytesPerSecond);
                _waveOut.Init(_workingInstructionPlaybackStream);
            }

            EventInfo playbackStoppedEvent = typeWaveOut.GetEvent("PlaybackStopped");
            // The handler is looked up with NonPublic included, so it is found even when private.
            MethodInfo playbackStoppedHandler = this.GetType().GetMethod("WaveOut_PlaybackStopped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Delegate playbackStoppedDelegate = Delegate.CreateDelegate(playbackStoppedEvent.EventHandlerType, this, playbackStoppedHandler);
            playbackStoppedEvent.AddEventHandler(_waveOut, playbackStoppedDelegate);

            // The state is set before Play so the controls already show playback when the device
            // starts.
            _workingInstructionState = WorkingInstructionsGuiState.WIGS_Playing;
            UpdateWorkingInstructionGUIState();
            _waveOut.Play();
        }

        #endregion
    }
}
