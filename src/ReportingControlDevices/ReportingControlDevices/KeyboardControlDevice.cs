/*
 * Turns function-key presses in the application's main window into reporting control events, as
 * though transport buttons had been pressed. The constructor binds F1 to F5 to routed commands on
 * the main window. Each command handler builds an event argument carrying a button source and a
 * pressed state, and one shared raise method delivers it to subscribers. If a subscriber rejects a
 * press with an invalid-state error while a session is stopping, the press is stored in a single
 * field and replayed later by ReportingStateChanged once the session reaches idle. Connection
 * failures and other errors are traced and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;


namespace ReportingControlDevices
{
    public class KeyboardControlDevice : IReportingControl
    {
        /// <summary>
        /// The commands are static, so every instance binds the same command objects.
        /// </summary>
        private static readonly RoutedCommand recordingCommand = new RoutedCommand();
        private static readonly RoutedCommand stopCommand = new RoutedCommand();
        private static readonly RoutedCommand playCommand = new RoutedCommand();
        private static readonly RoutedCommand forwardCommand = new RoutedCommand();
        private static readonly RoutedCommand rewindCommand = new RoutedCommand();
        /// <summary>
        /// Holds at most one press deferred while a session stops, so a later deferred press
        /// overwrites an earlier one. It is set in RaiseReportingControlEvent and cleared once
        /// queued in ReportingStateChanged.
        /// </summary>
        private ReportingControlEventArgs _delayedEvent;

        /// <summary>
        /// Needs Application.Current and its MainWindow to be set before construction, because
        /// BindGesture adds its bindings to that window.
        /// </summary>
        public KeyboardControlDevice()
        {
            BindGesture(Key.F1, recordingCommand, CommandRecording);
            BindGesture(Key.F2, stopCommand, CommandStop);
            BindGesture(Key.F3, playCommand, CommandPlay);
            BindGesture(Key.F4, rewindCommand, CommandRewind);
            BindGesture(Key.F5, forwardCommand, CommandForward);
        }

        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        /// <summary>
        /// Both bindings are needed: the input binding maps the bare key gesture to the command,
        /// and the command binding maps that command to the handler that raises the event.
        /// </summary>
        public void BindGesture(Key key, ICommand command, ExecutedRoutedEventHandler executedCommand)
        {
            KeyGesture keyGesture = new KeyGesture(key);
            InputBinding inputBinding = new InputBinding(command, keyGesture);
            Application.Current.MainWindow.InputBindings.Add(inputBinding);
            CommandBinding commandBinding = new CommandBinding(command, executedCommand);
            Application.Current.MainWindow.CommandBindings.Add(commandBinding);
        }

        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, object> value) { } // no need to implement

        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState, List<ReportingControlItemTypes> controlsToDisable)
        {
            // The held-back press is replayed only on the step from SessionStopping to SessionIdle; any other
            // change keeps it waiting.
            if (_delayedEvent == null || newState != ReportingStates.SessionIdle || oldState != ReportingStates.SessionStopping)
                return;
            
            // The replay is queued on the current thread's dispatcher rather than raised inline,
            // so subscribers get the press only after this state-change call returns. The args are
            // passed as a parameter, so clearing the field afterwards does not affect the queued
            // call.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action<ReportingControlEventArgs>(delayedEvent =>
                {
                    try
                    {
                        // An invalid-state error from the replay is swallowed here, so a replayed
                        // press is never deferred a second time.
                        this.ReportingControlEvent(this, delayedEvent);
                    }
                    catch (PELVOVANInvalidStateException)
                    {
                    }
                    catch (PELVOVANRemoteConnectionException rrcex)
                    {
                        string message = "Cannot connect to FER server: " + rrcex.Message;
                        Trace.WriteLine(message);
                        MessageBox.Show(message);
                    }
                    catch (Exception ex)
                    {
                        string message = "An unexpected error occurred: " + ex.Message;
                        Trace.WriteLine(message);
                        MessageBox.Show(message);
                    }
                }),
                _delayedEvent);
            _delayedEvent = null;
        }

        private void CommandRecording(object sender, ExecutedRoutedEventArgs e)
        {
            this.RaiseReportingControlEvent(new ReportingControlEventArgs()
            {
                Source = ReportingControlItemTypes.RecordButton,
                Value = ReportingControlItemStates.ToggleButtonPressed
            });
        }

        private void CommandStop(object sender, ExecutedRoutedEventArgs e)
        {
            this.RaiseReportingControlEvent(new ReportingControlEventArgs()
            {
                Source = ReportingControlItemTypes.StopButton,
                Value = ReportingControlItemStates.ToggleButtonPressed
            });
        }

        private void CommandPlay(object sender, ExecutedRoutedEventArgs e)
        {
            this.RaiseReportingControlEvent(new ReportingControlEventArgs()
            {
                Source = ReportingControlItemTypes.PlayButton,
                Value = ReportingControlItemStates.ToggleButtonPressed
            });
        }

        private void CommandForward(object sender, ExecutedRoutedEventArgs e)
        {
            this.RaiseReportingControlEvent(new ReportingControlEventArgs()
            {
                Source = ReportingControlItemTypes.FastForwardButton,
                Value = ReportingControlItemStates.ToggleButtonPressed
            });
        }

        private void CommandRewind(object sender, ExecutedRoutedEventArgs e)
        {
            this.RaiseReportingControlEvent(new ReportingControlEventArgs()
            {
                Source = ReportingControlItemTypes.RewindButton,
                Value = ReportingControlItemStates.ToggleButtonPressed
            });
        }

        /// <summary>
        /// Every key handler funnels through here, so all presses share the same deferral and error
        /// handling.
        /// </summary>
        private void RaiseReportingControlEvent(ReportingControlEventArgs reportingControlEventArgs)
        {
            try
            {
                this.ReportingControlEvent(this, reportingControlEventArgs);
            }
            catch (PELVOVANInvalidStateException isex)
            {
                // Only a rejection during SessionStopping is kept for replay. For example,
                // pressing F3 while stopping stores the Play press, which is raised once the state
                // goes from SessionStopping to SessionIdle. In any other state the press is
                // dropped with a trace.
                if (isex.State == ReportingStates.SessionStopping)
                {
                    _delayedEvent = reportingControlEventArgs;
                }
                else
                {
                    Trace.WriteLine("Button event has been ignored because of invalid state.");
                }
            }
            catch (PELVOVANRemoteConnectionException rrcex)
            {
                // Connection failures and any other exception are traced and shown in a modal
                // message box, and the press is then dropped without retry.
                string message = "Cannot connect to FER server: " + rrcex.Message;
                Trace.WriteLine(message);
                MessageBox.Show(message);
            }
            catch (Exception ex)
            {
                string message = "An unexpected error occurred: " + ex.Message;
                Trace.WriteLine(message);
                MessageBox.Show(message);
            }
        }
    }
}
