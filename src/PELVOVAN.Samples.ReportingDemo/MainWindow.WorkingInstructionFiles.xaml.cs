/*
 * Handles loading, opening and saving recorded working instructions, with all audio work done
 * through NAudio types reached by reflection so the program runs without a compile-time reference
 * to them. The audio lives in the shared _workingInstructionStream, and
 * _workingInstructionStreamEmpty decides whether replacing it needs the user's confirmation.
 * Opening a wave file copies its bytes into a new stream, first converting them to the working
 * format when the formats differ. Each command ends by setting the GUI state and calling
 * UpdateWorkingInstructionGUIState.
 */
using System;
using Microsoft.Win32;
using Emit=System.Reflection.Emit;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN;
using System.IO;
using System.Reflection;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Multiplies before dividing so integer division keeps millisecond precision; at 32000
        /// bytes per second, position 48000 gives 48000000 / 32000 = 1500 ms.
        /// </summary>
        long GetWorkingInstructionPositionMs()
        {
            return _workingInstructionStream.Position * 1000 / GetWorkingInstructionWaveFormat().AverageBytesPerSecond;
        }

        /// <summary>
        /// Rounds 32768 down to a whole number of blocks so reads end on complete sample frames;
        /// with BlockAlign 6, 32768 % 6 = 2, giving 32766.
        /// </summary>
        int GetGoodBufferSize()
        {
            // Get a natural buffer length
            return 32768 - ( 32768 % GetWorkingInstructionWaveFormat().BlockAlign);            
        }

        #region Instantiate Native WaveFormat

        dynamic GetNativeWaveFormat()
        {
            return GetPCMWaveFormat();
        }

        /// <summary>
        /// Created once and cached in _waveFormatPcm, with constructor arguments 16000 and 1; the
        /// result is dynamic because the type is known only at run time.
        /// </summary>
        dynamic GetPCMWaveFormat()
        {
            if (_waveFormatPcm == null)
            {
                Type t = GetNAudioAssembly().GetType("NAudio.Wave.WaveFormat");
                _waveFormatPcm = Activator.CreateInstance(t, new object[]{16000, 1});
            }
            return _waveFormatPcm;
        }
        #endregion

        /// <summary>
        /// Any load failure is swallowed and null is returned; since null is not cached as a
        /// result, the next call tries loading again.
        /// </summary>
        Assembly GetNAudioAssembly()
        {
            if (_naudioDll == null)
            {
                try { _naudioDll = Assembly.LoadFrom(NAudioAssemblyName); }
                catch { _naudioDll = null; }
            }
            return _naudioDll;
        }

        #region Implementation of working instructions

        private void NewWorkingInstruction(object sender, ExecutedRoutedEventArgs e)
        {
           Assembly NAudioDLL = GetNAudioAssembly();
           if (NAudioDLL == null) MessageBox.Show("NAudio.dll could not be loaded. If you want to use working-instructions, please copy NAudio.dll to the bin folder.");
           else {
              // Confirmation is asked only when the stream holds audio; answering No leaves the
              // current instruction untouched.
              if (!_workingInstructionStreamEmpty)
              {
                  if (MessageBox.Show("The current working instruction will be lost. Do you want to continue?", "New working instruction", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                      return;
              }

              // A fresh stream marked empty means the next New or Open will not prompt.
              _workingInstructionStream = new MemoryStream();
              _workingInstructionStreamEmpty = true;

              _workingInstructionState = WorkingInstructionsGuiState.WIGS_Initialized;
              UpdateWorkingInstructionGUIState();
           }
        }

        private void OpenWorkingInstruction(object sender, ExecutedRoutedEventArgs e)
        {
            Assembly NAudioDLL = GetNAudioAssembly();
            if (NAudioDLL == null) MessageBox.Show("NAudio.dll could not be loaded. If you want to use working-instructions, please copy NAudio.dll to the bin folder.");
            else
            {
                if (!_workingInstructionStreamEmpty)
                {
                    if (MessageBox.Show("The current working instruction will be lost. Do you want to continue?", "Open working instruction", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        return;
                }

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Wave file|*.wav";
                dialog.Title = "Open working instruction";
                bool? result = dialog.ShowDialog();
                // A cancelled dialog returns false, so nothing below runs and the state stays as
                // it was.
                if (result == true && dialog.FileName != String.Empty)
                {
                    Type t = NAudioDLL.GetType("NAudio.Wave.WaveFileReader");
                    using (dynamic WaveReader = Activator.CreateInstance(t, new object[] { dialog.FileName }))
                    {
                        // Matching formats allow a raw byte copy; otherwise the audio goes through
                        // a conversion stream.
                        if (IsSameWaveFormat(WaveReader.WaveFormat, GetWorkingInstructionWaveFormat()))
                        {
                            byte[] buffer = new byte[GetGoodBufferSize()];
                            int bytesRead;
                            _workingInstructionStream = new MemoryStream();
                            while ((bytesRead = WaveReader.Read(buffer, 0, buffer.Length))> 0) {
                                _workingInstructionStream.Write(buffer,0,bytesRead);
                             }
                        }
                        else
                        {
                            Type t2 = NAudioDLL.GetType("NAudio.Wave.WaveFormatConversionStream");
                            // The conversion stream reads from WaveReader and yields audio in the
                            // working format; both are disposed by their using blocks.
                            using (dynamic WaveOutReader = Activator.CreateInstance(t2, GetWorkingInstructionWaveFormat(), WaveReader))
                            {
                                byte[] buffer = new byte[GetGoodBufferSize()];
                                int bytesRead;
                                {
                                    _workingInstructionStream = new MemoryStream();
                                    while ((bytesRead = WaveOutReader.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        _workingInstructionStream.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }
                        }
                    }
                    // Marked non-empty so a later New or Open asks before discarding this audio.
                    _workingInstructionState = WorkingInstructionsGuiState.WIGS_Initialized;
                    _workingInstructionStreamEmpty = false;
                    UpdateWorkingInstructionGUIState();
                }
            }
        }

        private void SaveWorkingInstruction(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Wave file|*.wav";
            dialog.Title = "Save working instruction";
            dialog.ShowDialog();
            // The dialog result is not checked; a cancelled dialog leaves FileName empty, which
            // skips saving.
            if (dialog.FileName != String.Empty)
            {
                // Rewinds the shared stream so the whole recording is written, not just what
                // follows the last read or write.
                _workingInstructionStream.Position = 0;
                Type t = GetNAudioAssembly().GetType("NAudio.Wave.WaveFileWriter");
                // CreateWaveFile is static, so it is invoked with a null target.
                System.Reflection.MethodInfo CreateWaveFile=t.GetMethod("CreateWaveFile");
                CreateWaveFile.Invoke(null, new Object[] { dialog.FileName, GetWorkingInstructionWaveStream() });
            }

            // Runs whether or not a file was saved.
            UpdateWorkingInstructionGUIState();
        }

        #endregion
    }

}
