/*
 * Runs a MicrophoneCalibrator inside a modal window and reports the outcome as a
 * MicrophoneCalibrationResult. The constructor subscribes to the calibrator's finished and error
 * events, binds the calibrator as DataContext and sets the result to None. PerformCalibration
 * blocks in ShowDialog and then returns Result, which the button handlers and the auto-close timer
 * set before they close the window. The calibrator's Stage decides which buttons act. A finish
 * that is neither Succeeded nor FinishedSkipped switches the window into an error mode, where
 * Start closes it; when _timerRunning is set, a timer also closes it after two seconds with
 * ImpedanceOutOfRange.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using PELVOVAN.Reporting.MicrophoneCalibration;
using PELVOVAN.Reporting.Visuals.Wpf.Converters;

namespace PELVOVAN.Reporting.Controls.Wpf
{
    // Inside PELVOVAN the name would find the public PELVOVAN.MicrophoneCalibrationResult first.
    using MicrophoneCalibrationResult = PELVOVAN.Reporting.MicrophoneCalibration.MicrophoneCalibrationResult;

    public partial class MicrophoneCalibrationWizard : Window, IMicrophoneSetupUI
    {
		/// <summary>
		/// _showError is set by a failed finish and turns the Start button into a close button.
		/// </summary>
		private bool _showError, _timerRunning;
		private MicrophoneCalibrationResult _CalibrationResult;
		private MicrophoneCalibrator _calibrator;
		private DispatcherTimer _timer;

		public MicrophoneCalibrationWizard(MicrophoneCalibrator calibrator)
        {
            this.InitializeComponent();

            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                this.Icon = Application.Current.MainWindow.Icon;
            }

            this._calibrator = calibrator;
			// Finished events are moved to the window's dispatcher before any control is touched;
			// error events only update the calibrator.
			this._calibrator.CalibrationFinished += this.CalibrationFinished;
			this._calibrator.CalibrationError += this.CalibrationError;
            this.DataContext = this._calibrator;

            // Makes the process main window the owner of this dialog. Any failure is swallowed,
            // and the dialog is then shown without an owner.
            try
            {
                using (Process thisProc = Process.GetCurrentProcess())
                {
                    WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
                    windowInteropHelper.Owner = thisProc.MainWindowHandle;
                }
            }
            catch
            {
            }

			// Mouse.OverrideCursor applies to the whole application. It is switched to Wait while
			// calibrating and back to Arrow when the calibration finishes.
			Mouse.OverrideCursor = Cursors.Arrow;
			// the start button gets the focus
			this._buttonStart.Focus();

			// Result stays None until a handler or the timer sets another value.
			this.SetResult(MicrophoneCalibrationResult.None);
        }

		public MicrophoneCalibrationResult Result => this._CalibrationResult;

		private void SetResult(MicrophoneCalibrationResult result)
		{
			this._CalibrationResult = result;
		}

		public MicrophoneCalibrationResult PerformCalibration()
        {
            // With _timerRunning set, calibration starts before the window is shown, without the
            // Start button and without checking CanCalibrationStart.
            if (this._timerRunning)
            {
                this._calibrator.StartCalibration();

                // we are calibrating here
                Mouse.OverrideCursor = Cursors.Wait;
				this._gainController.IsEnabled = false;
				this._connectButton.IsEnabled = false;
            }

            // blocking call
            this.ShowDialog();

            // Read only after ShowDialog has returned, so it holds whatever the closing path set.
            return this.Result;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
			// In error mode Start closes the dialog. A Canceled or ConnectionError result is kept;
			// any other result becomes ImpedanceOutOfRange. For example, after Abort has set
			// Canceled, the result stays Canceled.
			if (this._showError)
			{
				// close this wizard
				this.DialogResult = true;

				if (this.Result != MicrophoneCalibrationResult.Canceled && this.Result != MicrophoneCalibrationResult.ConnectionError)
				{
					this.SetResult(MicrophoneCalibrationResult.ImpedanceOutOfRange);
				}

				this.Close();
				return;
			}

            // Clears any earlier result and locks the gain controller and connect button until
            // CalibrationHasFinished re-enables them.
            if (this._calibrator.CanCalibrationStart)
            {
				this.SetResult(MicrophoneCalibrationResult.None);
				this._calibrator.StartCalibration();

                // we are calibrating here
                Mouse.OverrideCursor = Cursors.Wait;
                this._gainController.IsEnabled = false;
	            this._connectButton.IsEnabled = false;
            }
        }

        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
			// Abort acts only in stages 0 and 1 or in error mode. It records Canceled but leaves
			// the window open.
			if (this._calibrator.Stage == 0 || this._calibrator.Stage == 1 || this._showError)
			{
				this.SetResult(MicrophoneCalibrationResult.Canceled);
				this._calibrator.AbortCalibration();
			}
		}

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
			// Cancel acts only in stage -1 or 2 and closes with DialogResult false; in any other
			// stage the click does nothing.
			if (this._calibrator.Stage == -1 || this._calibrator.Stage == 2)
			{
				this.SetResult(MicrophoneCalibrationResult.Closed);
				this.DialogResult = false;
				this.Close();
			}
        }

        private void CalibrationFinished(object sender, CalibrationFinishedEventArgs e)
        {
            // Invoke runs the handler synchronously on the UI thread, so the raising thread waits
            // until the controls are updated.
            this.Dispatcher.Invoke(new Action(() => this.CalibrationHasFinished(e)));
        }

        private void CalibrationHasFinished(CalibrationFinishedEventArgs eventArgs)
        {
            // input not allowed
            Mouse.OverrideCursor = Cursors.Arrow;
            this._gainController.IsEnabled = true;
	        this._connectButton.IsEnabled = true;

            // Stage 2 keeps the window open with Cancel enabled and Abort disabled, so the outcome
            // stays visible.
            if (eventArgs.FinishState == CalibrationFinishStates.Succeeded || eventArgs.FinishState == CalibrationFinishStates.FinishedSkipped)
            {
                // some time to show the result
                this._calibrator.Stage = 2;
            }
            else
            {
                // calibration doesn't satisfy our needs
				this._buttonAbort.Visibility = Visibility.Collapsed;
				this._buttonCancel.Visibility = Visibility.Collapsed;
                this._buttonStart.Content = (string)this.TryFindResource(ReportingWPFTextIDs.GENERIC_closeString);
                this._showError = true;

                // recall start button
                this._buttonStart.Focus();

                if (this._timerRunning)
                {
                    // show some time
					this._timer = new DispatcherTimer();
					// The arguments are days, hours, minutes and seconds, giving a two-second
					// delay.
					this._timer.Interval = new TimeSpan(0, 0, 0, 2);
					this._timer.Tick += this.EventProcess;
					this._timer.Start();
                }
            }
        }

		private void EventProcess(object sender, EventArgs e)
		{
			// The timer is stopped and unhooked first so it fires only once. The IsLoaded check
			// skips closing if the window has already been unloaded.
			if (sender == this._timer)
			{
				// not again
				this._timer.Stop();
				this._timer.Tick -= this.EventProcess;
				this._timer = null;

				if (this.IsLoaded)
				{
					this.DialogResult = true;
					this.SetResult(MicrophoneCalibrationResult.ImpedanceOutOfRange);
					this.Close();
				}
			}
		}

		private void CalibrationError(object sender, CalibrationErrorEventArgs eventArgs)
		{
			// Moving to stage 2 leaves Cancel as the button that closes the window.
			this._calibrator.Error = eventArgs.Error;
			this._calibrator.Stage = 2;
		}

		private void ContinueButton_Click(object sender, RoutedEventArgs e)
		{
			// Acts only while the gain controller is visible, and records ManuallySet as the
			// result.
			if (this._gainController.IsVisible)
			{
				this.DialogResult = true;
				this.SetResult(MicrophoneCalibrationResult.ManuallySet);
				this.Close();
			}
		}
    }
}
