/*
 * Base class for the reporting modes. It owns at most one Session at a time in SessionObject and
 * relays that session's audio, state, problem and command events to its own public events. It also
 * turns reporting-control button events into calls on the session. A subclass creates the session,
 * and SetCurrentUser fills Metadata with the author. InitSession then subscribes the relay
 * handlers, applies playback options, initializes the session with that Metadata and installs the
 * record start and stop sounds. CloseSession undoes these steps and disposes the session, and both
 * Dispose and the finalizer route through it. Many virtual members throw a not-allowed or
 * internal-error exception here, so a mode enables a feature by overriding it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.AudioStreams;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.ReportingInternal;
using PELVOVAN.ReportingInternal.Exceptions;
using PELVOVAN.ReportingInternal.Interfaces;
using PELVOVAN.Reporting.Exceptions;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;
using UserGender = PELVOVAN.CentralRepository.UserGender;

namespace PELVOVAN.Reporting
{
	/// <summary>
	/// ReportingInternal provides the base class for the reporting feature implementations.
	/// </summary>
	abstract class ReportingInternal : IDisposable
	{
		#region Implements IDisposable

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose suppresses finalization. It
		/// still closes the session, then reports this instance as not disposed.
		/// </summary>
		~ReportingInternal()
		{
			Dispose(false);
			PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
		}

		/// <summary>
		/// Set at the end of Dispose(bool), so a second Dispose or a later finalizer pass returns
		/// at once without closing again.
		/// </summary>
		bool _disposed;

		public void Dispose() {
			Dispose(true);
			// Dispose(true) has already closed the session, so suppressing finalization keeps the
			// finalizer from closing it again and from reporting the object as undisposed.
			GC.SuppressFinalize(this);
		}

		#endregion Implements IDisposable

		#region Fields

		/// <summary>
		/// Virtual-key code passed to GetKeyState when the record button is pressed, to find out
		/// whether the left mouse button is held down.
		/// </summary>
		const int VirtualKeyLeftButton = 1;

		/// <summary>
		/// Manifest resource names read by ReadEmbeddedSound the first time SetAudioFeedback runs.
		/// </summary>
		const string RecordStartSoundResource = "PELVOVAN.Reporting.Resources.RecordStart.wav";
		const string RecordStopSoundResource = "PELVOVAN.Reporting.Resources.RecordStop.wav";

		/// <summary>
		/// Built-in record sounds, loaded lazily and kept for the object's lifetime so later
		/// SetAudioFeedback calls reuse them.
		/// </summary>
		byte[] _defaultRecordStartSound;
		byte[] _defaultRecordStopSound;

		#endregion Fields

		#region Events

		public event EventHandler<Internal.Core.CommandEventArgs> Command;

		public event EventHandler RecognitionFromFileFinished;

		public event EventHandler<Internal.Core.ProblemEventArgs> ProblemOccurred;

		public event EventHandler<SessionStateEventArgs> StateChanged;

		public event EventHandler<RecognizerConnectionStateChangedEventArgs> RemoteConnectionStateChanged;

		public event EventHandler<SetControlItemValueEventArgs> SetControlItemValue;

		/// <summary>
		/// A Func rather than an EventHandler, because the subscriber returns whether the group
		/// switch succeeded; the picker handler resets the picker when it gets false. With several
		/// subscribers, a multicast Func yields only the last one's result.
		/// </summary>
		public event Func<string, bool> ReportingGroupChanged;

		#endregion Events

		#region Protected members

		internal abstract void SwitchCurrentReportingGroup(string reportingGroupName);

		internal abstract void SetReportingGroup(string reportingGroupName);

		/// <summary>
		/// OpenDocument calls this before passing the document to the session, so an override can
		/// reject a document that does not fit its session type.
		/// </summary>
		protected abstract void CheckDocumentForSessionTypeConsistency(SpeechDocumentCore document);

		#endregion Protected members

		#region Constructors

		/// <summary>
		/// Initializes an instance of the ReportingInternal class.
		/// </summary>
		/// <param name="sc">Sound control for audio playback and recording</param>
		internal ReportingInternal(SoundControl sc) {
			// A playback device is required because CreateSoundPlayer resolves the output device
			// from SoundControl.PlaybackDevice.
			if (sc == null || sc.PlaybackDevice == null) {
				throw new PELVOVANInternalErrorException("Suitable playback device is required");
			}

			// Created here so SetCurrentUser can fill in the author before any session exists;
			// InitSession later hands this same object to Session.Initialize.
			Metadata = new RecognitionContextMetadata();

			SoundControl = sc;
			UILanguage = UILanguages.en_US;
		}

		#endregion Constructors

		#region Properties

		public UILanguages UILanguage { get; set; }

		public bool SwitchingSession { get; protected set; }

		internal bool OmitCredentialCheck { get; set; }

		/// <summary>
		/// The base throws; only modes that support grammars override this.
		/// </summary>
		internal virtual IReportingGrammarCollection GrammarRepository {
			get {
				throw new PELVOVANNotAllowedException("Grammars are not supported in the current reporting mode.", NotAllowedReasons.WrongMode);
			}
		}

		internal virtual bool IsRecognitionTopicActive {
			get { return false; }
		}

		/// <summary>
		/// Reported in whole milliseconds through RoundTimeSpanToLong, so 1234.6 ms becomes 1235.
		/// Throws a SessionStateException unless IsSessionOpen is true.
		/// </summary>
		internal long AudioPosition {
			get {
				if (!IsSessionOpen()) {
					throw new SessionStateException("The audio position is only available while a session is open.", SessionObject.State);
				}
				return RoundTimeSpanToLong(SessionObject.AudioPosition);
			}
		}

		internal long AudioLength {
			get {
				if (!IsSessionOpen()) {
					throw new SessionStateException("The audio length is only available while a session is open.", SessionObject.State);
				}
				return RoundTimeSpanToLong(SessionObject.AudioLength);
			}
		}

		internal Internal.Core.PlaybackOptions PlaybackOptions { get; set; }

		/// <summary>
		/// True only while a session is open and its document holds at least one time-stamped word;
		/// a null list and an empty list both give false.
		/// </summary>
		internal bool CanSynchronizeAudioWithText {
			get {
				return IsSessionOpen()
					&& SessionObject.SpeechDocument.WordListWithTimeStamps != null
					&& SessionObject.SpeechDocument.WordListWithTimeStamps.Count > 0;
			}
		}

		/// <summary>
		/// Each concrete mode must override this. The record-button and RequestingUpdate paths of
		/// the control handler read it, and the base throws.
		/// </summary>
		internal virtual ReportingModes ReportingMode {
			get {
				throw new PELVOVANInternalErrorException("The reporting mode is not defined for this session type.");
			}
		}

		internal User CurrentUser { get; private set; }

		internal UIElementController UiElementController { get; set; }

		internal IReportingTextBlockCollection TextBlockRepository { get; set; }

		internal SoundControl SoundControl { get; private set; }

		protected Session SessionObject { get; set; }

		protected RecognitionContextMetadata Metadata { get; set; }

		protected ReportingGroup CurrentReportingGroup { get; set; }

		#endregion Properties

		#region Session handling

		internal virtual User AuthenticateUser(string logonName, string password) {
			// Exceptions from the library's own hierarchy are rethrown unchanged. Any other
			// exception is wrapped as an internal error, and any result other than Authenticated
			// becomes a logon exception. SessionObject must already exist.
			User user = null;
			AuthenticationResult result = AuthenticationResult.InvalidPassword;
			try {
				result = SessionObject.AuthenticateUser(logonName, password, out user);
			}
			catch (PELVOVANExceptionBase) {
				throw;
			}
			catch (Exception e) {
				throw new PELVOVANInternalErrorException("User authentication failed.", e, true);
			}

			// Any result other than Authenticated raises a logon exception that carries the
			// result, so a user is only returned on success.
			if (result != AuthenticationResult.Authenticated) {
				throw new PELVOVANInternalUserLogonException(logonName, result);
			}
			return user;
		}

		internal virtual void SetCurrentUser(User user) {
			// A null user resets every author field to its empty value: empty name,
			// NotInitializedId, Guid.Empty and NotSet. CurrentUser then becomes null, so
			// IsUserLoggedOn returns false.
			if (user != null) {
				Metadata.AuthorName = user.LogonName;
				Metadata.AuthorId = user.Id;
				Metadata.AuthorGuid = user.Guid;
				Metadata.AuthorGender = user.Gender;
			}
			else {
				Metadata.AuthorName = string.Empty;
				Metadata.AuthorId = UniqueObject<long>.NotInitializedId;
				Metadata.AuthorGuid = Guid.Empty;
				Metadata.AuthorGender = UserGender.NotSet;
			}
			CurrentUser = user;
		}

		/// <summary>
		/// Sets the sounds played when recording starts and stops. Null selects the built-in sound, an empty array disables the sound.
		/// </summary>
		internal void SetAudioFeedback(byte[] recordStartSound, byte[] recordStopSound) {
			// Both built-in sounds are loaded on the first call, even when the caller supplies its
			// own sounds.
			if (_defaultRecordStartSound == null) {
				_defaultRecordStartSound = ReadEmbeddedSound(RecordStartSoundResource);
			}
			if (_defaultRecordStopSound == null) {
				_defaultRecordStopSound = ReadEmbeddedSound(RecordStopSoundResource);
			}

			if (recordStartSound == null) {
				recordStartSound = _defaultRecordStartSound;
			}
			if (recordStopSound == null) {
				recordStopSound = _defaultRecordStopSound;
			}

			// Any existing player is disposed before it is replaced, so each call leaves at most
			// one player per sound. An empty array leaves the slot null, which turns that sound
			// off. SessionObject must be non-null; InitSession calls this only after initializing
			// it.
			if (SessionObject.RecordStartSoundPlayer != null) {
				SessionObject.RecordStartSoundPlayer.Dispose();
				SessionObject.RecordStartSoundPlayer = null;
			}
			if (recordStartSound.Length > 0) {
				SessionObject.RecordStartSoundPlayer = CreateSoundPlayer(recordStartSound);
			}

			if (SessionObject.RecordStopSoundPlayer != null) {
				SessionObject.RecordStopSoundPlayer.Dispose();
				SessionObject.RecordStopSoundPlayer = null;
			}
			if (recordStopSound.Length > 0) {
				SessionObject.RecordStopSoundPlayer = CreateSoundPlayer(recordStopSound);
			}
		}

		internal bool IsUserLoggedOn() {
			return CurrentUser != null;
		}

		internal bool IsSessionOpen() {
			// Open means a session exists and is in any state other than Ready, NotInitialized or
			// Closed. A freshly initialized, Ready session therefore counts as not open, and
			// AudioPosition and AudioLength throw for it.
			return SessionObject != null
				&& SessionObject.State != SessionStates.Ready
				&& SessionObject.State != SessionStates.NotInitialized
				&& SessionObject.State != SessionStates.Closed;
		}

		internal bool IsSessionLocked() {
			return SessionObject != null && SessionObject.IsSessionLocked;
		}

		/// <summary>
		/// The base refuses the switch; only modes that can take audio from a file override this.
		/// </summary>
		internal virtual void SwitchAudioInputFile(string fileName, InputDeviceType inputDeviceType) {
			throw new PELVOVANNotAllowedException(string.Format("Switching the audio input to file {0} ({1}) is not supported in the current reporting mode.", fileName, inputDeviceType), NotAllowedReasons.WrongMode);
		}

		internal void SwitchPlaybackDevice(Internal.Core.AudioDevice device) {
			// Only the device's name and description are passed; SoundControl selects the device
			// by them.
			SoundControl.SetPlaybackDevice(device.Name, device.Description);
		}

		internal SRLanguage GetCurrentReportingLanguage() {
			if (CurrentReportingGroup == null) {
				return SRLanguage.Undefined;
			}
			return CurrentReportingGroup.Language;
		}

		internal string GetCurrentReportingGroupName() {
			if (CurrentReportingGroup == null) {
				return string.Empty;
			}
			return CurrentReportingGroup.Name;
		}

		internal void ShowDeviceTraining() {
			// Checks run in this order. A file audio source only logs and returns without error.
			// Next an input device must be set, and CurrentUser must be non-null with a non-empty
			// Guid. Any existing session must be Idle or Ready, and a correction session is
			// refused.
			if (SoundControl.IsFileAudioSource) {
				PELVOVANContainer.CurrentLog.Info("Audio source is a file, skipping device training.");
				return;
			}
			if (!SoundControl.IsAudioInputSet) {
				throw new PELVOVANInternalErrorException("Audio input device not set.");
			}
			if (CurrentUser.Guid == Guid.Empty) {
				throw new PELVOVANInternalErrorException("Device training requires a logged on user.");
			}
			if (SessionObject != null && SessionObject.State != SessionStates.Idle && SessionObject.State != SessionStates.Ready) {
				throw new SessionStateException("Device training is only allowed while the session is idle.", SessionObject.State);
			}
			if (SessionObject is CorrectionSession) {
				throw new PELVOVANNotAllowedException("Device training is not supported in correction mode.", NotAllowedReasons.WrongMode);
			}

			MicrophoneSetup setup = new MicrophoneSetup(CurrentUser);
			try {
				// A NotSupportedException is logged as an error and rethrown. Any other exception
				// is logged at info level and swallowed, so the caller sees a normal return.
				setup.RunCalibrationWizard(UILanguage, OmitCredentialCheck);
			}
			catch (NotSupportedException e) {
				PELVOVANContainer.CurrentLog.Error(e.Message);
				throw;
			}
			catch (Exception e) {
				PELVOVANContainer.CurrentLog.Info(e.Message);
			}
		}

		internal virtual void InitSession() {
			// SetCurrentUser must have been called with a user with a logon name, and the subclass
			// must have created SessionObject, before this runs.
			if (string.IsNullOrEmpty(CurrentUser.LogonName)) {
				throw new PELVOVANInternalErrorException("A session requires a logged on user.");
			}
			if (SessionObject == null) {
				throw new PELVOVANInternalErrorException("Session object not created.");
			}

			// Subscribed before Initialize, so state changes raised during initialization already
			// reach StateChanged. CloseSession removes each of these handlers.
			SessionObject.AudioLengthChanged += SessionAudioLengthChanged;
			SessionObject.AudioPositionChanged += SessionAudioPositionChanged;
			SessionObject.PlaybackAudioLevelChanged += SessionAudioLevelChanged;
			SessionObject.SessionStateChanged += SessionStateChanged;
			SessionObject.ProblemOccurred += SessionProblemOccurred;

			if (PlaybackOptions != null) {
				// The backspace interval is truncated to whole milliseconds; 1.5 s becomes 1500.
				// The PropertyChanged subscription pushes later option changes through
				// PlaybackOptions_PropertyChanged.
				SessionObject.SetPlaybackOptions(PlaybackOptions.PlaybackSpeed, (ulong)PlaybackOptions.AudioBackspaceInterval.TotalMilliseconds, PlaybackOptions.SynchronizeWithTextCursor);
				PlaybackOptions.PropertyChanged += PlaybackOptions_PropertyChanged;
			}

			// Initialize receives the author details that SetCurrentUser wrote into Metadata.
			SessionObject.Initialize(Metadata);
			if (UiElementController != null) {
				UiElementController.AttachToSession(SessionObject);
			}
			// Runs after Initialize because the players are stored on the session. Null for both
			// arguments installs the built-in sounds.
			SetAudioFeedback(null, null);
		}

		internal void SetDictationState(bool active) {
			SessionObject.SetDictationState(active);
		}

		internal virtual void NewDocument(byte[] content = null, string name = null) {
			// The message names the concrete session type, so SessionObject must be non-null even
			// on this refusal path.
			throw new PELVOVANNotAllowedException(string.Format("Creating a new document is not supported by {0}.", SessionObject.GetType()), NotAllowedReasons.WrongMode);
		}

		internal virtual void OpenDocument(SpeechDocumentCore document, InternalBindUIDelegate<object> bindUiElement) {
			// The binding delegate is set before the session opens the document, so the controller
			// already holds it while the document loads.
			if (UiElementController != null) {
				UiElementController.BindUiElement = bindUiElement;
			}
			CheckDocumentForSessionTypeConsistency(document);
			SessionObject.OpenDocument(document, "OpenDocument");
		}

		internal SpeechDocumentCore RetrieveDocument(bool includeAudio = true) {
			if (SessionObject == null) {
				throw new PELVOVANInternalErrorException("No session is open.");
			}
			// Requires a session but not an open one. includeAudio defaults to true, so audio is
			// saved with the document unless the caller opts out.
			return SessionObject.SaveDocument(includeAudio);
		}

		internal void Abort() {
			// Unlike CloseDocument, this also tears down the session. With no session, only the
			// cleanup in CloseSession runs.
			if (SessionObject != null) {
				SessionObject.Abort();
			}
			CloseSession();
		}

		internal void CloseDocument() {
			// The session's Abort drops the document and leaves the session open and Ready.
			if (SessionObject != null) {
				SessionObject.Abort();
			}
		}

		internal virtual void CloseSession() {
			// Order matters. The repository is cleared, handlers are removed, the UI controller
			// releases the session, Unload runs for initialized sessions, and the session is
			// disposed and set to null. A second call only clears TextBlockRepository.
			TextBlockRepository = null;
			if (SessionObject != null) {
				SessionObject.AudioLengthChanged -= SessionAudioLengthChanged;
				SessionObject.AudioPositionChanged -= SessionAudioPositionChanged;
				SessionObject.PlaybackAudioLevelChanged -= SessionAudioLevelChanged;
				SessionObject.SessionStateChanged -= SessionStateChanged;
				SessionObject.ProblemOccurred -= SessionProblemOccurred;
				if (PlaybackOptions != null) {
					PlaybackOptions.PropertyChanged -= PlaybackOptions_PropertyChanged;
				}

				if (UiElementController != null) {
					UiElementController.ReleaseSession();
				}

				// A session that never left NotInitialized skips Unload and is only disposed.
				if (SessionObject.State != SessionStates.NotInitialized) {
					SessionObject.SessionStateChanged -= SessionStateChanged;
					SessionObject.Unload();
				}

				SessionObject.Dispose();
				SessionObject = null;
			}
		}

		#endregion Session handling

		#region Text blocks

		internal void SetUpTextBlocks(string shorthand) {
			// Brings the repository in line with the blocks for the metadata language and
			// shorthand. For example, a repository holding {A,B} and a fresh list {B,C} ends with
			// A removed, C added and B kept. Activation is then set to {B,C}.
			if (TextBlockRepository == null) {
				throw new PELVOVANNotAllowedException("Text blocks are not supported in the current reporting mode.", NotAllowedReasons.WrongMode);
			}

			List<TextBlockWithContent> textBlocks = GetTextBlocks(Metadata.Language, shorthand);

			// Remove the text blocks that are no longer available
			List<Guid> obsoleteTextBlocks = TextBlockRepository.Content.Select(command => command.Guid).ToList();
			// Obsolete blocks are matched by Guid; the add step below checks for an existing entry
			// by Id instead.
			obsoleteTextBlocks.RemoveAll(guid => textBlocks.Exists(textBlock => textBlock.TextBlock.Guid == guid));
			TextBlockRepository.Remove(obsoleteTextBlocks);

			// Add the new ones
			foreach (TextBlockWithContent textBlock in textBlocks) {
				// A new list is built from the spoken forms, so the repository gets its own list
				// rather than the text block's collection.
				List<string> spokenForms = new List<string>(textBlock.TextBlock.SpokenForms);
				if (!TextBlockRepository.Content.Exists(command => command.Id.Equals(textBlock.TextBlock.Id))) {
					TextBlockRepository.Add(textBlock.TextBlock.Name, spokenForms, textBlock.Content, textBlock.TextBlock.Guid, textBlock.TextBlock.Id);
				}
			}

			List<Guid> activeTextBlocks = textBlocks.Select(textBlock => textBlock.TextBlock.Guid).ToList();
			// Activation is set to exactly the Guids just loaded, with null as the second
			// argument.
			TextBlockRepository.ChangeActivation(activeTextBlocks, null);

			RecognizerSession recSession = SessionObject as RecognizerSession;
			// Only recognizer sessions rebuild their text-block grammar rule; other session types
			// only get the repository update.
			if (recSession != null) {
				recSession.UpdateTextBlockGrammarRule();
			}
		}

		internal void InsertTextBlock(byte[] content) {
			SessionObject.InsertTextBlock(content);
		}

		internal void InsertTextBlock(byte[] content, int position) {
			// The integer position is mapped through the document's GetTextPosition and set as the
			// caret, so the content is inserted there.
			SessionObject.SpeechDocument.TextCaretPosition.TextPosition = SessionObject.SpeechDocument.GetTextPosition(position);
			InsertTextBlock(content);
		}

		internal void InsertTextBlock(string name) {
			string textBlockName;
			// An unknown name yields null content, which becomes a
			// PELVOVANTextBlockNotFoundException naming the requested block.
			byte[] content = TextBlockRepository.GetTextBlockContent(name, out textBlockName);
			if (content == null) {
				throw new PELVOVANTextBlockNotFoundException(name);
			}
			InsertTextBlock(content);
		}

		internal void InsertTextBlock(string name, int position) {
			string textBlockName;
			// Looks up the block by name and inserts it through the byte overload at the given
			// position.
			byte[] content = TextBlockRepository.GetTextBlockContent(name, out textBlockName);
			InsertTextBlock(content, position);
		}

		#endregion Text blocks

		#region Recognition

		internal virtual void EmulateSpeechRecognition(string text) {
			throw new PELVOVANNotAllowedException(string.Format("Emulating the recognition of '{0}' is not supported in the current reporting mode.", text), NotAllowedReasons.WrongMode);
		}

		internal virtual ISet<string> ListUnknownWords() {
			throw new PELVOVANNotAllowedException("Listing unknown words is not supported in the current reporting mode.", NotAllowedReasons.WrongMode);
		}

		#endregion Recognition

		#region Reporting controls

		internal void _controls_ReportingControlEvent(object sender, PELVOVAN.ReportingInternal.ReportingControlEventArgs e) {
			// The group picker is handled first and never touches the session. A subscriber is
			// asked only when the name really differs; if it returns false, the picker is set back
			// to the previous name, or to an empty string when no group is set.
			if (e.Source == ReportingControlItemTypes.ReportingGroupPicker) {
				string newReportingGroup = e.Value as string;
				string currentReportingGroup = CurrentReportingGroup != null ? CurrentReportingGroup.Name : string.Empty;
				if (ReportingGroupChanged != null && newReportingGroup != currentReportingGroup) {
					bool changed = ReportingGroupChanged(newReportingGroup);
					if (!changed) {
						// Reset the picker to the current reporting group
						SetControlItemValue(this, new SetControlItemValueEventArgs {
							ReportingControlItemType = ReportingControlItemTypes.ReportingGroupPicker,
							KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.SetValue, currentReportingGroup)
						});
					}
				}
				return;
			}

			SessionStates state;
			try {
				// The state is read once up front, so the error log can report it and field
				// navigation gets the state as it was before the action. A failure here is logged
				// and rethrown.
				state = SessionObject.State;
			}
			catch (Exception ex) {
				PELVOVANContainer.CurrentLog.Error(string.Format("Failed to read the session state while handling control {0} with value {1}.", e.Source, e.Value), ex);
				throw;
			}

			try {
				ReportingControlItemStatus status;
				switch (e.Source) {
				case ReportingControlItemTypes.RecordButton:
					// The record button does nothing in correction mode. On press, recording is
					// refused while dictation is active and the focused UI element is inactive. It
					// is also refused while the left mouse button is down and this process owns
					// the foreground window. On release, the session stops.
					if (ReportingMode != ReportingModes.Correction) {
						status = (ReportingControlItemStatus)e.Value;
						if (status == ReportingControlItemStatus.ToggleButtonPressed) {
							bool inactiveElementFocused = SessionObject.IsDictationActive
								&& UiElementController != null
								&& UiElementController.FocusedUiElement != null
								&& !UiElementController.FocusedUiElement.IsActive;
							if (inactiveElementFocused) {
								throw new PELVOVANNotAllowedException("The current dictation position is not valid.", NotAllowedReasons.WrongUsage);
							}

							short leftButtonState = NativeMethods.GetKeyState(VirtualKeyLeftButton);
							bool isWow64Process = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
							// The mask tested against the GetKeyState result depends on whether a
							// 32-bit process runs on a 64-bit system.
							int pressedMask = isWow64Process ? 0x100 : 0x80;
							if ((leftButtonState & pressedMask) != 0 && IsForegroundWindowOfCurrentProcess()) {
								throw new PELVOVANNotAllowedException("Recording cannot be started while the left mouse button is pressed.", NotAllowedReasons.WrongMode);
							}
							Record();
						}
						else if (status == ReportingControlItemStatus.ToggleButtonReleased) {
							SessionObject.Stop();
						}
					}
					break;
				case ReportingControlItemTypes.PlayButton:
					status = (ReportingControlItemStatus)e.Value;
					if (status == ReportingControlItemStatus.ToggleButtonPressed) {
						try {
							SessionObject.Play();
							// When Play did not leave the session Listening, StateChanged is
							// raised with the current state as both old and new, so listeners see
							// the unchanged state again.
							if (SessionObject.State != SessionStates.Listening && StateChanged != null) {
								StateChanged(this, new SessionStateEventArgs {
									NewState = SessionObject.State,
									OldState = SessionObject.State
								});
							}
						}
						catch (PELVOVANInvalidDictationPositionException) {
							// An invalid dictation position from Play, FastForward or Rewind is
							// reported as a not-allowed WrongUsage error.
							throw new PELVOVANNotAllowedException("The current dictation position is not valid.", NotAllowedReasons.WrongUsage);
						}
					}
					else if (status == ReportingControlItemStatus.ToggleButtonReleased) {
						SessionObject.Stop();
					}
					break;
				case ReportingControlItemTypes.StopButton:
					// The level meter is set to zero before the session stops.
					if (SetControlItemValue != null) {
						SetControlItemValue(this, new SetControlItemValueEventArgs {
							ReportingControlItemType = ReportingControlItemTypes.AudioLevelMeter,
							KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Level, 0)
						});
					}
					SessionObject.Stop();
					break;
				case ReportingControlItemTypes.FastForwardButton:
					try {
						SessionObject.FastForward();
					}
					catch (PELVOVANInvalidDictationPositionException) {
						throw new PELVOVANNotAllowedException("The current dictation position is not valid.", NotAllowedReasons.WrongUsage);
					}
					break;
				case ReportingControlItemTypes.RewindButton:
					try {
						SessionObject.Rewind();
					}
					catch (PELVOVANInvalidDictationPositionException) {
						throw new PELVOVANNotAllowedException("The current dictation position is not valid.", NotAllowedReasons.WrongUsage);
					}
					break;
				case ReportingControlItemTypes.AudioPositionIndicator:
					// Value must be a boxed long in milliseconds, or the cast throws; 1500 becomes
					// a 1.5 s position.
					long position = (long)e.Value;
					SessionObject.AdjustToNewAudioPosition(TimeSpan.FromMilliseconds(position));
					break;
				case ReportingControlItemTypes.SyncAudioToTextButton:
					SessionObject.SyncSoundToText();
					break;
				case ReportingControlItemTypes.SyncTextToAudioButton:
					SessionObject.SyncTextToSound();
					break;
				case ReportingControlItemTypes.ConfigureMicrophoneButton:
					ShowDeviceTraining();
					break;
				case ReportingControlItemTypes.CutFromToButton:
					// Value must be a Range; its Start and End go straight to the session's
					// CutFromTo.
					Range range = (Range)e.Value;
					SessionObject.CutFromTo(range.Start, range.End);
					break;
				case ReportingControlItemTypes.NextFieldButton:
					// Field navigation receives the state captured before the switch, not the
					// state after any change this handler made.
					GoToNextField(state);
					break;
				case ReportingControlItemTypes.PrevFieldButton:
					GoToPreviousField(state);
					break;
				case ReportingControlItemTypes.All:
					// A full refresh re-announces the state, zeroes the level meter and sends the
					// current position and length. Those two properties throw when no session is
					// open; the outer catch logs that and rethrows.
					if ((ReportingControlItemStatus)e.Value == ReportingControlItemStatus.RequestingUpdate) {
						if (StateChanged != null) {
							StateChanged(this, new SessionStateEventArgs {
								NewState = SessionObject.State,
								OldState = SessionObject.State
							});
						}
						if (SetControlItemValue != null) {
							SetControlItemValue(this, new SetControlItemValueEventArgs {
								ReportingControlItemType = ReportingControlItemTypes.AudioLevelMeter,
								KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Level, 0)
							});
							SetControlItemValue(this, new SetControlItemValueEventArgs {
								ReportingControlItemType = ReportingControlItemTypes.AudioPositionIndicator,
								KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Position, AudioPosition)
							});
							SetControlItemValue(this, new SetControlItemValueEventArgs {
								ReportingControlItemType = ReportingControlItemTypes.AudioPositionIndicator,
								KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Length, AudioLength)
							});
						}
					}
					break;
				}
			}
			catch (Exception ex) {
				// The log records the control, its value (or the text "null") and the pre-read
				// state. The bare throw keeps the original stack trace.
				PELVOVANContainer.CurrentLog.Error(string.Format("Failed to handle control {0} with value {1} in session state {2}.", e.Source, e.Value != null ? e.Value.ToString() : "null", state), ex);
				throw;
			}
		}

		internal void CutFromTo(long start, long end) {
			SessionObject.CutFromTo(start, end);
		}

		/// <summary>
		/// A no-op in the base; modes override it when they have content to dump.
		/// </summary>
		internal virtual void DumpContent() {
		}

		#endregion Reporting controls

		#region internal properties and methods

		/// <summary>
		/// Provides a name/reportingTextBlock dictionary including all reportingTextBlocks of the indicated reportingGroup.
		/// </summary>
		protected virtual List<TextBlockWithContent> GetTextBlocks(SRLanguage reportingGroup, string shorthand) {
			// Reads the local data cache. Callers pass Metadata.Language as the first argument.
			return AppDataAccess.LocalDataCache.GetTextBlocks(reportingGroup, shorthand);
		}

		protected void UpdateReportingGroupInfo(ReportingGroupCollection reportingGroupInfo) {
			// Nothing happens without a subscriber. Otherwise an Items message with a null value
			// is sent, then one AddItem per non-null group in collection order; null entries are
			// logged and skipped. Finally the current group, if any, is selected.
			if (SetControlItemValue != null) { 
				//Update reporting group list
				SetControlItemValue(this, new SetControlItemValueEventArgs {
					ReportingControlItemType = ReportingControlItemTypes.ReportingGroupPicker,
					KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Items, null)
				});
				if (reportingGroupInfo != null) {
					foreach (ReportingGroup rg in reportingGroupInfo) {
						if (rg == null) {
							PELVOVANContainer.CurrentLog.Error("Failed to update reporting group. Reporting group is null.");
						}
						if (rg != null) { 
							SetControlItemValue(this, new SetControlItemValueEventArgs { 
								ReportingControlItemType = ReportingControlItemTypes.ReportingGroupPicker, 
								KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.AddItem, rg.Name)
							});
						}
					}
				}
				// Set current reporting group
				if (CurrentReportingGroup != null) {
					SetControlItemValue(this, new SetControlItemValueEventArgs { 
						ReportingControlItemType = ReportingControlItemTypes.ReportingGroupPicker, 
						KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.SetValue, CurrentReportingGroup.Name)
					});
				}
			}
		}

		protected void SetTextBlockRepository(IReportingTextBlockCollection trepos) {
			TextBlockRepository = trepos;
		}

		protected virtual void Record() {
			// The base refuses to record; a mode that can record overrides this, and the record
			// button reaches it through the control handler.
			throw new PELVOVANNotAllowedException("Recording is only supported in RecognizerSession state " + "or when the session is closed.", NotAllowedReasons.WrongMode);
		}

		protected void SessionStateChanged(object sender, SessionStateEventArgs e) {
			// The original sender is kept when forwarding. The named global wait handles are then
			// signalled for the matching state transitions.
			if (StateChanged != null) {
				StateChanged(sender, e);
			}

			//Handle for DtAppSync tool to allow it to tell when the API is ready for another dictation to start
			ReleaseAppSynchScreenEvents(e);
		}

		/// <summary>
		/// Method to pass the recognizer statistics to the session.
		/// </summary>
		/// <param name="sender">The underlying session object</param>
		/// <param name="evt">Additional information regarding the session event</param>
		protected void SessionAudioLengthChanged(object sender, AudioLengthEventArgs evt) {
			// When a synchronization context exists, the update is posted and the length is
			// rounded to whole milliseconds when the callback runs. Without a context, the
			// subscriber is called directly on the raising thread.
			AudioLengthEventArgs argsCopy = evt;
			if (SetControlItemValue != null) {
				var ctx = new ExtendedSendOrPostCallback {
					StackInfo = "reporting session audio length changed",
					TimeStamp = DateTime.UtcNow,
					Method = delegate (object dummy) { 
						// Checked again when the posted callback runs, because the subscriber may
						// have detached since posting.
						if (SetControlItemValue != null) {
							long length = RoundTimeSpanToLong(argsCopy.AudioLength);
							PELVOVANContainer.CurrentLog.Info(string.Format("{0}: Setting the audio position indicator to #{1}.", this, length));
							SetControlItemValue(this, new SetControlItemValueEventArgs {
							ReportingControlItemType = ReportingControlItemTypes.AudioPositionIndicator,
							KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Length, length)});
						}
				}};
				if (PELVOVANContainer.ReportingSynchronizationContext != null) {
					PELVOVANContainer.ReportingSynchronizationContextPost(ctx);
				} 
				else {
					SetControlItemValue(this, new SetControlItemValueEventArgs {
						ReportingControlItemType = ReportingControlItemTypes.AudioPositionIndicator,
						KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Length, argsCopy.AudioLength)});
				}
			}
		}

		protected void SessionAudioPositionChanged(object sender, AudioPositionEventArgs evt) {
			if (SetControlItemValue != null) {
				// Rounded before posting, so the posted value is the position at the time of the
				// event. Without a context, the same callback runs at once on the raising thread.
				long position = RoundTimeSpanToLong(evt.AudioPosition);
				// forward the event to the ReportingControlAdapter
				ExtendedSendOrPostCallback ctx = new ExtendedSendOrPostCallback {
					StackInfo = "reporting session audio position changed",
					TimeStamp = DateTime.UtcNow,
					Method = delegate (object dummy) {
						if (SetControlItemValue != null) {
							SetControlItemValue(this, new SetControlItemValueEventArgs {
								ReportingControlItemType = ReportingControlItemTypes.AudioPositionIndicator,
								KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Position, position)});
							PELVOVANContainer.InMemoryLog.Log("sessionAudioPositionEvent", "setting play position "+ position);
						}
					}
				};
				if (PELVOVANContainer.ReportingSynchronizationContext != null) { 
					PELVOVANContainer.ReportingSynchronizationContextPost(ctx);
				} else {
					ctx.Method(null);
				}
			}
		}

		protected void SessionAudioLevelChanged(object sender, AudioLevelEventArgs evt) {
			if (SetControlItemValue != null) {
				// forward the event to the ReportingControlAdapter
				SetControlItemValueEventArgs eventArgsCopy = new SetControlItemValueEventArgs(){
					ReportingControlItemType = ReportingControlItemTypes.AudioLevelMeter,
					KeyValue = new KeyValuePair<string, object>(Constants.ReportingControlKeys.Level, evt.AudioLevel)
				};
				ExtendedSendOrPostCallback ctx = new ExtendedSendOrPostCallback {
					StackInfo = "reporting session audio level changed",
					TimeStamp = DateTime.UtcNow,
					Method = (object dummy) => { 
						if (SetControlItemValue != null) {
							SetControlItemValue(this, eventArgsCopy); 
						}
					}
				};
				if (PELVOVANContainer.ReportingSynchronizationContext != null) { 
					PELVOVANContainer.ReportingSynchronizationContextPost(ctx);
				} 
				else {
					PELVOVANContainer.CurrentLog.Warn("ReportingSynchronizationContext not initialized.");
				}
			}
		}

		protected void SessionRecognitionFromFileFinished(object sender, EventArgs evt) {
			// Re-raised with this instance as sender, unlike SessionStateChanged, which keeps the
			// session as sender.
			if (RecognitionFromFileFinished != null) {
				RecognitionFromFileFinished(this, evt);
			}
		}

		protected void SessionProblemOccurred(object sender, Internal.Core.ProblemEventArgs evt) {
			// On a critical recognition error or recognizer initialization failure during file
			// recognition, the recognizer session is told recognition has finished before the
			// problem is forwarded.
			if (evt.Reason == ProblemReason.CriticalRecognitionError ||
				evt.Reason == ProblemReason.FailureToInitializeRecognizer) {
				RecognizerSession recSession = SessionObject as RecognizerSession;
				if (recSession != null && recSession.State == SessionStates.RecognizingFile) {
					// When recognition from file is not complete, notify the recognition file engine to abort.
					recSession.HandleRecognitionFinished();
				}
			}

			if (ProblemOccurred != null) {
				ProblemOccurred(sender, evt);
			}
		}

		/// <summary>
		/// Forwards arbitrary commands from external objects to the reporting client.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="evt">Common command event class with type information</param>
		protected void SessionCommand(object sender, Internal.Core.CommandEventArgs evt) {
			// downcast to CustomCommandEventArgs which has the appropriate type information
			Internal.Core.CustomCommandEventArgs customArgs = evt as Internal.Core.CustomCommandEventArgs;
			// Invalid downcast indicates that the command is of an unknown/invalid type -
			// this should be treated as a critical failure.
			if (customArgs == null) {
				// Only CustomCommandEventArgs are accepted; any other type is logged and rejected
				// with an ArgumentException. When accepted, the original evt object is forwarded
				// unchanged.
				PELVOVANContainer.CurrentLog.Error(string.Format("Unsupported Command event type {0}", evt.GetType()));
				throw new ArgumentException(string.Format("Unsupported Command event type {0}", evt.GetType()), "evt");
			}

			if (Command != null) {
				Command(this, evt);
			}
		}

		protected void RaiseRemoteConnectionStateChanged(RecognizerConnectionStateChangedEventArgs evt) {
			// The event is always delivered through ReportingSynchronizationContextPost, and the
			// subscriber is checked again when the post runs.
			if(RemoteConnectionStateChanged != null) {
				PELVOVANContainer.CurrentLog.Debug($"Reporting.RaiseRemoteConnectionStateChanged {evt.RecognizerConnectionState}");
				ExtendedSendOrPostCallback ctx = new ExtendedSendOrPostCallback {
					StackInfo = "Reporting raising RecognizerConnectionStateChanged event",
					TimeStamp = DateTime.UtcNow,
					Method = (object dummy) => {
						if (RemoteConnectionStateChanged != null) {
							RemoteConnectionStateChanged(this, evt);
						}
					}
				};
				PELVOVANContainer.ReportingSynchronizationContextPost(ctx);
			}
		}


		#endregion internal properties and methods

		#region utilities

		protected void MicrophoneSetup(bool omitCredentialCheck) {
			// An input device is required. Setup is skipped with a warning when no user Guid is
			// set or the audio comes from a file; otherwise calibration is ensured with the given
			// credential flag.
			if (!SoundControl.IsAudioInputSet)
				throw new PELVOVANInternalErrorException("Audio input device not set.");

			if (CurrentUser.Guid == Guid.Empty || SoundControl.IsFileAudioSource) {
				PELVOVANContainer.CurrentLog.Warn("Skipping microphone setup.");
				return;
			}

			MicrophoneSetup setup = new MicrophoneSetup(CurrentUser, OmitCredentialCheck);
			setup.EnsureCalibration(UILanguage, omitCredentialCheck);
		}

		/// <summary>
		/// Dispose is responsible for closing the session.
		/// </summary>
		protected virtual void Dispose(Boolean disposing) {
			// Both the Dispose and finalizer paths close the session, and the _disposed guard
			// turns repeat calls into no-ops.
			if (_disposed)
				return;

			CloseSession();

			_disposed = true;
		}

		/// <summary>
		/// Checks whether the foreground window belongs to the current process.
		/// </summary>
		static bool IsForegroundWindowOfCurrentProcess() {
			// Returns false for a zero foreground handle or a zero thread id from
			// GetWindowThreadProcessId; otherwise it compares the window's owning process id with
			// this process's id.
			IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
			if (foregroundWindow == IntPtr.Zero) {
				return false;
			}

			int currentProcessId = Process.GetCurrentProcess().Id;
			uint windowProcessId;
			uint threadId = NativeMethods.GetWindowThreadProcessId(new HandleRef(new object(), foregroundWindow), out windowProcessId);
			if (threadId == 0) {
				return false;
			}
			return windowProcessId == currentProcessId;
		}

		/// <summary>
		/// Signals the application synchronization tool that the dictation state has changed.
		/// </summary>
		/// <param name="e">The session state change</param>
		static void ReleaseAppSynchScreenEvents(SessionStateEventArgs e) {
			// Listening to Idle sets the wait handle whose name ends in one of these constants,
			// and SessionRecord to Idle sets the other. A missing handle is ignored, and any other
			// transition signals nothing.
			const int DgnAppcallv1001NotifyNone = 0;
			const int DgnAppcallv1001NotifyListeningOn = 1;
			if (e.OldState == SessionStates.Listening && e.NewState == SessionStates.Idle) {
				try {
					using (EventWaitHandle eventHandle = EventWaitHandle.OpenExisting(@"Global\DgnAppSynch.exe.DgnWndNotifyDictationState." + DgnAppcallv1001NotifyListeningOn)) {
						eventHandle.Set();
					}
				}
				catch (WaitHandleCannotBeOpenedException) {
				}
			}

			if (e.OldState == SessionStates.SessionRecord && e.NewState == SessionStates.Idle) {
				try {
					using (EventWaitHandle eventHandle = EventWaitHandle.OpenExisting(@"Global\DgnAppSynch.exe.DgnWndNotifyDictationState." + DgnAppcallv1001NotifyNone)) {
						eventHandle.Set();
					}
				}
				catch (WaitHandleCannotBeOpenedException) {
				}
			}
		}

		private static long RoundTimeSpanToLong(TimeSpan timeSpan) {
			// Math.Round rounds midpoints to even, so 2.5 ms becomes 2 and 3.5 ms becomes 4.
			double totalMilliseconds = timeSpan.TotalMilliseconds;
			long rounded = (long)Math.Round(totalMilliseconds);

			return rounded;
		}

		static byte[] ReadEmbeddedSound(string resourceName) {
			// The resource is read into a buffer sized from the stream's Length.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) {
				byte[] sound = new byte[stream.Length];
				stream.Read(sound, 0, sound.Length);
				return sound;
			}
		}

		SyncAudioPlayer CreateSoundPlayer(byte[] sound) {
			// The bytes become document audio, then an audio stream, played on the DirectSound
			// output GUID of the playback device current at creation time.
			using (MemoryStream soundStream = new MemoryStream(sound)) {
				SpeechDocumentAudio audio = new SpeechDocumentAudio(soundStream);
				AudioStream audioStream = new AudioStream(audio);
				Guid deviceGuid = SoundControl.GetDirectSoundOutGuid(SoundControl.PlaybackDevice);
				return new SyncAudioPlayer(deviceGuid, audioStream);
			}
		}

		void PlaybackOptions_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Any option property change reapplies all three options, with the backspace interval
			// truncated to milliseconds as in InitSession. SessionObject must still be set.
			SessionObject.SetPlaybackOptions(PlaybackOptions.PlaybackSpeed, (ulong)PlaybackOptions.AudioBackspaceInterval.TotalMilliseconds, PlaybackOptions.SynchronizeWithTextCursor);
		}

		/// <summary>
		/// Reporting has different reasons to go to the next field. ReportingInternal.GoToNextField helps to accomplish this.
		/// </summary>
		void GoToNextField(SessionStates oldState) {
			// An internal error from the session becomes a not-allowed WrongUsage exception
			// carrying the same message.
			try {
				SessionObject.GoToNextField(oldState);
			}
			catch (PELVOVANInternalErrorException e) {
				throw new PELVOVANNotAllowedException(e.Message, NotAllowedReasons.WrongUsage);
			}
		}

		/// <summary>
		/// Reporting has different reasons to go to the previous field. ReportingInternal.GoToPreviousField helps to accomplish this.
		/// </summary>
		void GoToPreviousField(SessionStates oldState) {
			// Same mapping as GoToNextField: an internal error is rethrown as not-allowed
			// WrongUsage with its message.
			try {
				SessionObject.GoToPreviousField(oldState);
			}
			catch (PELVOVANInternalErrorException e) {
				throw new PELVOVANNotAllowedException(e.Message, NotAllowedReasons.WrongUsage);
			}
		}

		#endregion utilities
	}
}
