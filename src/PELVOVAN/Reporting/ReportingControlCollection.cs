/*
 * Keeps the list of reporting controls that belong to one Reporting parent and links each control
 * to that parent. Add, Insert, Remove and RemoveAt each call
 * ReportingBootstrapper.ThreadSafetyManager.CheckConsistency first. They then change the list
 * under _threadSafetyObject and attach or detach the parent's _controls_ReportingControlEvent
 * handler, so that control events reach the parent. Add also pushes the parent's current reporting
 * state to the new control, together with the item types to disable, which the static
 * GetControlsToDisable derives from that state and the parent's ReportingMode. Failures inside the
 * lock are logged and rethrown unchanged.
 */
namespace PELVOVAN.Reporting
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    
    using PELVOVAN.Reporting.Interfaces;
    using PELVOVAN.Internal.Common;

    /// <summary>A thread-safe collection of reporting controls.</summary>
    public sealed class ReportingControlCollection
    {
        #region Fields

        /// <summary>The sync object</summary>
        private readonly object _threadSafetyObject = new object();

        /// <summary>The parent</summary>
        private readonly Reporting _parent;
        
        /// <summary>The _controls</summary>
        private readonly List<IReportingControl> _controls;

        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="ReportingControlCollection" /> class.</summary>
        /// <param name="parent">  The parent.</param>
        public ReportingControlCollection(Reporting parent)
        {
            // The parent's handler is attached to and detached from the controls, and Add reads
            // its CurrentState and ReportingMode.
            _parent = parent;
            _controls = new List<IReportingControl>();
        }

        #endregion

        #region Methods

        /// <summary>Adds the specified item.</summary>
        /// <param name="item">  The item.</param>
        /// <exception cref="PELVOVAN.Exceptions.PELVOVANNotAllowedException">Connection is not valid.</exception>
        public void Add(IReportingControl item)
        {
            // This runs before the try block, so an exception from the consistency check reaches
            // the caller without the error log below and before the lock is taken.
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            try
            {
                lock (_threadSafetyObject)
                {
                    _controls.Add(item);
                    // The current state is passed as both the previous and the new state, so the
                    // added control starts out matching the parent's present state.
                    var changedReportingState = _parent.CurrentState.Reporting;
                    // The state call runs inside the lock and through Timing.CallAndLogDuration,
                    // with the disable list computed for this state and the parent's
                    // ReportingMode; a control that takes long here holds up every other add and
                    // remove until it returns.
                    Timing.CallAndLogDuration(() => item.ReportingStateChanged(changedReportingState, changedReportingState, GetControlsToDisable(changedReportingState, _parent.ReportingMode)), $"Setting State to {changedReportingState} ({changedReportingState})");
                    // The handler is subscribed only after the initial state call, so an event the
                    // control raises during that call is not forwarded to the parent.
                    item.ReportingControlEvent += _parent._controls_ReportingControlEvent;
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("An error occured on adding control", ex);
                // A bare throw keeps the original stack trace, so callers see the same exception
                // after it has been logged.
                throw;
            }
        }

        /// <summary>Inserts an item at the specified index.</summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        /// <exception cref="PELVOVAN.Exceptions.PELVOVANNotAllowedException">Connection is not valid.</exception>
        public void Insert(int index, IReportingControl item)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            try
            {
                lock (_threadSafetyObject)
                {
                    // Unlike Add, this pushes no state to the inserted control; only the list
                    // position and the event link change. An index below zero or above Count makes
                    // List.Insert throw ArgumentOutOfRangeException, which is logged and rethrown.
                    _controls.Insert(index, item);
                    item.ReportingControlEvent += _parent._controls_ReportingControlEvent;
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("An error occured on adding control", ex);
                throw;
            }
        }

        /// <summary>Removes the specified item.</summary>
        /// <param name="item">  The item.</param>
        /// <returns></returns>
        /// <exception cref="PELVOVAN.Exceptions.PELVOVANNotAllowedException">Connection is not valid.</exception>
        public bool Remove(IReportingControl item)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            // A null item gets a warning and a false result instead of an exception, and it is
            // checked before the lock is taken.
            if (item == null)
            {
                PELVOVANContainer.CurrentLog.Warn("An error occured on removing control. Control is Null!!");
                return false;
            }
            try
            {
                lock (_threadSafetyObject)
                {
                    item.ReportingControlEvent -= _parent._controls_ReportingControlEvent;
                    // This returns List.Remove's result: false when the item is not in the list.
                    // For an item that is in the list twice, only the first occurrence is removed.
                    return _controls.Remove(item);
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("An error occured on removing control", ex);
                throw;
            }
        }

        /// <summary>Removes the item at the specified index.</summary>
        /// <param name="index">  The index.</param>
        /// <exception cref="PELVOVAN.Exceptions.PELVOVANNotAllowedException">Connection is not valid.</exception>
        public void RemoveAt(int index)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            try
            {
                lock (_threadSafetyObject)
                {
                    // The control is looked up and detached before RemoveAt, because afterwards
                    // the index no longer refers to it; an out-of-range index throws here, before
                    // anything has changed.
                    _controls[index].ReportingControlEvent -= _parent._controls_ReportingControlEvent;
                    _controls.RemoveAt(index);
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("An error occured on removing control", ex);
                throw;
            }
        }

        /// <summary>Gets the controls to disable.</summary>
        /// <param name="reportingState">  State of the reporting.</param>
        /// <param name="reportingMode">  The reporting mode.</param>
        /// <returns></returns>
        internal static List<ReportingControlItemTypes> GetControlsToDisable(ReportingStates reportingState, ReportingModes reportingMode)
        {
            // These ten items are disabled as a group by Initialized, Listening and every Session
            // state except SessionIdle; each of those cases copies the set and then adds or
            // removes single items.
            ReportingControlItemTypes[] globalDisabledItems =
            {
                ReportingControlItemTypes.HomeButton,
                ReportingControlItemTypes.RecordButton,
                ReportingControlItemTypes.PlayButton,
                ReportingControlItemTypes.RewindButton,
                ReportingControlItemTypes.FastForwardButton,
                ReportingControlItemTypes.ConfigureMicrophoneButton,
                ReportingControlItemTypes.SyncAudioToTextButton,
                ReportingControlItemTypes.SyncTextToAudioButton,
                ReportingControlItemTypes.ReportingGroupPicker,
                ReportingControlItemTypes.CutFromToButton
            };
            // The list is built in two passes: mode-specific items first, then state-specific
            // items appended. Nothing removes duplicates, so an item can appear twice; for
            // example, Correction with SessionIdle lists ReportingGroupPicker twice.
            var returnValue = new List<ReportingControlItemTypes>();
            // A mode other than the four listed adds nothing in this pass.
            switch (reportingMode)
            {
                case ReportingModes.Correction:
                    returnValue.Add(ReportingControlItemTypes.RecordButton);
                    returnValue.Add(ReportingControlItemTypes.ReportingGroupPicker);
                    returnValue.Add(ReportingControlItemTypes.ConfigureMicrophoneButton);
                    returnValue.Add(ReportingControlItemTypes.CutFromToButton);
                    break;
                case ReportingModes.DigitalDictation:
                    returnValue.Add(ReportingControlItemTypes.SyncAudioToTextButton);
                    returnValue.Add(ReportingControlItemTypes.SyncTextToAudioButton);
                    break;
                case ReportingModes.FrontendRecognition:
                    returnValue.Add(ReportingControlItemTypes.CutFromToButton);
                    break;
                case ReportingModes.FrontendRecognitionRemote:
                    returnValue.Add(ReportingControlItemTypes.CutFromToButton);
                    break;
            }
            // A state with no case here leaves only the mode items; when neither the mode nor the
            // state has a case, the result is empty.
            switch (reportingState)
            {
                case ReportingStates.SessionIdle:
                    returnValue.Add(ReportingControlItemTypes.ReportingGroupPicker);
                    break;
                // LoggedOn and Ready disable the playback, sync, position and cut items. For
                // example, Ready with DigitalDictation yields two sync items from the mode pass,
                // the eight here, plus RecordButton and StopButton: twelve entries.
                case ReportingStates.LoggedOn:
                case ReportingStates.Ready:
                    returnValue.Add(ReportingControlItemTypes.HomeButton);
                    returnValue.Add(ReportingControlItemTypes.PlayButton);
                    returnValue.Add(ReportingControlItemTypes.RewindButton);
                    returnValue.Add(ReportingControlItemTypes.FastForwardButton);
                    returnValue.Add(ReportingControlItemTypes.SyncAudioToTextButton);
                    returnValue.Add(ReportingControlItemTypes.SyncTextToAudioButton);
                    returnValue.Add(ReportingControlItemTypes.AudioPositionIndicator);
                    returnValue.Add(ReportingControlItemTypes.CutFromToButton);
                    // Only the two front-end recognition modes keep RecordButton and StopButton
                    // enabled in these states.
                    switch (reportingMode)
                    {
                        case ReportingModes.FrontendRecognition:
                        case ReportingModes.FrontendRecognitionRemote:
                            break;
                        default:
                            returnValue.Add(ReportingControlItemTypes.RecordButton);
                            returnValue.Add(ReportingControlItemTypes.StopButton);
                            break;
                    }
                    break;
                // Initialized disables the whole group plus StopButton and AudioPositionIndicator.
                case ReportingStates.Initialized:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Add(ReportingControlItemTypes.StopButton);
                    returnValue.Add(ReportingControlItemTypes.AudioPositionIndicator);
                    break;
                // The group is added, then List.Remove takes out the first matching entry so the
                // button for the running action stays usable. For example, SessionPlaying with
                // DigitalDictation gives 2 + 10 - 1 = 11 entries, with no PlayButton.
                case ReportingStates.SessionPlaying:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Remove(ReportingControlItemTypes.PlayButton);
                    break;
                case ReportingStates.Listening:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Remove(ReportingControlItemTypes.RecordButton);
                    break;
                case ReportingStates.SessionRecording:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Remove(ReportingControlItemTypes.RecordButton);
                    break;
                // SessionStopping re-enables nothing and additionally disables StopButton.
                case ReportingStates.SessionStopping:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Add(ReportingControlItemTypes.StopButton);
                    break;
                case ReportingStates.SessionWinding:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Remove(ReportingControlItemTypes.FastForwardButton);
                    break;
                case ReportingStates.SessionRewinding:
                    returnValue.AddRange(globalDisabledItems);
                    returnValue.Remove(ReportingControlItemTypes.RewindButton);
                    break;
            }
            return returnValue;
        }

        /// <summary>Clears this instance.</summary>
        internal void Clear()
        {
            // Takes the same lock as the mutators but does not call CheckConsistency.
            lock (_threadSafetyObject)
            {
                _controls.Clear();
            }
        }

        /// <summary>Gets the enumerator.</summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // As an iterator, this body runs only on the first MoveNext, so the consistency check
            // happens when enumeration starts, not when GetEnumerator is called.
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            // The live list is walked without the lock; an Add, Insert or Remove during a foreach
            // makes the List<T> enumerator throw InvalidOperationException.
            foreach (var reportingControl in _controls)
            {
                yield return reportingControl;
            }
        }

        #endregion

        #region Properties

        /// <summary>Gets the count.</summary>
        public int Count => _controls.Count;

        #endregion
    }
}
