using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using ReportingControlDevices;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Reporting.Controls.Wpf;
using PELVOVAN.Samples.ReportingDemo.Properties;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// This sample is a C# demonstration program that shows how to use PELVOVAN.Reporting for dictation retrieval and how to use PELVOVAN.Reporting.Controls.Wpf to embed a player in a GUI.
    /// </summary>
    public partial class MainWindow : IDisposable
    {
        #region Dispose (Public and Protected Methods)
        /// <summary>
        /// Release all allocated resources. We need to release resources in a specific order, 
        /// so can't use generic disposing pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Calling Dispose more than once does nothing: this flag is set only after every
            // member below has been released and nulled.
            if (!_disposed)
            {
                // Each member is set to null after disposal so that a later call cannot dispose it
                // again.
                if (_speechMike != null)
                {
                    _speechMike.Dispose();
                    _speechMike = null;
                }
                // Release player first - stop event could happen in player dispose.
                if (_waveIn != null)
                {
                    _waveIn.Dispose();
                    _waveIn = null;
                }
                if (_waveOut != null)
                {
                    _waveOut.Dispose();
                    _waveOut = null;
                }
                if (_workingInstructionPlaybackStream != null)
                {
                    _workingInstructionPlaybackStream.Dispose();
                    _workingInstructionPlaybackStream = null;
                }

                // Release stream
                if (_workingInstructionStream != null)
                {
                    _workingInstructionStream.Dispose();
                    _workingInstructionStream = null;
                }

                if (_workingInstructionRecordingStream != null)
                {
                    _workingInstructionRecordingStream.Dispose();
                    _workingInstructionRecordingStream = null;
                }

                if (_conversionStream != null)
                {
                    _conversionStream.Dispose();
                    _conversionStream = null;
                }
                if (_sourceWaveStream != null)
                {
                    _sourceWaveStream.Dispose();
                    _sourceWaveStream = null;
                }
                if (_waveInBufferStream != null)
                {
                    _waveInBufferStream.Dispose();
                    _waveInBufferStream = null;
                }
                if (_olympus != null)
                {
                    _olympus.Dispose();
                    _olympus = null;
                }
                _disposed = true;
            }
        }
        #endregion

        #region State change listener
        /// <summary>
        /// We listen for change of the reporting state. When post processing has finished and intermediate saving is enabled,
        /// the current speech document is retrieved and saved to the configured folder.
        /// NOTE: PropertyChanged event is invoked from state processing thread (worker thread). 
        /// Do not invoke UI methods directly in this method - use dispatcher instead (Danger! code reentrancy, second thread can modify the objects)
        /// </summary>
        protected void CurrentState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the "Reporting" property matters here, and only once it reaches
            // SessionIdle (post processing done); every other state change is ignored.
            if (e.PropertyName.Equals("Reporting") && (_reporting.CurrentState.Reporting == ReportingStates.SessionIdle))
            {
                if (Settings.Default.IntermediateSDSaveEnabled)
                {
                    try
                    {
                        Stopwatch swWatcher = new Stopwatch();
                        swWatcher.Start();
                        // This runs on the state processing thread, so the document is retrieved
                        // and saved on that thread rather than on the UI thread.
                        SpeechDocument document = _reporting.RetrieveDocument(true);
                        swWatcher.Stop();
                        HelperDebugPrint(String.Format("Retrieve SD: {0} ms", swWatcher.ElapsedMilliseconds));
                        swWatcher.Reset();

                        // The configured save folder is created on demand, so the first save into
                        // a new folder does not fail.
                        if (!Directory.Exists(Settings.Default.IntermediateSDSaveFolder))
                            Directory.CreateDirectory(Settings.Default.IntermediateSDSaveFolder);

                        swWatcher.Start();
                        document.Save(Path.Combine(Settings.Default.IntermediateSDSaveFolder,
                                                   document.Info.DocumentID + String.Format("_{0:yyyy-MM-dd@HH.mm.ss.fff}.sd", DateTime.Now)));
                        swWatcher.Stop();
                        HelperDebugPrint(String.Format("Save SD: {0} ms", swWatcher.ElapsedMilliseconds));
                    }
                    catch (Exception ex)
                    {
                        // Any retrieval, folder or save failure is shown to the user instead of
                        // escaping to the worker thread that raised the event.
                        MessageBox.Show("Error: " + ex.Message);
                    }
                }
            }
        }
        #endregion

        #region Methods


        private static void HelperDebugPrint(String stringMessage)
        {
        }


        /// <summary>
        /// WindowProc method.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wparam"></param>
        /// <param name="lparam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        static IntPtr WindowProc(
        IntPtr hwnd,
        int msg,
        IntPtr wparam,
        IntPtr lparam,
        ref bool handled)
        {
            // WM_GETMINMAXINFO is the only message handled; the window's own handling of all
            // others is left in place because handled stays false for them.
            const int wmGetMinMaxInfo = 0x0024;
            switch (msg)
            {
                case wmGetMinMaxInfo:
                    WmGetMinMaxInfo(hwnd, lparam);
                    handled = true;
                    break;
                default:
                    break;
            }

            // The return value is zero for every message.
            return (IntPtr)0;
        }

        /// <summary>
        /// WmGetMinMaxInfo method.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lparam"></param>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lparam)
        {
            // The structure is copied out of the native buffer here, edited, and then written back
            // at the end; changes to the copy alone would have no effect.
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lparam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            const int monitorDefaultToNearest = 0x00000002;
            // With the nearest-monitor flag this returns the monitor closest to the window even
            // when the window is off-screen; a zero handle leaves the system defaults untouched.
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, monitorDefaultToNearest);

            if (monitor != IntPtr.Zero)
            {
                var monitorInfo = new MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.RcWork;
                RECT rcMonitorArea = monitorInfo.RcMonitor;
                // The maximized position is relative to the monitor's origin, so it is the offset
                // of the work area, e.g. a taskbar 40 px tall at the top gives Y = 40.
                mmi.PTMaxPosition.X = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                mmi.PTMaxPosition.Y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                // The maximized size is the work area size, e.g. 1920x1080 minus a 40 px taskbar
                // gives 1920x1040, so a maximized window does not cover the taskbar.
                mmi.PTMaxSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                mmi.PTMaxSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
            }

            Marshal.StructureToPtr(mmi, lparam, true);
        }

        #endregion
    }
}
