using System;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Internal
{
  /// <summary>
  /// Internal reporting control which allows to test the SDK
  /// </summary>
  internal class TestReportingControl : IReportingControl
  {
    #region fields
    /// <summary>
    /// Set by RequestUpdate and cleared after the next position-indicator item, so exactly one
    /// incoming length or position value is checked against the stored one instead of being stored.
    /// </summary>
    private bool _updateRequested;
    private long _audioPosition;
    private long _audioLength;

    /// <summary>
    /// Starts idle and is only changed by ReportingStateChanged; it is used solely in the warning
    /// text logged for disabled items.
    /// </summary>
    private ReportingStates _state = ReportingStates.SessionIdle;
    /// <summary>
    /// Rebuilt on every state change, so it holds only the items disabled by the most recent state.
    /// </summary>
    private System.Collections.Generic.HashSet<ReportingControlItemTypes> _disabledItems = new System.Collections.Generic.HashSet<ReportingControlItemTypes>();
    #endregion fields

    #region constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public TestReportingControl()
    {
    }
    #endregion

    #region events
    /// <see cref="ReportingFactory.StateChanged" />
    public event EventHandler<ReportingStateEventArgs> StateChanged;
    /// <see cref="ReportingFactory.AudioSignalLevel" />
    public event EventHandler<AudioLevelEventArgs> AudioSignalLevel;
    #endregion events

    #region event propagation

    /// <summary>
    /// This event is emitted when the state of a reporting control (for example, the state of the
    /// record button) changes. In this case, the application recognition state also changes (it
    /// can either be on or off), so all controls should be updated.
    /// </summary>
    event EventHandler<ReportingControlEventArgs> IReportingControl.ReportingControlEvent
    {
      add
      {
        _reportingControlEvent += value;
      }
      remove
      {
        _reportingControlEvent -= value;
      }
    }

    /// <summary>
    /// This event is emitted when the state of a reporting control (for example, the state of the
    /// record button) changes. In this case, the application recognition state also changes (it
    /// can either be on or off), so all controls should be updated.
    /// </summary>
    private event EventHandler<ReportingControlEventArgs> _reportingControlEvent;

    #endregion event propagation

    #region public properties

    /// <summary>
    /// Returns internal audio source position
    /// </summary>
    public long AudioPosition
    {
      get { return _audioPosition; }
    }

    /// <summary>
    /// Returns internal audio source length
    /// </summary>
    public long AudioLength
    {
      get { return _audioLength; }
    }

    #endregion properties

    #region helper methods
    /// <summary>
    /// Helper function for test control interface to allow user to timeout 
    /// when performing long running operations.  Cancels the operation and 
    /// throws a TimeoutException when the call hasn't completed.
    /// </summary>
    /// <param name="function">Function to execute, specify function timeout.</param>
    public static T Invoke<T>(Func<System.ComponentModel.CancelEventArgs, T> function, TimeSpan timeout)
    {
      // A zero or negative span would make the wait below meaningless, so it is rejected before
      // the function is started.
      if (timeout.TotalMilliseconds <= 0)
      {
        PELVOVANContainer.CurrentLog.Error("Cannot perform a synchronous operation with PELVOVAN.  Invalid timeout specified.");
        throw new System.ArgumentOutOfRangeException("The timeout value specified is invalid.");
      }

      System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs(false);

      // The delegate runs on a thread-pool thread while this thread waits; the shared
      // CancelEventArgs is the only channel for asking it to stop.
      IAsyncResult ar = function.BeginInvoke(args, null, null);

      WaitHandle waitHandle = ar.AsyncWaitHandle;
      // On timeout the function may still be running; Cancel is only a request that the function
      // must poll.
      if (!waitHandle.WaitOne(timeout))
      {
        args.Cancel = true;
        // Registers a one-shot wait that calls EndInvoke once the late call finishes, so the
        // asynchronous call is still completed and its resources released after this method has
        // already thrown.
        ThreadPool.UnsafeRegisterWaitForSingleObject(
                                                      waitHandle,
                                                      new WaitOrTimerCallback(delegate(Object state, bool timedOut)
                                                      {
                                                        try
                                                        {
                                                          function.EndInvoke(ar);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                          PELVOVANContainer.CurrentLog.Warn("The timed out operation ended with an exception : " + ex.Message);
                                                        }
                                                      }),
                                                      null,
                                                      -1,
                                                      true
                                                    );

        PELVOVANContainer.CurrentLog.Error("The operation timed out and was consequently cancelled.  Cancel request sent to PELVOVAN.");
        throw new TimeoutException();
      }

      // EndInvoke rethrows any exception raised inside the function on this thread.
      return function.EndInvoke(ar);
    }

    /// <summary>
    /// Helper function for test control interface to allow user to timeout 
    /// when performing long running operations.  Cancels the operation and 
    /// throws a TimeoutException when the call hasn't completed.
    /// </summary>
    /// <param name="action">Action to execute, specify time out.</param>
    public static void Invoke(Action<System.ComponentModel.CancelEventArgs> action, TimeSpan timeout)
    {
      // Wraps the action in a function returning a dummy value so the generic overload supplies
      // the timeout and cancel handling.
      Invoke(a => { action(a); return 0; }, timeout);
    }

    #endregion helper methods

    #region Interface implementations
    /// <summary>
    /// This event is emitted when the state of a reporting control (for example, the state of the
    /// record button) changes. In this case, the application recognition state also changes (it
    /// can either be on or off), so all controls should be updated.
    /// </summary>
    /// <param name="oldState">previous state</param>
    /// <param name="newState">new state</param>
    /// <param name="itemsToDisable">list of items which should be disabled</param>
    void IReportingControl.ReportingStateChanged(ReportingStates oldState, ReportingStates newState, System.Collections.Generic.List<ReportingControlItemTypes> itemsToDisable)
    {
      ReportingStateChanged(oldState, newState, itemsToDisable);
    }

    /// <summary>
    /// This event is generated by PELVOVAN when a reporting control value such as the
    /// position of the indicator should be updated.
    /// </summary>
    /// <param name="controlType">the type of control the item is assigned to</param>
    /// <param name="item">Key-value set with the item type and the value to set.</param>
    void IReportingControl.SetControlItemValue(ReportingControlItemTypes controlType, System.Collections.Generic.KeyValuePair<string, object> item)
    {
      SetControlItemValue(controlType, item);
    }
    #endregion Interface implementations

    #region public methods

    /// <summary>
    /// Presses record button
    /// </summary>
    public void Record()
    {
      PressButton(ReportingControlItemTypes.RecordButton);
    }

    /// <summary>
    /// Presses stop button
    /// </summary>
    public void Stop()
    {
      PressButton(ReportingControlItemTypes.StopButton);
    }

    /// <summary>
    /// Presses play button
    /// </summary>
    public void Play()
    {
      PressButton(ReportingControlItemTypes.PlayButton);
    }

    /// <summary>
    /// Presses fast forward button
    /// </summary>
    public void FastForward()
    {
      PressButton(ReportingControlItemTypes.FastForwardButton);
    }

    /// <summary>
    /// Presses rewind button
    /// </summary>
    public void Rewind()
    {
      PressButton(ReportingControlItemTypes.RewindButton);
    }

    /// <summary>
    /// Requests PELVOVAN to send an update for all reporting controls.
    /// </summary>
    public void RequestUpdate()
    {
      // With no subscriber nothing would answer the request, so the flag is left unset; otherwise
      // the next position value would be checked instead of stored.
      if (_reportingControlEvent != null)
      {
        // The flag must be set before raising the event, because the handler may reply
        // synchronously through SetControlItemValue.
        _updateRequested = true;
        OnReportingControlEvent(ReportingControlItemTypes.All, ReportingControlItemStates.RequestingUpdate);
      }
    }

    /// <summary>
    /// Raises reporting control event with state set to ToggleButtonPressed
    /// </summary>
    public void PressButton(ReportingControlItemTypes source)
    {
      OnReportingControlEvent(source, ReportingControlItemStates.ToggleButtonPressed);
    }

    /// <summary>
    /// Raises reporting control event with custom state
    /// </summary>
    /// <param name="source">State item type</param>
    /// <param name="value">value</param>
    public void RaiseReportingControlEvent(ReportingControlItemTypes source, Object value)
    {
      OnReportingControlEvent(source, value);
    }

    /// <summary>
    /// Sets the current position of the audio position indicator.  This interface will result in 
    /// setting the actual position of audio which will be played.
    /// </summary>
    /// <param name="position">New position of the audio to play</param>
    public void SetAudioPosition(long position)
    {
      OnReportingControlEvent(ReportingControlItemTypes.AudioPositionIndicator, position);
    }

    #endregion public methods

    #region protected methods
    /// <summary>
    /// This event is emitted when the state of a reporting control (for example, the state of the
    /// record button) changes. In this case, the application recognition state also changes (it
    /// can either be on or off), so all controls should be updated.
    /// </summary>
    /// <param name="oldState">previous state</param>
    /// <param name="newState">new state</param>
    /// <param name="itemsToDisable">list of items which should be disabled</param>
    protected virtual void ReportingStateChanged(ReportingStates oldState, ReportingStates newState, System.Collections.Generic.List<ReportingControlItemTypes> itemsToDisable)
    {
      _state = newState;
      // Clearing before adding means items left out of the new list become enabled again; a null
      // list would throw here after the state was already updated.
      _disabledItems.Clear();

      foreach (ReportingControlItemTypes it in itemsToDisable)
      {
        _disabledItems.Add(it);
      }

      if (StateChanged != null)
      {
        StateChanged(this, new ReportingStateEventArgs() { OldState = oldState, NewState = newState });
      }
    }

    /// <summary>
    /// This event is generated by PELVOVAN when a reporting control value such as the
    /// position of the indicator should be updated.
    /// </summary>
    /// <param name="controlType">the type of control the item is assigned to</param>
    /// <param name="item">Key-value set with the item type and the value to set.</param>
    protected virtual void SetControlItemValue(ReportingControlItemTypes controlType, System.Collections.Generic.KeyValuePair<string, Object> item)
    {
      if (controlType == ReportingControlItemTypes.AudioPositionIndicator)
      {
        // In check mode the incoming value is compared to the stored one and not stored; for
        // example a stored position of 4000 and an incoming 4200 fails the test.
        if (_updateRequested == true)
        {
          switch (item.Key)
          {
            case Constants.ReportingControlKeys.Length:
              // The cast assumes the value is boxed as a long; a boxed int would throw an
              // InvalidCastException.
              if ((long)item.Value != AudioLength)
              {
                PELVOVANContainer.CurrentLog.Error(String.Format("Test Reporting Control test failed : AudioLength is {0} and should be {1}", _audioLength, item.Value));
                throw new Exception(String.Format("Test Reporting Control test failed : AudioLength is {0} and should be {1}", _audioLength, item.Value));
              }

              break;

            case Constants.ReportingControlKeys.Position:
              if ((long)item.Value != AudioPosition)
              {
                PELVOVANContainer.CurrentLog.Error(String.Format("Test Reporting Control test failed : Position is {0} and should be {1}", _audioPosition, item.Value));
                // The in-memory log is dumped and cleared before throwing so the trace belongs to
                // this failure only.
                PELVOVANContainer.CurrentLog.Info("In memory log : " + PELVOVANContainer.InMemoryLog.Retrieve("Test Reporting Control"));
                PELVOVANContainer.InMemoryLog.Clear();
                // throw exception to crash the test
                throw new Exception(String.Format("Test Reporting Control test failed : Position is {0} and should be {1}", _audioPosition, item.Value));
              }

              break;
          }

          // Reached only when the value matched or the key was neither length nor position; any
          // such item ends check mode.
          _updateRequested = false;
          return;
        }

        // Keys other than length and position are ignored.
        switch (item.Key)
        {
          case Constants.ReportingControlKeys.Length:
            _audioLength = (long)item.Value;
            break;
          case Constants.ReportingControlKeys.Position:
            _audioPosition = (long)item.Value;
            break;
        }
      }
      else if (controlType == ReportingControlItemTypes.AudioLevelMeter && AudioSignalLevel != null)
      {
        // The level is assumed to be boxed as an int.
        AudioSignalLevel(this, new AudioLevelEventArgs() { AudioLevel = (int)item.Value });
      }
    }

    /// <summary>
    /// Raises control event
    /// </summary>
    /// <param name="source">State item type</param>
    /// <param name="value">value</param>
    protected virtual void OnReportingControlEvent(ReportingControlItemTypes source, object value)
    {
      if (_reportingControlEvent != null)
      {
        // Disabled items are still forwarded; pressing one only adds a warning to the log.
        if (_disabledItems.Contains(source))
        {
          PELVOVANContainer.CurrentLog.Warn(String.Format("Control with console mode : {0} type : {1} was changed to {2}", _state, source, value));
        }

        _reportingControlEvent(this, new ReportingControlEventArgs() { Source = source, Value = value });
      }
    }

    #endregion protected methods
  }
}
