/*
 * Exposes the public speech-reporting session API and forwards almost every call to the current
 * state object, which acts on an internal reporting engine built at logon for the chosen mode. A
 * typical public method checks the bootstrapper's abort and thread-safety managers, often takes
 * the static syncRoot lock, calls the matching virtual on the current ReportingState, and turns
 * internal exceptions into public ones. The nested state classes are shared per-class instances;
 * each override either works on reportingInternal or falls back to Fail, which throws an
 * invalid-state exception. Engine events come back through OnStateChanged, OnCommand and the other
 * handlers, which drive ChangeState and relay to the public events and controls. The expected
 * order is LogOn, OpenSession, RetrieveDocument or CloseSession, LogOff, and finally Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.SharedCode;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.ReportingInternal;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;

namespace PELVOVAN.Reporting
{
	/// <summary>
	/// The public session object. Its fields hold the pieces the state classes work on: the engine,
	/// the UI element controller, the sound control and the logon settings. The state classes reach
	/// these private fields directly because they are nested in this class.
	/// </summary>
	public sealed class Reporting : IReporting, IDisposable
	{
		/// <summary>
		/// Static, so a single lock is shared by every Reporting instance and every state
		/// transition. C# lock is re-entrant on the same thread, so LogOn can hold it while a state
		/// calls ChangeState, and ChangeState can take it again. An engine event raised on another
		/// thread waits here until the public call ends.
		/// </summary>
		private static readonly object syncRoot = new object();

		/// <summary>
		/// Public wrapper built around internalPlaybackOptions. The engine receives that same
		/// internal object in AssembleReportingMode, and OnControl events read
		/// SynchronizeWithTextCursor from this wrapper.
		/// </summary>
		private readonly PlaybackOptions playbackOptions;

		/// <summary>
		/// Handed to each newly created engine as its PlaybackOptions. The object outlives the
		/// engine, so a later engine built by another LogOn gets the same object.
		/// </summary>
		private readonly Internal.Core.PlaybackOptions internalPlaybackOptions;

		/// <summary>
		/// Returned as-is by CurrentState. ChangeState writes its Reporting value and
		/// OnRemoteConnectionStateChanged writes RemoteConnection, so callers holding the object
		/// see later changes.
		/// </summary>
		private readonly StatusInformation statusInformation;

		private ReportingControlCollection controls;

		/// <summary>
		/// Taken from SoundControl.Instance in the constructor and passed to every engine this
		/// class creates. Dispose disposes it and sets the field to null.
		/// </summary>
		private SoundControl soundControl;

		/// <summary>
		/// Null until AssembleReportingMode creates an engine, and null again after
		/// UnloadReportingInternal. Several getters check it and return a default instead of
		/// throwing, such as ReportingMode, SpeechRecognitionLanguage and ReportingGroup.
		/// </summary>
		private ReportingInternal reportingInternal;

		/// <summary>
		/// Key returned by LogonManager.Add at the end of a successful LogOn. LogOff passes it back
		/// to Remove once both logoff steps have succeeded.
		/// </summary>
		private Guid logonGuid;

		/// <summary>
		/// Current state object. It starts as InitializedState, is replaced only through
		/// ChangeState, and is set to null by Dispose.
		/// </summary>
		private Reporting.ReportingState state;

		private UIElementController uiElementController;

		/// <summary>
		/// Server address for the remote recognizer, chosen in LogOn and passed to the
		/// ReportingRecognizer constructor in CreateReportingInternal.
		/// </summary>
		private string recognizerConfiguration;

		/// <summary>
		/// Copied from the LogOn argument and given to a ReportingDictation engine. The
		/// authentication step reads the argument itself, not this field.
		/// </summary>
		private bool omitCredentialCheck;

		/// <summary>
		/// Opened by the first LogOn in a mode other than FrontendRecognitionRemote and kept across
		/// later logons. Dispose closes it after the engine has been unloaded.
		/// </summary>
		private AppDataAccessScope dataAccessScope;

		/// <summary>
		/// Cached copy of the controller's flag. The getter refreshes it from the controller
		/// whenever one exists, so after Dispose nulls the controller the last known value is
		/// returned.
		/// </summary>
		private bool showRecognitionPreviews = true;

		/// <summary>
		/// Group name remembered while in InitializedState. LoggedOnState.LogOn applies it to the
		/// engine before InitSession. An empty value is passed through unchanged.
		/// </summary>
		private string reportingGroupNameForLogon = string.Empty;

		/// <summary>
		/// Kept here so the value survives without an engine. UpdateUILanguage copies it to each
		/// engine as it is created, and again on every set.
		/// </summary>
		private UILanguages uiLanguage = UILanguages.en_US;

		/// <summary>
		/// A static constructor runs once per application domain before the first instance or
		/// static member is used. This guarantees the bootstrapper's AbortManager,
		/// ThreadSafetyManager and LogonManager exist before the instance constructor calls them.
		/// </summary>
		static Reporting()
		{
			ReportingBootstrapper.Initialize();
		}

		/// <summary>
		/// Internal, so instances come from elsewhere in the library. The inner catch logs the
		/// failure. The outer catch also covers the consistency check, which runs before the inner
		/// try. It disposes whatever was already built, reports the failure, and rethrows the
		/// original exception.
		/// </summary>
		internal Reporting()
		{
			PELVOVANContainer.CurrentLog.Info("Starting Reporting.");
			try
			{
				this.statusInformation = new StatusInformation();
				// Stays Invalid until the engine raises RemoteConnectionStateChanged.
				this.statusInformation.RemoteConnection = RemoteConnectionStates.Invalid;
				ReportingBootstrapper.AbortManager.CheckConsistency();
				try
				{
					// Static event with a static handler. Dispose removes the same handler again,
					// which .NET does harmlessly even if the add never happened.
					ReportingBootstrapper.UnhandledExceptionEventInternal += new EventHandler<UnhandledExceptionEventArgs>(Reporting.OnUnhandledExceptionInternal);
					this.uiElementController = new UIElementController();
					this.showRecognitionPreviews = this.uiElementController.ShowRecognitionPreviews;
					this.controls = new ReportingControlCollection(this);
					this.internalPlaybackOptions = new Internal.Core.PlaybackOptions();
					this.playbackOptions = new PlaybackOptions(this.internalPlaybackOptions);
					// Every new instance starts in the shared Initialized state, which only
					// accepts LogOn, UI binding, group and device calls.
					this.state = Reporting.InitializedState.GetInstance();
					this.soundControl = SoundControl.Instance;
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting construction failed:", ex);
					throw;
				}
			}
			catch (Exception ex2)
			{
				// Dispose works on a half-built object because every member it touches is
				// null-checked, and removing an unattached event handler has no effect.
				this.Dispose();
				PELVOVANConstructorFailedException.NotifyConstructorFailed(this, ex2);
				throw;
			}
		}

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose calls GC.SuppressFinalize. It
		/// performs the same cleanup and then reports the missed Dispose.
		/// </summary>
		~Reporting()
		{
			this.Dispose(false);
			PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
		}

		/// <summary>
		/// Raised by OnUnhandledExceptionInternal whenever the bootstrapper's internal
		/// unhandled-exception event fires, with the original sender and arguments.
		/// </summary>
		public static event EventHandler<UnhandledExceptionEventArgs> UnhandledExceptionEventStore;

		public event EventHandler<CommandEventArgs> CommandEvent;

		public event EventHandler<ProblemEventArgs> ProblemEvent;

		public event EventHandler<RecognitionPreviewsEventArgs> RecognitionPreviewEvent;

		/// <summary>
		/// False before logon and after the engine is unloaded. Otherwise it asks the engine; an
		/// engine exception is logged and rethrown unconverted.
		/// </summary>
		public bool IsSessionOpen
		{
			get
			{
				try
				{
					return this.reportingInternal != null && this.reportingInternal.IsSessionOpen();
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.IsSessionOpen get internal exception", ex);
					throw;
				}
			}
		}

		public StatusInformation CurrentState
		{
			get
			{
				return this.statusInformation;
			}
		}

		public PlaybackOptions PlaybackOptions
		{
			get
			{
				return this.playbackOptions;
			}
		}

		/// <summary>
		/// The engine's language value is cast to the public enum by number. Without an engine the
		/// result is Any.
		/// </summary>
		public SpeechRecognitionLanguage SpeechRecognitionLanguage
		{
			get
			{
				try
				{
					if (this.reportingInternal != null)
					{
						return (SpeechRecognitionLanguage)this.reportingInternal.GetCurrentReportingLanguage();
					}
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.SpeechRecognitionLanguage get internal exception", ex);
					throw;
				}
				return SpeechRecognitionLanguage.Any;
			}
		}

		public bool ShowRecognitionPreviews
		{
			get
			{
				if (this.uiElementController != null)
				{
					this.showRecognitionPreviews = this.uiElementController.ShowRecognitionPreviews;
				}
				return this.showRecognitionPreviews;
			}
			set
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.ShowRecognitionPreviews set ({0})", value));
				this.showRecognitionPreviews = value;
				if (this.uiElementController != null)
				{
					this.uiElementController.ShowRecognitionPreviews = this.showRecognitionPreviews;
				}
			}
		}

		/// <summary>
		/// The getter returns the engine's current group, or an empty string without an engine. The
		/// setter's effect depends on the state. Initialized only remembers the name for logon.
		/// LoggedOn sets it on the engine. Ready switches groups and updates the picker.
		/// LoadingProfile refuses it. Every other state throws an invalid-state exception.
		/// </summary>
		public string ReportingGroup
		{
			get
			{
				try
				{
					return this.reportingInternal != null ? this.reportingInternal.GetCurrentReportingGroupName() : string.Empty;
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.ReportingGroup get internal exception", ex);
					throw;
				}
			}
			set
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.ReportingGroup set ({0})", value));
				// Runs before the state call, so an abort or wrong-thread problem is reported
				// before anything changes.
				ReportingBootstrapper.AbortManager.CheckConsistency();
				ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
				try
				{
					this.state.RequestReportingGroupChange(this, value);
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.ReportingGroup set internal exception", ex2);
					throw;
				}
			}
		}

		/// <summary>
		/// Builds a new collection wrapper around the engine's repository on every read. Without an
		/// engine or repository it throws invalid-state. After Dispose has nulled the state field,
		/// the second message is used instead.
		/// </summary>
		public IReportingGrammarCollection Grammars
		{
			get
			{
				try
				{
					if (this.reportingInternal == null || this.reportingInternal.GrammarRepository == null)
					{
						if (this.state != null)
						{
							throw new PELVOVAN.Exceptions.PELVOVANInvalidStateException("Grammars are not available at this moment.", "Grammars", this.state.State);
						}
						throw new PELVOVAN.Exceptions.PELVOVANInvalidStateException("Grammars are not available, no reporting state exists.");
					}
					return new GrammarCollectionInternal(this.reportingInternal.GrammarRepository);
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
			}
		}

		/// <summary>
		/// The getter is false in every state except the document states, which ask the engine. The
		/// setter is accepted only by DocumentState; other states throw through Fail.
		/// </summary>
		public bool IsRecognitionTopicActive
		{
			get
			{
				return this.state.IsRecognitionTopicActive(this);
			}
			set
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.IsRecognitionTopicActive set ({0})", value));
				ReportingBootstrapper.AbortManager.CheckConsistency();
				ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
				try
				{
					lock (Reporting.syncRoot)
					{
						this.state.SetDictationState(this, value);
					}
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.IsRecognitionTopicActive set internal exception", ex2);
					throw;
				}
			}
		}

		/// <summary>
		/// Unlike Grammars, this does not check whether state is null, so the exception is always
		/// built with the current state.
		/// </summary>
		public IReportingTextBlockCollection TextBlocks
		{
			get
			{
				try
				{
					if (this.reportingInternal == null || this.reportingInternal.TextBlockRepository == null)
					{
						throw new PELVOVAN.Exceptions.PELVOVANInvalidStateException("Text blocks are not available at this moment.", "TextBlocks", this.state.State);
					}
					return new TextblockCollectionInternal(this.reportingInternal.TextBlockRepository);
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
			}
		}

		/// <summary>
		/// The getter builds a new wrapper on each read: null when no input is set, a
		/// DictationAudioFile for a file source, otherwise a RecordingDevice. The setter accepts
		/// null, RecordingDevice or DictationAudioFile and throws NotSuitable for any other
		/// endpoint type.
		/// </summary>
		public IAudioEndpoint AudioSource
		{
			get
			{
				if (!this.soundControl.IsAudioInputSet)
				{
					return null;
				}
				if (this.soundControl.IsFileAudioSource)
				{
					return new DictationAudioFile(this.soundControl.AudioSourceFile.Path);
				}
				return new RecordingDevice(this.soundControl.RecordingDevice);
			}
			set
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.AudioSource set ({0})", value != null ? value.Name : "null"));
				ReportingBootstrapper.AbortManager.CheckConsistency();
				ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
				// Null only clears the input-set flag on the sound control. The engine is not
				// notified.
				if (value == null)
				{
					PELVOVANContainer.CurrentLog.Info("Audio source reset.");
					this.soundControl.IsAudioInputSet = false;
					return;
				}
				// A recording device goes straight to the sound control; no state method is called
				// for it.
				if (value is RecordingDevice)
				{
					string message = string.Format("Setting recording device (Name: {0}, Description: {1})", value.Name, value.Description);
					PELVOVANContainer.CurrentLog.Debug(message);
					RecordingDevice recordingDevice = value as RecordingDevice;
					try
					{
						this.soundControl.SetAudioSource(recordingDevice.ToCoreAudioDevice());
					}
					catch (PELVOVANExceptionBase ex)
					{
						// The internal exception is first turned into its public form. If that
						// form is an audio-device exception, the endpoint's name, description and
						// AudioInput type are added before rethrowing. Any other converted
						// exception leaves this block as it is, because sibling catch clauses of
						// the same try never see exceptions thrown inside a catch.
						try
						{
							throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
						}
						catch (PELVOVAN.Exceptions.PELVOVANAudioDeviceException audioException)
						{
							audioException.DeviceName = recordingDevice.Name;
							audioException.DeviceDescription = recordingDevice.Description;
							audioException.DeviceType = PELVOVAN.Exceptions.DeviceTypes.AudioInput;
							throw;
						}
					}
					catch (Exception ex2)
					{
						// Exceptions outside the library's hierarchy are logged and replaced by a
						// generic audio-device Error for this device, so the original exception
						// object is not passed on.
						PELVOVANContainer.CurrentLog.Error("Reporting.AudioSource set internal exception", ex2);
						throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.Error, recordingDevice.Name, recordingDevice.Description, PELVOVAN.Exceptions.DeviceTypes.AudioInput);
					}
				}
				else
				{
					if (value is DictationAudioFile)
					{
						// The device type depends on the file format. Below 16000 samples per
						// second, with a non-empty description, a description containing
						// "telephone" (any case) gives Telephone and anything else gives
						// Narrowband. For example, 8000 Hz with "Telephone line" gives Telephone,
						// 11025 Hz with "Recorder" gives Narrowband, and 16000 Hz or an empty
						// description stays Default.
						InputDeviceType inputDeviceType = InputDeviceType.Default;
						if (value.Format != null && value.Format.SamplesPerSecond < 16000 && !string.IsNullOrEmpty(value.Description))
						{
							inputDeviceType = value.Description.ToLower().Contains("telephone") ? InputDeviceType.Telephone : InputDeviceType.Narrowband;
						}
						string message2 = string.Format("Setting audio input file (Path: {0}, InputDeviceType: {1})", value.Name, inputDeviceType);
						PELVOVANContainer.CurrentLog.Debug(message2);
						// With an engine, the current state switches the engine's input file
						// first. Initialized ignores it; LoggedOn, LoadingProfile, Ready and the
						// document states switch; Listening and Aborting throw. If the state
						// throws, the sound control below is left unchanged.
						if (this.reportingInternal != null)
						{
							try
							{
								this.state.AudioInputChanged(this, value.Name, inputDeviceType);
							}
							catch (PELVOVANExceptionBase ex3)
							{
								try
								{
									throw ObjectConverter.ConvertInternalExceptionToPublic(ex3);
								}
								catch (PELVOVAN.Exceptions.PELVOVANAudioDeviceException audioException2)
								{
									audioException2.DeviceName = value.Name;
									audioException2.DeviceDescription = value.Description;
									audioException2.DeviceType = PELVOVAN.Exceptions.DeviceTypes.AudioInputFile;
									throw;
								}
							}
							catch (Exception ex4)
							{
								PELVOVANContainer.CurrentLog.Error("Reporting.AudioSource set (audio file) internal exception", ex4);
								throw;
							}
						}
						// The endpoint's Name is used as the file path, which matches how the
						// getter rebuilds a DictationAudioFile from AudioSourceFile.Path.
						this.soundControl.SetAudioSource(value.Name, inputDeviceType);
						return;
					}
					PELVOVANContainer.CurrentLog.Error("Unsupported audio source type.");
					throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.NotSuitable, value.Name, value.Description, PELVOVAN.Exceptions.DeviceTypes.Unknown);
				}
			}
		}

		public IAudioEndpoint PlaybackDevice
		{
			get
			{
				if (this.soundControl.PlaybackDevice == null)
				{
					return null;
				}
				return new PlaybackDevice(this.soundControl.PlaybackDevice);
			}
			// Accepts only PlaybackDevice instances. Null and other endpoint types both give
			// NotSuitable, with "null" as the name and description for null. Only the sound
			// control is updated; no state method is called.
			set
			{
				string message = string.Format("Reporting.PlaybackDevice set ({0})", value != null ? value.Name : "null");
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(message);
				ReportingBootstrapper.AbortManager.CheckConsistency();
				PlaybackDevice playbackDevice = value as PlaybackDevice;
				if (playbackDevice == null)
				{
					throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.NotSuitable, value != null ? value.Name : "null", value != null ? value.Description : "null", PELVOVAN.Exceptions.DeviceTypes.Unknown);
				}
				try
				{
					this.soundControl.SetPlaybackDevice(playbackDevice.Name, playbackDevice.Description);
				}
				catch (PELVOVANExceptionBase ex)
				{
					try
					{
						throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
					}
					catch (PELVOVAN.Exceptions.PELVOVANAudioDeviceException audioException)
					{
						audioException.DeviceName = playbackDevice.Name;
						audioException.DeviceDescription = playbackDevice.Description;
						audioException.DeviceType = PELVOVAN.Exceptions.DeviceTypes.AudioOutput;
						throw;
					}
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.PlaybackDevice set internal exception", ex2);
					throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.Error, playbackDevice.Name, playbackDevice.Description, PELVOVAN.Exceptions.DeviceTypes.AudioOutput);
				}
			}
		}

		public ReportingControlCollection Controls
		{
			get
			{
				return this.controls;
			}
		}

		/// <summary>
		/// Before logon and after unload this reports FrontendRecognition. That is why the
		/// Correction check in OpenSession and the DigitalDictation check in
		/// BindSpeechEnabledUIElement pass when no engine exists.
		/// </summary>
		public ReportingModes ReportingMode
		{
			get
			{
				if (this.reportingInternal == null)
				{
					return ReportingModes.FrontendRecognition;
				}
				return this.reportingInternal.ReportingMode;
			}
		}

		/// <summary>
		/// The setter stores the value and then pushes it to the engine if there is one. Without an
		/// engine the value is applied when CreateReportingInternal builds the next engine.
		/// </summary>
		public UILanguages UILanguage
		{
			get
			{
				return this.uiLanguage;
			}
			set
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.UILanguage set ({0})", value));
				this.uiLanguage = value;
				this.UpdateUILanguage();
			}
		}

		internal string ReportingGroupNameForLogon
		{
			get
			{
				return this.reportingGroupNameForLogon;
			}
			set
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.ReportingGroupNameForLogon set ({0})", value));
				this.reportingGroupNameForLogon = value;
			}
		}

		/// <summary>
		/// Runs three state calls in order under syncRoot. The current state changes between them,
		/// so each call reaches a different state object: AssembleReportingMode and the credential
		/// LogOn run on InitializedState, and the second LogOn runs on LoggedOnState. Called in any
		/// other state, the first call throws invalid-state before anything is created.
		/// </summary>
		public void LogOn(string logonName, string password, ReportingModes mode, bool omitCredentialsCheck, string frontendRemoteServerURI)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.LogOn({0}, {1}, {2}, {3})", logonName, mode, omitCredentialsCheck, frontendRemoteServerURI));
			// Captures the caller's synchronization context, which can be null, for code elsewhere
			// that posts back to this thread.
			PELVOVANContainer.ReportingSynchronizationContext = SynchronizationContext.Current;
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				lock (Reporting.syncRoot)
				{
					// Both are read when the internal session for the mode is created: the server
					// address by the remote recognizer, the credential flag by dictation. A null or
					// empty address falls back to the configured server URL, as RemoteAdaptation does.
					this.recognizerConfiguration = !string.IsNullOrEmpty(frontendRemoteServerURI)
						? frontendRemoteServerURI
						: PELVOVAN.Internal.Common.Configuration.FrontendRemoteClient.FerServerUrl;
					this.omitCredentialCheck = omitCredentialsCheck;
					// The local modes read users, groups and text blocks from the local data
					// cache, which stays open until the instance is disposed.
					if (mode != ReportingModes.FrontendRecognitionRemote && this.dataAccessScope == null)
					{
						this.dataAccessScope = AppDataAccess.Initialize();
					}
					// Creates the engine for the mode and attaches this instance's handlers to it;
					// on failure the state unloads it again.
					this.state.AssembleReportingMode(this, mode);
					// Authenticates, checks the user's rights, sets the user on the engine and
					// moves to LoggedOn. On failure the engine is unloaded and the state returns
					// to Initialized.
					this.state.LogOn(this, logonName, password, omitCredentialsCheck);
					// Applies the remembered group, starts the engine session and moves through
					// LoadingProfile. Any failure unloads the engine.
					this.state.LogOn(this);
				}
				// Runs outside the lock, after a successful logon. It relies on the engine and its
				// current user being set. The key it returns is what LogOff later removes.
				this.logonGuid = ReportingBootstrapper.LogonManager.Add(new LogonTrackerInfo(logonName, this.reportingInternal.CurrentUser.Guid, mode));
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.LogOn internal exception", ex2);
				throw;
			}
		}

		public void OpenSession()
		{
			this.OpenSession((byte[])null, (string)null);
		}

		/// <summary>
		/// The checks run in this order: a template must be RTF (WPF's DataFormats.Rtf), Correction
		/// mode is refused, and with a template every bound UI element must be empty. Only then
		/// does the state create the document. Listening, LoadingProfile and Ready accept
		/// NewDocument; other states throw. Elapsed time is logged only on success.
		/// </summary>
		public void OpenSession(byte[] template, string templateDataFormat)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.OpenSession({0}, {1})", template != null ? "<template>" : "null", templateDataFormat));
			DateTime start = DateTime.Now;
			PELVOVANContainer.ReportingSynchronizationContext = SynchronizationContext.Current;
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			// A null template skips the format check, so templateDataFormat may be anything when
			// no template is given.
			if (template != null && templateDataFormat != DataFormats.Rtf)
			{
				string message = string.Format("Unsupported template data format: {0}", templateDataFormat);
				PELVOVANContainer.CurrentLog.Warn(message);
				throw new PELVOVAN.Exceptions.PELVOVANUnsupportedDataFormatException(null);
			}
			if (this.ReportingMode == ReportingModes.Correction)
			{
				throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException(string.Format("OpenSession is not allowed in mode {0}.", this.ReportingMode), PELVOVAN.Exceptions.NotAllowedReasons.WrongMode);
			}
			// Any element holding text stops the call before the state is touched, so a template
			// never mixes with existing text.
			if (template != null)
			{
				foreach (SpeechEnabledTextControl textControl in this.uiElementController.SpeechEnabledUiElements)
				{
					string text = textControl.TextControl.GetText();
					if (!string.IsNullOrEmpty(text))
					{
						string message2 = string.Format("UI element {0} must be empty to open a session with a template, but contains '{1}'.", textControl.Name, text);
						throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException(message2, PELVOVAN.Exceptions.NotAllowedReasons.WrongUsage);
					}
				}
			}
			try
			{
				lock (Reporting.syncRoot)
				{
					this.state.NewDocument(this, template, templateDataFormat);
				}
				// Runs outside the lock and only after the document was created. If the state call
				// throws, the elements are not initialized.
				foreach (SpeechEnabledTextControl textControl2 in this.uiElementController.SpeechEnabledUiElements)
				{
					textControl2.TextControl.InitPELVOVANItems();
				}
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.OpenSession internal exception", ex2);
				throw;
			}
			this.DumpContent();
			long duration = (long)(DateTime.Now - start).TotalMilliseconds;
			PELVOVANContainer.CurrentLog.Debug(string.Format("OpenSession took {0} ms", duration));
		}

		/// <summary>
		/// Opens an existing document instead of a new one. Only Listening and Ready accept
		/// OpenDocument. Here the element initialization runs inside the lock, unlike the template
		/// overload.
		/// </summary>
		public void OpenSession(SpeechDocument document, UIElementRequestDelegate<object> requestUIElement)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.OpenSession(document: {0}, requestUIElement: {1})", document, requestUIElement));
			if (document == null)
			{
				throw new ArgumentException("The document must not be null.", "document");
			}
			PELVOVANContainer.CurrentLog.Info(string.Format("Opening document {0}", document.Info.DocumentID));
			PELVOVANContainer.ReportingSynchronizationContext = SynchronizationContext.Current;
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			lock (Reporting.syncRoot)
			{
				try
				{
					// A new SpeechDocument is built from the caller's Data, and that object's
					// internal core goes to the engine instead of the caller's object.
					SpeechDocument documentCopy = new SpeechDocument(document.Data);
					SpeechDocumentCore documentCore = documentCopy.GetInternalSpeechDocument();
					this.state.OpenDocument(this, documentCore, new InternalBindUIDelegate<object>(requestUIElement.Invoke));
					foreach (SpeechEnabledTextControl textControl in this.uiElementController.SpeechEnabledUiElements)
					{
						textControl.TextControl.InitPELVOVANItems();
					}
				}
				catch (Internal.Core.Exceptions.PELVOVANOpenDocumentException openException)
				{
					// The three binding-mismatch reasons become a public mismatch exception. Any
					// other reason rethrows the internal exception unchanged, and the later catch
					// clauses do not convert it.
					switch (openException.Reason)
					{
					case Internal.Core.Exceptions.PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.UIElementCountMismatch:
					case Internal.Core.Exceptions.PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.UIElementNameMismatch:
					case Internal.Core.Exceptions.PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.UIElementTypeMismatch:
						throw new PELVOVAN.Exceptions.PELVOVANBoundUIElementMismatchException(openException.Message);
					default:
						throw;
					}
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.OpenSession internal exception", ex2);
					throw;
				}
			}
			this.DumpContent();
		}

		/// <summary>
		/// Passes both byte arrays to the engine as they are. Without an engine the call does
		/// nothing and nothing is stored for a later logon. It also skips the abort and thread
		/// checks.
		/// </summary>
		public void SetAudioFeedback(byte[] soundToPlayOnRecordStartPCM16kHz16bitMono, byte[] soundToPlayOnRecordStopPCM16kHz16bitMono)
		{
			try
			{
				if (this.reportingInternal != null)
				{
					this.reportingInternal.SetAudioFeedback(soundToPlayOnRecordStartPCM16kHz16bitMono, soundToPlayOnRecordStopPCM16kHz16bitMono);
				}
			}
			catch (Exception ex)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.SetAudioFeedback internal exception", ex);
				throw;
			}
		}

		public SpeechDocument RetrieveDocument()
		{
			return this.RetrieveDocument(false);
		}

		/// <summary>
		/// The flag is inverted for the engine: RetrieveDocument() passes intermediateSave false,
		/// so the engine gets finalSave true. Only the document states accept this call; others
		/// throw invalid-state.
		/// </summary>
		public SpeechDocument RetrieveDocument(bool intermediateSave)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.RetrieveDocument({0})", intermediateSave));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				lock (Reporting.syncRoot)
				{
					return new SpeechDocument(this.state.RetrieveDocument(this, !intermediateSave));
				}
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.RetrieveDocument internal exception", ex2);
				throw;
			}
		}

		/// <summary>
		/// Closes the document through the state, then resets the audio indicators on each control,
		/// then cleans every bound element's items. Only the document states accept CloseDocument.
		/// If it throws, the controls and elements are left untouched.
		/// </summary>
		public void CloseSession()
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Reporting.CloseSession()");
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				lock (Reporting.syncRoot)
				{
					this.state.CloseDocument(this);
				}
				// Sets position and length to 0L and the level to 0 on every control, so displays
				// from the closed document do not linger.
				foreach (IReportingControl control in this.controls)
				{
					IReportingControl currentControl = control;
					Timing.CallAndLogDuration(delegate
					{
						currentControl.SetControlItemValue(ReportingControlItemTypes.AudioPositionIndicator, new KeyValuePair<string, object>("position", 0L));
						currentControl.SetControlItemValue(ReportingControlItemTypes.AudioPositionIndicator, new KeyValuePair<string, object>("length", 0L));
						currentControl.SetControlItemValue(ReportingControlItemTypes.AudioLevelMeter, new KeyValuePair<string, object>("level", 0));
					}, string.Format("control.SetControlItemValue({0}, {1})", ReportingControlItemTypes.AudioPositionIndicator, 0));
				}
				foreach (SpeechEnabledTextControl textControl in this.uiElementController.SpeechEnabledUiElements)
				{
					textControl.TextControl.CleanPELVOVANItems();
				}
			}
			catch (PELVOVAN.ReportingInternal.Exceptions.PELVOVANNotAllowedException ex)
			{
				throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException(ex.Reason);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.CloseSession internal exception", ex2);
				throw;
			}
			// Reports calls still queued on the synchronization context after closing. For
			// example, with 2 pending posts the warning reads "2 posted calls are still pending:",
			// a newline, then the tracker's content.
			int pendingPosts = PELVOVANContainer.SynchronizationContextPostTracker;
			if (pendingPosts > 0)
			{
				string message = string.Format("CloseSession: {0} posted calls are still pending:{2}{1}", pendingPosts, PELVOVANContainer.SynchronizationContextPostTrackerContent, Environment.NewLine);
				PELVOVANContainer.CurrentLog.Warn(message);
			}
		}

		/// <summary>
		/// Skips the abort and thread checks because it is the abort path itself. Every exception
		/// is caught and logged, and is also attached to the tracker entry when one was created, so
		/// callers never see a failure from this method.
		/// </summary>
		public void AbortSession()
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Reporting.AbortSession()");
			AbortTrackerInfo abortTrackerInfo = null;
			try
			{
				// The abort is registered with AbortManager before the state releases anything.
				// Without a user it is recorded as "<no user>" with the engine's mode, or
				// FrontendRecognition when there is no engine.
				lock (Reporting.syncRoot)
				{
					if (this.reportingInternal != null && this.reportingInternal.CurrentUser != null)
					{
						abortTrackerInfo = new AbortTrackerInfo(this.reportingInternal.CurrentUser.LogonName, this.reportingInternal.ReportingMode);
						ReportingBootstrapper.AbortManager.Add(abortTrackerInfo);
						string message = string.Format("Abort registered for user {0} in mode {1}.", this.reportingInternal.CurrentUser.LogonName, this.reportingInternal.ReportingMode);
						PELVOVANContainer.CurrentLog.Debug(message);
					}
					else
					{
						abortTrackerInfo = new AbortTrackerInfo("<no user>", this.reportingInternal != null ? this.reportingInternal.ReportingMode : ReportingModes.FrontendRecognition);
						ReportingBootstrapper.AbortManager.Add(abortTrackerInfo);
						PELVOVANContainer.CurrentLog.Debug("Abort registered without a logged on user.");
					}
					// What release does depends on the state. Ready, Listening and the document
					// states move to Aborting and abort the engine; Listening and the document
					// states then move back to LoggedOn. LoggedOn clears the user and returns to
					// Initialized. Aborting does nothing. Apart from Aborting, each path ends by
					// asking ReportingFactory to dispose this instance if one is instantiated.
					this.state.ReleaseInstance(this);
				}
			}
			catch (Exception ex)
			{
				if (abortTrackerInfo != null)
				{
					abortTrackerInfo.ExceptionDuringAbort = ex;
				}
				PELVOVANContainer.CurrentLog.Error("Reporting.AbortSession internal exception", ex);
			}
		}

		/// <summary>
		/// Two state steps, each under its own lock. LogOff is accepted only in Ready: it closes
		/// the engine session and moves to LoggedOn. CloseSession is accepted only in LoggedOn: it
		/// unloads the engine and moves to Initialized. If the first step throws, the second never
		/// runs and the logon stays registered.
		/// </summary>
		public void LogOff()
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Reporting.LogOff()");
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				lock (Reporting.syncRoot)
				{
					this.state.LogOff(this);
				}
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.LogOff internal exception", ex2);
				throw;
			}
			try
			{
				lock (Reporting.syncRoot)
				{
					this.state.CloseSession(this);
				}
			}
			catch (PELVOVANExceptionBase ex3)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex3);
			}
			catch (Exception ex4)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.LogOff close session internal exception", ex4);
				throw;
			}
			// Reached only when both steps succeeded.
			ReportingBootstrapper.LogonManager.Remove(this.logonGuid);
			// On a background thread a WM_QUIT message is posted through the Win32 wrapper.
			// WM_QUIT is the message that ends a Win32 message loop.
			if (Thread.CurrentThread.IsBackground)
			{
				PelvovanWin32Imports.PostMessage(WindowsMessages.WM_QUIT);
			}
		}

		/// <summary>
		/// Validates the arguments and logs. When the element is a WPF control on its own
		/// dispatcher thread, that thread is registered as the UI thread and its synchronization
		/// context is recorded. Then the current state binds the element. Unknown edit-mode names
		/// make Enum.Parse throw ArgumentException, which is logged and rethrown.
		/// </summary>
		public void BindSpeechEnabledUIElement(object uiElement, string editMode, IList<string> cmdList)
		{
			string message = string.Format("Reporting.BindSpeechEnabledUIElement({0}, {1}, {2})", uiElement, editMode, cmdList != null ? string.Join(", ", cmdList) : "null");
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(message);
			if (uiElement == null)
			{
				message = "The UI element must not be null.";
				PELVOVANContainer.CurrentLog.Error(message);
				throw new ArgumentNullException("uiElement", message);
			}
			if (editMode == null)
			{
				message = "The edit mode must not be null.";
				PELVOVANContainer.CurrentLog.Error(message);
				throw new ArgumentNullException("editMode", message);
			}
			message = string.Format("Binding UI element of type {0} (edit mode: {1}, commands: {2})", uiElement.GetType(), editMode, cmdList != null);
			PELVOVANContainer.CurrentLog.Info(message);
			ReportingBootstrapper.AbortManager.CheckConsistency();
			// CheckAccess is true only on the thread that owns the WPF control. Binding from any
			// other thread skips this registration, and the consistency check below decides
			// whether the call is allowed.
			if (uiElement is System.Windows.Controls.Control && ((System.Windows.Controls.Control)uiElement).CheckAccess())
			{
				if (SynchronizationContext.Current == null)
				{
					throw new InvalidOperationException("A synchronization context is required to bind UI elements.");
				}
				ReportingBootstrapper.ThreadSafetyManager.RegisterUIThread();
				// An existing context is kept. Only when LogOn or OpenSession has not yet recorded
				// one does the UI thread's context become the reporting context.
				if (PELVOVANContainer.ReportingSynchronizationContext == null)
				{
					PELVOVANContainer.ReportingSynchronizationContext = SynchronizationContext.Current;
				}
			}
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			// Checked before the lock. Before logon this passes, because ReportingMode then
			// reports FrontendRecognition.
			if (this.ReportingMode == ReportingModes.DigitalDictation)
			{
				throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException(PELVOVAN.Exceptions.NotAllowedReasons.WrongUsage);
			}
			lock (Reporting.syncRoot)
			{
				try
				{
					// Initialized adds to this instance's own controller. LoggedOn,
					// LoadingProfile, Ready and Listening add to the engine's controller. The
					// document and Aborting states throw. The edit mode is parsed without regard
					// to case.
					this.state.AddUIElement(this, uiElement, editMode, cmdList);
				}
				catch (PELVOVAN.Reporting.Exceptions.RSDKUIElementException uiException)
				{
					// Maps each binding failure reason to a public exception: already bound,
					// unsupported type, missing name, single element only, unsupported edit mode,
					// and wrong state. Any other reason becomes an internal-error exception that
					// wraps the original.
					switch (uiException.Reason)
					{
					case PELVOVAN.Reporting.Exceptions.RSDKUIElementException.UIElementExceptionReasons.AlreadyBound:
						throw new PELVOVAN.Exceptions.PELVOVANAlreadyExistsException(string.Format("UI element {0} {1} is already bound.", uiException.UIElementType, uiException.UIElementName), "uiElement");
					case PELVOVAN.Reporting.Exceptions.RSDKUIElementException.UIElementExceptionReasons.UnsupportedType:
						throw new PELVOVAN.Exceptions.PELVOVANInvalidArgumentException("uiElement", PELVOVAN.Exceptions.InvalidArgumentExceptionReasons.UnsupportedType, null);
					case PELVOVAN.Reporting.Exceptions.RSDKUIElementException.UIElementExceptionReasons.MissingName:
						throw new PELVOVAN.Exceptions.PELVOVANInvalidArgumentException("uiElement", PELVOVAN.Exceptions.InvalidArgumentExceptionReasons.NullOrEmpty, null);
					case PELVOVAN.Reporting.Exceptions.RSDKUIElementException.UIElementExceptionReasons.SingleElementOnly:
						throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException("Only one UI element may be bound in this mode.", PELVOVAN.Exceptions.NotAllowedReasons.WrongUsage);
					case PELVOVAN.Reporting.Exceptions.RSDKUIElementException.UIElementExceptionReasons.UnsupportedEditMode:
						throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException("The edit mode is not supported for this UI element.", PELVOVAN.Exceptions.NotAllowedReasons.WrongUsage);
					case PELVOVAN.Reporting.Exceptions.RSDKUIElementException.UIElementExceptionReasons.WrongState:
						throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException("UI elements cannot be bound at this moment.", PELVOVAN.Exceptions.NotAllowedReasons.WrongState);
					default:
						throw new PELVOVAN.Exceptions.PELVOVANInternalErrorException("Unexpected UI element error.", uiException);
					}
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.BindSpeechEnabledUIElement internal exception", ex2);
					throw;
				}
			}
		}

		/// <summary>
		/// Runs without syncRoot. An unknown name is ignored silently. Initialized, Listening,
		/// LoadingProfile, LoggedOn and Ready remove the element from this instance's controller;
		/// the document and Aborting states throw.
		/// </summary>
		public void ReleaseSpeechEnabledUIElement(string name)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.ReleaseSpeechEnabledUIElement({0})", name));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				object uiElement = this.uiElementController.GetUIElement(name);
				if (uiElement != null)
				{
					this.state.RemoveUIElement(this, uiElement);
				}
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.ReleaseSpeechEnabledUIElement internal exception", ex2);
				throw;
			}
		}

		/// <summary>
		/// Works on the controller directly, so it is allowed in any state. An unknown name throws
		/// an invalid-argument exception with reason UnknownObject.
		/// </summary>
		public void ActivateUIElement(string name, bool active)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.ActivateUIElement({0}, {1})", name, active));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			object uiElement = this.uiElementController.GetUIElement(name);
			if (uiElement != null)
			{
				try
				{
					this.uiElementController.ActivateUIElement(uiElement, active);
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.ActivateUIElement internal exception", ex2);
					throw;
				}
			}
			else
			{
				throw new PELVOVAN.Exceptions.PELVOVANInvalidArgumentException("name", PELVOVAN.Exceptions.InvalidArgumentExceptionReasons.UnknownObject, null);
			}
		}

		public bool GetUIElementActiveState(string name)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.GetUIElementActiveState({0})", name));
			bool isActive = false;
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			object uiElement = this.uiElementController.GetUIElement(name);
			if (uiElement != null)
			{
				// The object returned by GetUIElement is cast to SpeechEnabledUiElement, so any
				// other type returned there would throw InvalidCastException.
				isActive = ((SpeechEnabledUiElement)uiElement).IsActive;
			}
			else
			{
				throw new PELVOVAN.Exceptions.PELVOVANInvalidArgumentException("name", PELVOVAN.Exceptions.InvalidArgumentExceptionReasons.UnknownObject, null);
			}
			return isActive;
		}

		/// <summary>
		/// If the named element already has focus, nothing is refocused. The only effect is that an
		/// empty element list gets the focused element back. Otherwise the element is looked up and
		/// focused, and an unknown name throws UnknownObject.
		/// </summary>
		public void FocusUIElement(string name)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.FocusUIElement({0})", name));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			if (this.uiElementController.FocusedUiElement != null && this.uiElementController.FocusedUiElement.Name == name)
			{
				if (this.uiElementController.SpeechEnabledUiElements.Count == 0)
				{
					this.uiElementController.SpeechEnabledUiElements.Add(this.uiElementController.FocusedUiElement);
				}
				return;
			}
			object uiElement = this.uiElementController.GetUIElement(name);
			if (uiElement != null)
			{
				try
				{
					this.uiElementController.FocusUIElement(uiElement, null);
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.FocusUIElement internal exception", ex2);
					throw;
				}
			}
			else
			{
				throw new PELVOVAN.Exceptions.PELVOVANInvalidArgumentException("name", PELVOVAN.Exceptions.InvalidArgumentExceptionReasons.UnknownObject, null);
			}
		}

		public bool GetUIElementFocusedState(string name)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.GetUIElementFocusedState({0})", name));
			bool isFocused = false;
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			object uiElement = this.uiElementController.GetUIElement(name);
			if (uiElement != null)
			{
				// Compared by reference: true only when the controller's focused element is the
				// very object found for this name.
				isFocused = this.uiElementController.FocusedUiElement == uiElement;
			}
			else
			{
				throw new PELVOVAN.Exceptions.PELVOVANInvalidArgumentException("name", PELVOVAN.Exceptions.InvalidArgumentExceptionReasons.UnknownObject, null);
			}
			return isFocused;
		}

		/// <summary>
		/// Does no abort or thread checks. The returned object holds the lock on the controller's
		/// elements until the caller disposes it. UiElementLockReasons.None is rejected because a
		/// lock needs a reason.
		/// </summary>
		public IDisposable LockUiElements(UiElementLockReasons reason)
		{
			PELVOVANContainer.CurrentLog.Info(string.Format("Reporting.LockUiElements({0})", reason));
			if (reason == UiElementLockReasons.None)
			{
				throw new ArgumentException("A lock reason must be given.");
			}
			return UiElementLock.CreateLock(this.uiElementController, reason);
		}

		/// <summary>
		/// LoggedOn, LoadingProfile, Ready and the document states pass the filter to the engine;
		/// other states throw. The duration is logged only when the call succeeds.
		/// </summary>
		public void SetUpTextBlocks(string filter)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.SetUpTextBlocks({0})", filter));
			DateTime start = DateTime.Now;
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			lock (Reporting.syncRoot)
			{
				try
				{
					this.state.SetUpTextBlocks(this, filter);
				}
				catch (PELVOVANExceptionBase ex)
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
				}
				catch (Exception ex2)
				{
					PELVOVANContainer.CurrentLog.Error("Reporting.SetUpTextBlocks internal exception", ex2);
					throw;
				}
			}
			PELVOVANContainer.CurrentLog.Info(string.Format("SetUpTextBlocks took {0} ms", (long)(DateTime.Now - start).TotalMilliseconds));
		}

		/// <summary>
		/// -1 means no position: the document state then calls the engine overload without a
		/// position. Only the document states accept text blocks, and none of the four overloads
		/// takes syncRoot.
		/// </summary>
		public void InsertTextBlock(byte[] content)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.InsertTextBlock({0})", content != null ? "<content>" : "null"));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				this.state.InsertTextBlock(this, content, -1);
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.InsertTextBlock(byte[]) internal exception", ex2);
				throw;
			}
		}

		/// <summary>
		/// An explicit position of -1 behaves exactly like the overload without a position.
		/// </summary>
		public void InsertTextBlock(byte[] content, int position)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.InsertTextBlock({0}, {1})", content != null ? "<content>" : "null", position));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				this.state.InsertTextBlock(this, content, position);
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.InsertTextBlock(byte[]) internal exception", ex2);
				throw;
			}
		}

		public void InsertTextBlock(string name)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.InsertTextBlock({0})", name));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				this.state.InsertTextBlock(this, name, -1);
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.InsertTextBlock(string) internal exception", ex2);
				throw;
			}
		}

		public void InsertTextBlock(string name, int position)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.InsertTextBlock({0}, {1})", name, position));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				this.state.InsertTextBlock(this, name, position);
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.InsertTextBlock(string) internal exception", ex2);
				throw;
			}
		}

		/// <summary>
		/// Ready and the document states pass the text to the engine; other states throw
		/// invalid-state.
		/// </summary>
		public void EmulateSpeechRecognition(string text)
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Reporting.EmulateSpeechRecognition({0})", text));
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				lock (Reporting.syncRoot)
				{
					this.state.EmulateSpeechRecognition(this, text);
				}
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				// Non-PELVOVANExceptionBase exceptions whose type name contains PELVOVAN are still
				// converted to public exceptions, matching by name rather than by type.
				if (ex2.GetType().ToString().Contains("PELVOVAN"))
				{
					throw ObjectConverter.ConvertInternalExceptionToPublic(ex2);
				}
				PELVOVANContainer.CurrentLog.Error(string.Format("Reporting.EmulateSpeechRecognition({0}) internal exception", text), ex2);
				throw;
			}
		}

		/// <summary>
		/// Only the document states answer; the engine's set is returned as it is.
		/// </summary>
		public ISet<string> ListUnknownWords()
		{
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Reporting.ListUnknownWords()");
			ReportingBootstrapper.AbortManager.CheckConsistency();
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				lock (Reporting.syncRoot)
				{
					return this.state.ListUnknownWords(this);
				}
			}
			catch (PELVOVANExceptionBase ex)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
			}
			catch (Exception ex2)
			{
				PELVOVANContainer.CurrentLog.Error("Reporting.ListUnknownWords internal exception", ex2);
				throw;
			}
		}

		/// <summary>
		/// Standard dispose pattern. After cleanup the finalizer is suppressed, so the not-disposed
		/// report is never raised for this instance.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Reaches the recognizer only in plain FrontendRecognition mode, not the remote mode, and
		/// only when the engine is a ReportingRecognizer. In every other case the call does
		/// nothing.
		/// </summary>
		internal void _FailSafeTest(Guid clientGuid, int failSafeHash)
		{
			ReportingBootstrapper.AbortManager.CheckConsistency();
			if (this.reportingInternal != null && this.reportingInternal.ReportingMode == ReportingModes.FrontendRecognition)
			{
				ReportingRecognizer reportingRecognizer = this.reportingInternal as ReportingRecognizer;
				if (reportingRecognizer != null)
				{
					reportingRecognizer._FailSafeTest(clientGuid, failSafeHash);
				}
			}
		}

		/// <summary>
		/// Translates a public control event into the engine's event type and forwards it. Without
		/// an engine the event is dropped. Before forwarding, a desktop-window foreground request
		/// may be made.
		/// </summary>
		internal void _controls_ReportingControlEvent(object sender, ReportingControlEventArgs e)
		{
			PELVOVANContainer.CurrentLog.Info(string.Format("_controls_ReportingControlEvent caught ({0}, {1}).", e.Source, e.Value));
			ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
			try
			{
				if (this.reportingInternal != null)
				{
					// All conditions must hold for the foreground request: a remote session, a
					// bound word control, one of the record, play, fast-forward or rewind buttons,
					// text-cursor sync enabled or the record button, and a kernel major version
					// below 10. For example, PlayButton with sync on and version 6 qualifies. The
					// same button with sync off does not, and version 10 never does.
					bool flag = SystemParameters.IsRemoteSession && this.reportingInternal.UiElementController != null && this.reportingInternal.UiElementController.IsWordBound && (e.Source == ReportingControlItemTypes.RecordButton || e.Source == ReportingControlItemTypes.PlayButton || e.Source == ReportingControlItemTypes.FastForwardButton || e.Source == ReportingControlItemTypes.RewindButton) && (this.playbackOptions.SynchronizeWithTextCursor || e.Source == ReportingControlItemTypes.RecordButton) && SystemInformationArchitecture.GetMajorVersionFromKernel32() < 10;
					if (flag)
					{
						PELVOVANContainer.CurrentLog.Info(string.Format("About to bring current window to the front, hoping we get foreground rights (Version is {0}, IsServer is {1})", SystemInformationArchitecture.GetMajorVersionFromKernel32(), SystemInformation.Instance.IsServerOS));
						if (!SharedCode.ForceSetForegroundWindow(NativeMethods.GetDesktopWindow(), IntPtr.Zero))
						{
							PELVOVANContainer.CurrentLog.Info("ForceSetForegroundWindow denied!");
						}
					}
					// The public range is copied into a new Range of the type the engine's event
					// arguments expect. Every other source passes its value unchanged.
					if (e.Source == ReportingControlItemTypes.CutFromToButton)
					{
						PELVOVAN.Range range = (PELVOVAN.Range)e.Value;
						Range range2 = new Range
						{
							Start = range.Start,
							End = range.End
						};
						this.reportingInternal._controls_ReportingControlEvent(sender, new PELVOVAN.ReportingInternal.ReportingControlEventArgs
						{
							Source = e.Source,
							Value = range2
						});
					}
					else
					{
						this.reportingInternal._controls_ReportingControlEvent(sender, new PELVOVAN.ReportingInternal.ReportingControlEventArgs
						{
							Source = e.Source,
							Value = e.Value
						});
					}
				}
			}
			catch (PELVOVAN.ReportingInternal.Exceptions.PELVOVANNotAllowedException ex)
			{
				throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException(ex);
			}
			catch (PELVOVANExceptionBase ex2)
			{
				throw ObjectConverter.ConvertInternalExceptionToPublic(ex2);
			}
			catch (Exception ex3)
			{
				PELVOVANContainer.CurrentLog.Error("_controls_ReportingControlEvent internal exception", ex3);
				throw;
			}
		}

		/// <summary>
		/// Handler for the engine's SetControlItemValue event. The internal item type becomes the
		/// public enum by numeric value, and the same key and value go to every control, each call
		/// timed and logged.
		/// </summary>
		internal void SetControlItemValue(object sender, Internal.Core.SetControlItemValueEventArgs e)
		{
			ReportingControlItemTypes itemType = (ReportingControlItemTypes)e.ReportingControlItemType;
			KeyValuePair<string, object> keyValue = e.KeyValue;
			foreach (IReportingControl control in this.controls)
			{
				IReportingControl currentControl = control;
				Timing.CallAndLogDuration(delegate
				{
					currentControl.SetControlItemValue(itemType, keyValue);
				}, string.Format("control.SetControlItemValue({0}, {1})", e.ReportingControlItemType, e.KeyValue));
			}
		}

		/// <summary>
		/// Removes every handler that AssembleReportingMode and CreateReportingInternal attached,
		/// before disposing the engine, so events raised while it shuts down no longer reach this
		/// instance. The field is then nulled, which makes a repeated call do nothing.
		/// </summary>
		internal void UnloadReportingInternal()
		{
			if (this.reportingInternal != null)
			{
				this.reportingInternal.Command -= new EventHandler<Internal.Core.CommandEventArgs>(this.OnCommand);
				this.reportingInternal.StateChanged -= new EventHandler<SessionStateEventArgs>(this.OnStateChanged);
				this.reportingInternal.SetControlItemValue -= new EventHandler<Internal.Core.SetControlItemValueEventArgs>(this.SetControlItemValue);
				this.reportingInternal.ReportingGroupChanged -= new Func<string, bool>(this.OnReportingGroupChanged);
				this.reportingInternal.ProblemOccurred -= new EventHandler<Internal.Core.ProblemEventArgs>(this.OnProblemOccurred);
				this.reportingInternal.RemoteConnectionStateChanged -= new EventHandler<RecognizerConnectionStateChangedEventArgs>(this.OnRemoteConnectionStateChanged);
				if (this.reportingInternal is ReportingRecognizer)
				{
					((ReportingRecognizer)this.reportingInternal).HypothesisEvent -= new EventHandler<HypothesisEventArgs>(this._reportingInternal_OnHypothesis);
				}
				this.reportingInternal.Dispose();
				this.reportingInternal = null;
			}
		}

		/// <summary>
		/// Relays each hypothesis text to subscribers. The ShowRecognitionPreviews flag is not
		/// checked here.
		/// </summary>
		internal void _reportingInternal_OnHypothesis(object sender, HypothesisEventArgs e)
		{
			if (this.RecognitionPreviewEvent != null)
			{
				this.RecognitionPreviewEvent(this, new RecognitionPreviewsEventArgs
				{
					Text = e.Text
				});
			}
		}

		internal void DumpContent()
		{
		}

		/// <summary>
		/// Static relay. Invoking with no subscribers is skipped by the null check.
		/// </summary>
		private static void OnUnhandledExceptionInternal(object sender, UnhandledExceptionEventArgs e)
		{
			if (Reporting.UnhandledExceptionEventStore != null)
			{
				Reporting.UnhandledExceptionEventStore(sender, e);
			}
		}

		/// <summary>
		/// Sets the picker's "selected" value on every control. In Correction mode nothing is set.
		/// An empty or null name is logged as an error instead.
		/// </summary>
		private void UpdateReportingGroupPicker(string reportingGroupName)
		{
			foreach (IReportingControl control in this.controls)
			{
				if (this.ReportingMode != ReportingModes.Correction)
				{
					if (!string.IsNullOrEmpty(reportingGroupName))
					{
						IReportingControl currentControl = control;
						Timing.CallAndLogDuration(delegate
						{
							currentControl.SetControlItemValue(ReportingControlItemTypes.ReportingGroupPicker, new KeyValuePair<string, object>("selected", reportingGroupName));
						}, string.Format("control.SetControlItemValue({0}, {1})", ReportingControlItemTypes.ReportingGroupPicker, reportingGroupName));
					}
					else
					{
						PELVOVANContainer.CurrentLog.Error("ReportingGroup changed to empty string?!");
					}
				}
			}
		}

		/// <summary>
		/// Clears the shared synchronization context and the UI-thread registration, then tears
		/// down in order. The engine is unloaded first, before the sound control and UI controller
		/// that were passed to it. Disposed members are nulled, so a second call skips them.
		/// </summary>
		private void Dispose(bool disposing)
		{
			PELVOVANContainer.ReportingSynchronizationContext = null;
			ReportingBootstrapper.ThreadSafetyManager.UnregisterUIThread();
			ReportingBootstrapper.UnhandledExceptionEventInternal -= new EventHandler<UnhandledExceptionEventArgs>(Reporting.OnUnhandledExceptionInternal);
			this.UnloadReportingInternal();
			if (this.dataAccessScope != null)
			{
				this.dataAccessScope.Dispose();
				this.dataAccessScope = null;
			}
			if (this.uiElementController != null)
			{
				this.uiElementController.Dispose();
				this.uiElementController = null;
			}
			if (this.controls != null)
			{
				this.controls.Clear();
			}
			if (this.soundControl != null)
			{
				this.soundControl.Dispose();
				this.soundControl = null;
			}
			this.controls = null;
			this.state = null;
		}

		/// <summary>
		/// Only the engine's CustomCommandEventArgs is accepted; any other argument type throws
		/// ArgumentException back to the engine. The four fields are copied into a public argument
		/// object before subscribers run.
		/// </summary>
		private void OnCommand(object sender, Internal.Core.CommandEventArgs e)
		{
			Internal.Core.CustomCommandEventArgs customCommandEventArgs = e as Internal.Core.CustomCommandEventArgs;
			if (customCommandEventArgs == null)
			{
				string message = string.Format("Wrong type of event argument delivered, Type = {0}.", e.GetType());
				throw new ArgumentException(message, "e");
			}
			CommandEventArgs e2 = new CommandEventArgs
			{
				RuleId = customCommandEventArgs.RuleId,
				RuleName = customCommandEventArgs.RuleName,
				Text = customCommandEventArgs.Text,
				CommandInfoXML = customCommandEventArgs.CommandInfoXML
			};
			if (this.CommandEvent != null)
			{
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("CommandEvent << fires");
				this.CommandEvent(this, e2);
				PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("CommandEvent >> fires");
			}
		}

		/// <summary>
		/// Copies reason and details into the public arguments. With no subscriber the problem is
		/// logged as an error and otherwise lost.
		/// </summary>
		private void OnProblemOccurred(object sender, Internal.Core.ProblemEventArgs e)
		{
			string message = string.Format("ProblemOccurred << fires (Problem: {0}, Details: {1})", e.Reason.ToString(), e.Details);
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(message);
			if (this.ProblemEvent != null)
			{
				this.ProblemEvent(this, new ProblemEventArgs
				{
					Reason = e.Reason,
					Details = e.Details
				});
			}
			else
			{
				PELVOVANContainer.CurrentLog.Error("ProblemOccurred raised but callback is null");
			}
			PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("ProblemOccurred >> fires");
		}

		private void OnRemoteConnectionStateChanged(object sender, RecognizerConnectionStateChangedEventArgs e)
		{
			// The internal states are matched to the public ones by meaning; Idle (nothing connected yet) is Invalid.
			switch (e.RecognizerConnectionState)
			{
				case RecognizerConnectionState.Connected:
					this.statusInformation.RemoteConnection = RemoteConnectionStates.Connected;
					break;
				case RecognizerConnectionState.Reconnecting:
					this.statusInformation.RemoteConnection = RemoteConnectionStates.Reconnecting;
					break;
				case RecognizerConnectionState.NotConnected:
					this.statusInformation.RemoteConnection = RemoteConnectionStates.Disconnected;
					break;
				default:
					this.statusInformation.RemoteConnection = RemoteConnectionStates.Invalid;
					break;
			}
		}

		/// <summary>
		/// Handler for engine state changes. It maps the engine state onto a state object and
		/// switches to it through ChangeState. Then it tells every control the old and new public
		/// states and which items to disable. Controls are notified even when ChangeState
		/// suppresses the switch. The handler is attached only while an engine exists, which is why
		/// it uses reportingInternal without a null check.
		/// </summary>
		private void OnStateChanged(object sender, SessionStateEventArgs e)
		{
			ReportingStates newState = StateConverter.SessionToReporting(e.NewState);
			ReportingStates oldState = StateConverter.SessionToReporting(e.OldState);
			switch (e.NewState)
			{
			case SessionStates.NotInitialized:
				this.ChangeState(Reporting.InitializedState.GetInstance());
				break;
			case SessionStates.Ready:
				this.ChangeState(Reporting.ReadyState.GetInstance());
				break;
			case SessionStates.Listening:
				this.ChangeState(Reporting.ListeningState.GetInstance());
				break;
			case SessionStates.Idle:
			case SessionStates.SessionRecord:
			case SessionStates.SessionPlayback:
			case SessionStates.Rewinding:
			case SessionStates.Winding:
			case SessionStates.Stopping:
			case SessionStates.Processing:
				// Every document sub-state uses DocumentState, which keeps the specific sub-state
				// as its State value.
				this.ChangeState(Reporting.DocumentState.GetInstance(e.NewState));
				break;
			}
			PELVOVANContainer.CurrentLog.Info("OnStateChanged:List<ReportingControlItemTypes>():");
			// The sync buttons are disabled whenever the engine reports it cannot align audio with
			// text, on top of the list for this state and mode.
			List<ReportingControlItemTypes> disabledControls = ReportingControlCollection.GetControlsToDisable(newState, this.ReportingMode);
			if (!this.reportingInternal.CanSynchronizeAudioWithText)
			{
				disabledControls.Add(ReportingControlItemTypes.SyncAudioToTextButton);
				disabledControls.Add(ReportingControlItemTypes.SyncTextToAudioButton);
			}
			foreach (IReportingControl control in this.controls)
			{
				IReportingControl currentControl = control;
				string description = string.Format("control.ReportingStateChanged({0}, {1})", oldState, newState);
				Timing.CallAndLogDuration(delegate
				{
					currentControl.ReportingStateChanged(oldState, newState, disabledControls);
				}, description);
			}
		}

		/// <summary>
		/// Callback the engine uses to request a group change. Failures are logged and reported as
		/// false instead of being thrown into the engine. The lock is re-entrant if the engine
		/// calls this from inside a locked public call.
		/// </summary>
		private bool OnReportingGroupChanged(string reportingGroupName)
		{
			lock (Reporting.syncRoot)
			{
				try
				{
					this.state.RequestReportingGroupChange(this, reportingGroupName);
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error("RequestReportingGroupChange internal exception", ex);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Moves to a new state, unless the engine reports its session locked. While locked, only
		/// SessionIdle, SessionStopping and Ready are accepted. For example, a request for
		/// Listening on a locked session is logged and ignored. Re-entering the same state object
		/// outside a session switch is logged (info for SessionIdle, error otherwise), but the
		/// assignment still happens.
		/// </summary>
		private void ChangeState(Reporting.ReportingState newState)
		{
			lock (Reporting.syncRoot)
			{
				bool sessionIsLocked = false;
				bool changeAllowed = true;
				if (this.reportingInternal != null)
				{
					sessionIsLocked = this.reportingInternal.IsSessionLocked();
					changeAllowed = (!sessionIsLocked || newState.State == ReportingStates.SessionIdle || newState.State == ReportingStates.SessionStopping || newState.State == ReportingStates.Ready);
				}
				if (changeAllowed)
				{
					if (this.state == newState && !this.reportingInternal.SwitchingSession)
					{
						if (newState.State == ReportingStates.SessionIdle)
						{
							PELVOVANContainer.CurrentLog.Info(string.Format("Not an actual state change, already in {0}", newState.State));
						}
						else
						{
							PELVOVANContainer.CurrentLog.Error(string.Format("Not an actual state change, already in {0}, this may be a bug!", newState.State));
						}
					}
					// statusInformation is updated together with the state, so
					// CurrentState.Reporting always names the state object in use.
					ReportingStates previousState = this.state.State;
					this.state = newState;
					this.statusInformation.Reporting = newState.State;
					PELVOVANContainer.CurrentLog.Info(string.Format("Reporting state change: {0} -> {1}", previousState, newState.State));
				}
				else
				{
					PELVOVANContainer.CurrentLog.Info(string.Format("Reporting state change suppressed (change allowed: {0}), remaining in state {1} instead of requested change to {2}", changeAllowed, this.state.State, newState.State));
				}
			}
		}

		/// <summary>
		/// Without an engine the value waits for CreateReportingInternal. The public enum name must
		/// also exist, matched case-sensitively, in the internal UILanguages enum, or an
		/// internal-error exception is thrown.
		/// </summary>
		private void UpdateUILanguage()
		{
			if (this.reportingInternal == null)
			{
				return;
			}
			PELVOVAN.Internal.Common.UILanguages lang;
			if (Enum.TryParse<PELVOVAN.Internal.Common.UILanguages>(this.uiLanguage.ToString(), false, out lang))
			{
				this.reportingInternal.UILanguage = this.uiLanguage;
				return;
			}
			throw new PELVOVAN.Exceptions.PELVOVANInternalErrorException(string.Format("Cannot translate UILanguage from GUI to common value, lang = {0}.", this.uiLanguage));
		}

		private static void PumpMessages(object state)
		{
			PelvovanWin32Imports.MessagePump();
		}

		/// <summary>
		/// Base of the state objects. Each operation throws invalid-state through Fail unless a
		/// subclass overrides it. The exceptions are State (Initialized), IsRecognitionTopicActive
		/// (false) and ReleaseInstance, which disposes through ReportingFactory. Subclasses are
		/// shared across all Reporting instances and hold no per-instance data, except the
		/// sub-state kept by DocumentState.
		/// </summary>
		private abstract class ReportingState
		{
			/// <summary>
			/// Shared by every GetInstance, so creation of the cached state objects is serialized
			/// across all state classes.
			/// </summary>
			protected static readonly object InstanceLock = new object();

			protected ReportingState()
			{
			}

			public virtual ReportingStates State
			{
				get
				{
					return ReportingStates.Initialized;
				}
			}

			public virtual void LogOn(Reporting reporting, string userName, string password, bool omitCredentialCheck)
			{
				this.Fail("LogOn");
			}

			public virtual void LogOn(Reporting reporting)
			{
				this.Fail("LogOn Initial");
			}

			public virtual void LogOff(Reporting reporting)
			{
				this.Fail("LogOff");
			}

			public virtual void NewDocument(Reporting reporting, byte[] buffer, string bufferDataFormat)
			{
				this.Fail("NewDocument");
			}

			public virtual void OpenDocument(Reporting reporting, SpeechDocumentCore document, InternalBindUIDelegate<object> requestUIElement)
			{
				this.Fail("OpenDocument");
			}

			public virtual void CloseDocument(Reporting reporting)
			{
				this.Fail("CloseDocument");
			}

			public virtual SpeechDocumentCore RetrieveDocument(Reporting reporting, bool finalSave)
			{
				this.Fail("RetrieveDocument");
				return null;
			}

			/// <summary>
			/// Default release, used by Initialized and LoadingProfile. It asks ReportingFactory to
			/// dispose the instance only when the factory reports one instantiated.
			/// </summary>
			public virtual void ReleaseInstance(Reporting reporting)
			{
				if (ReportingFactory.IsReportingInstantiated())
				{
					ReportingFactory.Dispose(reporting);
				}
			}

			public virtual void AddUIElement(Reporting reporting, object uiElement, string editMode, IList<string> commands)
			{
				this.Fail("AddUIElement");
			}

			public virtual void RemoveUIElement(Reporting reporting, object uiElement)
			{
				this.Fail("RemoveUIElement");
			}

			public virtual void EmulateSpeechRecognition(Reporting reporting, string text)
			{
				this.Fail("EmulateSpeechRecognition");
			}

			public virtual ISet<string> ListUnknownWords(Reporting reporting)
			{
				this.Fail("ListUnknownWords");
				return null;
			}

			public virtual void CloseSession(Reporting reporting)
			{
				this.Fail("CloseSession");
			}

			public virtual void SetDictationState(Reporting reporting, bool active)
			{
				this.Fail("SetDictationState");
			}

			public virtual bool IsRecognitionTopicActive(Reporting reporting)
			{
				return false;
			}

			public virtual void AssembleReportingMode(Reporting reporting, ReportingModes mode)
			{
				this.Fail("AssembleReportingMode");
			}

			public virtual void SetUpTextBlocks(Reporting reporting, string filter)
			{
				this.Fail("SetUpTextBlocks");
			}

			public virtual void RequestReportingGroupChange(Reporting reporting, string reportingGroupName)
			{
				this.Fail("RequestReportingGroupChange");
			}

			public virtual void RecordingDeviceChanged(Reporting reporting, RecordingDevice device)
			{
				this.Fail("RecordingDeviceChanged");
			}

			public virtual void AudioInputChanged(Reporting reporting, string audioFile, InputDeviceType inputDeviceType)
			{
				this.Fail("AudioInputChanged");
			}

			public virtual void PlaybackDeviceChanged(Reporting reporting, PlaybackDevice device)
			{
				this.Fail("PlaybackDeviceChanged");
			}

			public virtual void InsertTextBlock(Reporting reporting, byte[] content, int position)
			{
				this.Fail("InsertTextBlock");
			}

			public virtual void InsertTextBlock(Reporting reporting, string name, int position)
			{
				this.Fail("InsertTextBlock (name)");
			}

			public virtual void CutFromTo(Reporting reporting, long from, long to)
			{
				this.Fail("CutFromTo");
			}

			/// <summary>
			/// The exception carries the requested action's name and this state's State. For
			/// example, LogOff while Initialized reports "LogOff" with Initialized.
			/// </summary>
			protected void Fail(string action)
			{
				throw new PELVOVAN.Exceptions.PELVOVANInvalidStateException("Action not allowed at this moment.", action, this.State);
			}

			protected void Transition(Reporting reporting, Reporting.ReportingState newState)
			{
				reporting.ChangeState(newState);
			}

			/// <summary>
			/// Used when a logon step fails. If an engine exists, its session is closed and the
			/// engine unloaded. The instance then returns to Initialized unless statusInformation
			/// already says Initialized. It checks statusInformation rather than the state field
			/// because this state object is shared and may not be the current one.
			/// </summary>
			protected virtual void Cleanup(Reporting reporting)
			{
				if (reporting.reportingInternal != null)
				{
					reporting.reportingInternal.CloseSession();
					reporting.UnloadReportingInternal();
				}
				if (reporting.CurrentState.Reporting != ReportingStates.Initialized)
				{
					this.Transition(reporting, Reporting.InitializedState.GetInstance());
				}
			}
		}

		/// <summary>
		/// Held while the engine aborts. Every operation except ReleaseInstance throws.
		/// </summary>
		private sealed class AbortingState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private AbortingState()
			{
			}

			/// <summary>
			/// Double-checked creation: the volatile field is read once without the lock, then
			/// rechecked under InstanceLock, so concurrent first calls create a single object. The
			/// other singleton states follow the same pattern.
			/// </summary>
			public static Reporting.ReportingState GetInstance()
			{
				if (Reporting.AbortingState.instance == null)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.AbortingState.instance == null)
						{
							Reporting.AbortingState.instance = new Reporting.AbortingState();
						}
					}
				}
				return Reporting.AbortingState.instance;
			}

			public override ReportingStates State
			{
				get
				{
					return ReportingStates.Aborting;
				}
			}

			/// <summary>
			/// Empty, so a second AbortSession during an abort only registers with AbortManager and
			/// releases nothing.
			/// </summary>
			public override void ReleaseInstance(Reporting reporting)
			{
			}
		}

		/// <summary>
		/// Starting state, and the state returned to after LogOff, Cleanup or release. It accepts
		/// logon, UI binding before logon, group names and device notifications.
		/// </summary>
		private sealed class InitializedState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private InitializedState()
			{
			}

			public static Reporting.ReportingState GetInstance()
			{
				if (Reporting.InitializedState.instance == null)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.InitializedState.instance == null)
						{
							Reporting.InitializedState.instance = new Reporting.InitializedState();
						}
					}
				}
				return Reporting.InitializedState.instance;
			}

			public override ReportingStates State
			{
				get
				{
					return ReportingStates.Initialized;
				}
			}

			/// <summary>
			/// Any failure, including an authentication or rights error, runs Cleanup before
			/// rethrowing. The engine built by AssembleReportingMode is unloaded, so a new LogOn
			/// starts from a clean Initialized state.
			/// </summary>
			public override void LogOn(Reporting r, string userName, string password, bool omitCredentialCheck)
			{
				try
				{
					User user = Reporting.InitializedState.Authenticate(r, userName, password, omitCredentialCheck);
					Reporting.InitializedState.CheckUserRights(r, userName, user);
					r.reportingInternal.SetCurrentUser(user);
					this.Transition(r, Reporting.LoggedOnState.GetInstance());
				}
				catch
				{
					this.Cleanup(r);
					throw;
				}
			}

			/// <summary>
			/// No engine exists yet, so the element goes to this instance's own controller, which
			/// the engine is later built with.
			/// </summary>
			public override void AddUIElement(Reporting r, object uiElement, string editMode, IList<string> commands)
			{
				r.uiElementController.AddUIElement(uiElement, (EditModes)Enum.Parse(typeof(EditModes), editMode, true), commands);
			}

			public override void RemoveUIElement(Reporting r, object uiElement)
			{
				if (uiElement != null)
				{
					r.uiElementController.RemoveUIElement(uiElement);
				}
			}

			/// <summary>
			/// The engine gets the shared playback options and then every handler, each removed
			/// again in UnloadReportingInternal. If creation or wiring fails, Cleanup unloads
			/// whatever was set.
			/// </summary>
			public override void AssembleReportingMode(Reporting r, ReportingModes mode)
			{
				try
				{
					Reporting.InitializedState.CreateReportingInternal(r, mode);
					r.reportingInternal.PlaybackOptions = r.internalPlaybackOptions;
					r.reportingInternal.Command += new EventHandler<Internal.Core.CommandEventArgs>(r.OnCommand);
					r.reportingInternal.StateChanged += new EventHandler<SessionStateEventArgs>(r.OnStateChanged);
					r.reportingInternal.SetControlItemValue += new EventHandler<Internal.Core.SetControlItemValueEventArgs>(r.SetControlItemValue);
					r.reportingInternal.ReportingGroupChanged += new Func<string, bool>(r.OnReportingGroupChanged);
					r.reportingInternal.ProblemOccurred += new EventHandler<Internal.Core.ProblemEventArgs>(r.OnProblemOccurred);
					r.reportingInternal.RemoteConnectionStateChanged += new EventHandler<RecognizerConnectionStateChangedEventArgs>(r.OnRemoteConnectionStateChanged);
				}
				catch
				{
					this.Cleanup(r);
					throw;
				}
			}

			/// <summary>
			/// Nothing to switch yet; the name is kept for LoggedOnState.LogOn.
			/// </summary>
			public override void RequestReportingGroupChange(Reporting r, string reportingGroupName)
			{
				r.ReportingGroupNameForLogon = reportingGroupName;
			}

			/// <summary>
			/// No engine exists, so device changes need no action in this state.
			/// </summary>
			public override void RecordingDeviceChanged(Reporting reporting, RecordingDevice device)
			{
			}

			public override void PlaybackDeviceChanged(Reporting reporting, PlaybackDevice device)
			{
			}

			public override void AudioInputChanged(Reporting reporting, string audioFile, InputDeviceType inputDeviceType)
			{
			}

			/// <summary>
			/// Correction and DigitalDictation accept an editor or an author. Every other mode
			/// needs an author, and also a set audio source and playback device. For example, an
			/// editor-only user in FrontendRecognition gets InsufficientRights; an author without
			/// an audio source gets NotSet for AudioInput.
			/// </summary>
			private static void CheckUserRights(Reporting reporting, string userName, User user)
			{
				if (reporting.ReportingMode == ReportingModes.Correction || reporting.ReportingMode == ReportingModes.DigitalDictation)
				{
					if (!user.IsEditor && !user.IsAuthor)
					{
						throw new PELVOVAN.Exceptions.PELVOVANUserLogonException(userName, AuthenticationResult.InsufficientRights);
					}
				}
				else
				{
					if (!user.IsAuthor)
					{
						throw new PELVOVAN.Exceptions.PELVOVANUserLogonException(userName, AuthenticationResult.InsufficientRights);
					}
					if (reporting.AudioSource == null)
					{
						throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.NotSet, string.Empty, string.Empty, PELVOVAN.Exceptions.DeviceTypes.AudioInput);
					}
					if (reporting.PlaybackDevice == null)
					{
						throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.NotSet, string.Empty, string.Empty, PELVOVAN.Exceptions.DeviceTypes.AudioOutput);
					}
				}
			}

			/// <summary>
			/// When omitCredentialCheck is false, the internal layer authenticates the user. When
			/// it is true, a local User with the editor role is created, and this is
			/// permitted only in Correction and DigitalDictation; any other mode throws.
			/// </summary>
			private static User Authenticate(Reporting reporting, string userName, string password, bool omitCredentialCheck)
			{
				User result = null;
				// The password is stored as UTF-16 bytes, since UnicodeEncoding is UTF-16. A null
				// password makes GetBytes throw ArgumentNullException.
				if (!omitCredentialCheck)
				{
					result = reporting.reportingInternal.AuthenticateUser(userName, password);
				}
				else
				{
					if (reporting.ReportingMode != ReportingModes.Correction && reporting.ReportingMode != ReportingModes.DigitalDictation)
					{
						throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException("OmitCredentialCheck is currently not supported for other modes than Corr/Dict!", PELVOVAN.Exceptions.NotAllowedReasons.WrongUsage);
					}
					result = new User(userName)
					{
						PasswordShadow = new UnicodeEncoding().GetBytes(password),
						Roles = UserRoles.Editor,
						Guid = new Guid(30583, 0, 0, new byte[8])
					};
				}
				return result;
			}

			/// <summary>
			/// Builds the engine for the mode. Both recognizer modes need an audio input, get the
			/// server address, and attach the hypothesis handler. DigitalDictation also needs an
			/// input and gets the credential flag. Correction needs no audio input. Each new engine
			/// then receives the stored UI language.
			/// </summary>
			private static void CreateReportingInternal(Reporting reporting, ReportingModes mode)
			{
				switch (mode)
				{
				case ReportingModes.FrontendRecognition:
				case ReportingModes.FrontendRecognitionRemote:
					if (reporting.soundControl.IsAudioInputSet)
					{
						reporting.reportingInternal = new ReportingRecognizer(reporting.soundControl, reporting.uiElementController, mode, reporting.recognizerConfiguration);
						((ReportingRecognizer)reporting.reportingInternal).HypothesisEvent += new EventHandler<HypothesisEventArgs>(reporting._reportingInternal_OnHypothesis);
					}
					else
					{
						throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.NotSet, string.Empty, string.Empty, PELVOVAN.Exceptions.DeviceTypes.AudioInput);
					}
					break;
				case ReportingModes.DigitalDictation:
					if (!reporting.soundControl.IsAudioInputSet)
					{
						throw new PELVOVAN.Exceptions.PELVOVANAudioDeviceException(PELVOVAN.Exceptions.AudioDeviceExceptionReasons.NotSet, string.Empty, string.Empty, PELVOVAN.Exceptions.DeviceTypes.AudioInput);
					}
					reporting.reportingInternal = new ReportingDictation(reporting.soundControl);
					reporting.reportingInternal.OmitCredentialCheck = reporting.omitCredentialCheck;
					break;
				case ReportingModes.Correction:
					reporting.reportingInternal = new ReportingCorrection(reporting.soundControl, reporting.uiElementController);
					break;
				}
				reporting.UpdateUILanguage();
			}
		}

		/// <summary>
		/// Entered when the engine reports Listening. New or opened documents go to the engine, and
		/// a playback device can be switched.
		/// </summary>
		private sealed class ListeningState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private ListeningState()
			{
			}

			public static Reporting.ReportingState GetInstance()
			{
				if (Reporting.ListeningState.instance == null)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.ListeningState.instance == null)
						{
							Reporting.ListeningState.instance = new Reporting.ListeningState();
						}
					}
				}
				return Reporting.ListeningState.instance;
			}

			public override ReportingStates State
			{
				get
				{
					return ReportingStates.Listening;
				}
			}

			public override void NewDocument(Reporting r, byte[] buffer = null, string bufferDataFormat = null)
			{
				r.reportingInternal.NewDocument(buffer, bufferDataFormat);
			}

			public override void OpenDocument(Reporting r, SpeechDocumentCore document, InternalBindUIDelegate<object> requestUIElement)
			{
				r.reportingInternal.OpenDocument(document, requestUIElement);
			}

			/// <summary>
			/// Moves to Aborting, aborts the engine, returns to LoggedOn and then runs the base
			/// factory release.
			/// </summary>
			public override void ReleaseInstance(Reporting r)
			{
				this.Transition(r, Reporting.AbortingState.GetInstance());
				r.reportingInternal.Abort();
				this.Transition(r, Reporting.LoggedOnState.GetInstance());
				base.ReleaseInstance(r);
			}

			/// <summary>
			/// A null device is passed on as null, not converted.
			/// </summary>
			public override void PlaybackDeviceChanged(Reporting r, PlaybackDevice device)
			{
				r.reportingInternal.SwitchPlaybackDevice((device != null) ? device.ToCoreAudioDevice() : null);
			}

			public override void AddUIElement(Reporting r, object uiElement, string editMode, IList<string> commands)
			{
				r.reportingInternal.UiElementController.AddUIElement(uiElement, (EditModes)Enum.Parse(typeof(EditModes), editMode, true), commands);
			}

			public override void RemoveUIElement(Reporting r, object uiElement)
			{
				if (uiElement != null)
				{
					r.uiElementController.RemoveUIElement(uiElement);
				}
			}
		}

		/// <summary>
		/// Entered at the start of LoggedOnState.LogOn while the group and session are being
		/// loaded. It allows UI binding, text blocks, new documents and device changes, but refuses
		/// group changes.
		/// </summary>
		private sealed class LoadingProfileState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private LoadingProfileState()
			{
			}

			public static Reporting.ReportingState GetInstance()
			{
				if (Reporting.LoadingProfileState.instance == null)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.LoadingProfileState.instance == null)
						{
							Reporting.LoadingProfileState.instance = new Reporting.LoadingProfileState();
						}
					}
				}
				return Reporting.LoadingProfileState.instance;
			}

			public override ReportingStates State
			{
				get
				{
					return ReportingStates.LoadingProfile;
				}
			}

			public override void AddUIElement(Reporting r, object uiElement, string editMode, IList<string> commands)
			{
				r.reportingInternal.UiElementController.AddUIElement(uiElement, (EditModes)Enum.Parse(typeof(EditModes), editMode, true), commands);
			}

			public override void RemoveUIElement(Reporting r, object uiElement)
			{
				if (uiElement != null)
				{
					r.uiElementController.RemoveUIElement(uiElement);
				}
			}

			public override void SetUpTextBlocks(Reporting r, string filter)
			{
				r.reportingInternal.SetUpTextBlocks(filter);
			}

			/// <summary>
			/// Rejected with WrongState, so a group change cannot interleave with the profile being
			/// loaded.
			/// </summary>
			public override void RequestReportingGroupChange(Reporting r, string reportingGroupName)
			{
				throw new PELVOVAN.Exceptions.PELVOVANNotAllowedException("Group change is not allowed while the Load Document is in progress.", PELVOVAN.Exceptions.NotAllowedReasons.WrongState);
			}

			public override void NewDocument(Reporting r, byte[] buffer = null, string bufferDataFormat = null)
			{
				r.reportingInternal.NewDocument(buffer, bufferDataFormat);
			}

			public override void PlaybackDeviceChanged(Reporting r, PlaybackDevice device)
			{
				r.reportingInternal.SwitchPlaybackDevice((device != null) ? device.ToCoreAudioDevice() : null);
			}

			public override void AudioInputChanged(Reporting r, string audioFile, InputDeviceType inputDeviceType)
			{
				try
				{
					r.reportingInternal.SwitchAudioInputFile(audioFile, inputDeviceType);
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error(string.Format("Reporting.SwitchAudioInputFile(string,InputDeviceType) error while processing in {0}", Reporting.LoadingProfileState.GetInstance().State), ex);
					throw;
				}
			}

			/// <summary>
			/// Clears the engine's user before the shared cleanup unloads the engine.
			/// </summary>
			protected override void Cleanup(Reporting reporting)
			{
				reporting.reportingInternal.SetCurrentUser(null);
				base.Cleanup(reporting);
			}
		}

		/// <summary>
		/// Reached after authentication and after the engine session closes in LogOff. The engine
		/// and user exist, but no session is running.
		/// </summary>
		private sealed class LoggedOnState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private LoggedOnState()
			{
			}

			public static Reporting.ReportingState GetInstance()
			{
				if (Reporting.LoggedOnState.instance == null)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.LoggedOnState.instance == null)
						{
							Reporting.LoggedOnState.instance = new Reporting.LoggedOnState();
						}
					}
				}
				return Reporting.LoggedOnState.instance;
			}

			public override ReportingStates State
			{
				get
				{
					return ReportingStates.LoggedOn;
				}
			}

			/// <summary>
			/// Moves to LoadingProfile first, then applies the group remembered during Initialized
			/// and starts the engine session. The picker is then updated with the group the engine
			/// actually reports. On failure, base Cleanup runs, not LoadingProfileState's, because
			/// this object is the LoggedOn state.
			/// </summary>
			public override void LogOn(Reporting r)
			{
				try
				{
					this.Transition(r, Reporting.LoadingProfileState.GetInstance());
					r.reportingInternal.SetReportingGroup(r.ReportingGroupNameForLogon);
					r.reportingInternal.InitSession();
					r.UpdateReportingGroupPicker(r.ReportingGroup);
				}
				catch
				{
					this.Cleanup(r);
					throw;
				}
			}

			/// <summary>
			/// Second half of LogOff: the engine is unloaded and the instance returns to
			/// Initialized.
			/// </summary>
			public override void CloseSession(Reporting r)
			{
				r.UnloadReportingInternal();
				this.Transition(r, Reporting.InitializedState.GetInstance());
			}

			/// <summary>
			/// Release in this state disposes no session. It clears the user, returns to
			/// Initialized and then runs the base factory release.
			/// </summary>
			public override void ReleaseInstance(Reporting r)
			{
				PELVOVANContainer.CurrentLog.Warn("Got ReleaseInstance while already in LoggedOn.");
				r.reportingInternal.SetCurrentUser(null);
				this.Transition(r, Reporting.InitializedState.GetInstance());
				base.ReleaseInstance(r);
			}

			public override void AddUIElement(Reporting r, object uiElement, string editMode, IList<string> commands)
			{
				r.reportingInternal.UiElementController.AddUIElement(uiElement, (EditModes)Enum.Parse(typeof(EditModes), editMode, true), commands);
			}

			public override void RemoveUIElement(Reporting r, object uiElement)
			{
				if (uiElement != null)
				{
					r.uiElementController.RemoveUIElement(uiElement);
				}
			}

			public override void RequestReportingGroupChange(Reporting r, string reportingGroupName)
			{
				r.reportingInternal.SetReportingGroup(reportingGroupName);
			}

			public override void SetUpTextBlocks(Reporting r, string filter)
			{
				r.reportingInternal.SetUpTextBlocks(filter);
			}

			public override void PlaybackDeviceChanged(Reporting r, PlaybackDevice device)
			{
				r.reportingInternal.SwitchPlaybackDevice(device.ToCoreAudioDevice());
			}

			public override void AudioInputChanged(Reporting r, string audioFile, InputDeviceType inputDeviceType)
			{
				try
				{
					r.reportingInternal.SwitchAudioInputFile(audioFile, inputDeviceType);
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error(string.Format("Reporting.SwitchAudioInputFile(string,InputDeviceType) error while processing in {0}", Reporting.LoggedOnState.GetInstance().State), ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Entered when the engine reports Ready: a session is open but no document is active.
		/// Documents, recognition emulation, group switches and LogOff are accepted here.
		/// </summary>
		private sealed class ReadyState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private ReadyState()
			{
			}

			public static Reporting.ReportingState GetInstance()
			{
				if (Reporting.ReadyState.instance == null)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.ReadyState.instance == null)
						{
							Reporting.ReadyState.instance = new Reporting.ReadyState();
						}
					}
				}
				return Reporting.ReadyState.instance;
			}

			public override ReportingStates State
			{
				get
				{
					return ReportingStates.Ready;
				}
			}

			/// <summary>
			/// First half of LogOff: the engine session closes, but the engine stays loaded until
			/// CloseSession runs in LoggedOn.
			/// </summary>
			public override void LogOff(Reporting r)
			{
				r.reportingInternal.CloseSession();
				this.Transition(r, Reporting.LoggedOnState.GetInstance());
			}

			public override void NewDocument(Reporting r, byte[] buffer = null, string bufferDataFormat = null)
			{
				r.reportingInternal.NewDocument(buffer, bufferDataFormat);
			}

			public override void OpenDocument(Reporting r, SpeechDocumentCore document, InternalBindUIDelegate<object> requestUIElement)
			{
				r.reportingInternal.OpenDocument(document, requestUIElement);
			}

			/// <summary>
			/// Unlike Listening and the document states, this override does not move on to LoggedOn
			/// after the abort.
			/// </summary>
			public override void ReleaseInstance(Reporting r)
			{
				this.Transition(r, Reporting.AbortingState.GetInstance());
				r.reportingInternal.Abort();
				base.ReleaseInstance(r);
			}

			public override void AddUIElement(Reporting r, object uiElement, string editMode, IList<string> commands)
			{
				r.reportingInternal.UiElementController.AddUIElement(uiElement, (EditModes)Enum.Parse(typeof(EditModes), editMode, true), commands);
			}

			public override void RemoveUIElement(Reporting r, object uiElement)
			{
				if (uiElement != null)
				{
					r.uiElementController.RemoveUIElement(uiElement);
				}
			}

			public override void EmulateSpeechRecognition(Reporting r, string text)
			{
				r.reportingInternal.EmulateSpeechRecognition(text);
			}

			public override void SetUpTextBlocks(Reporting r, string filter)
			{
				r.reportingInternal.SetUpTextBlocks(filter);
			}

			/// <summary>
			/// Group not found, user not assigned and invalid argument are rethrown with the
			/// session untouched. Any other failure first calls the public LogOff, which closes the
			/// session and unloads the engine under the re-entrant lock, and then rethrows the
			/// original exception.
			/// </summary>
			public override void RequestReportingGroupChange(Reporting r, string reportingGroupName)
			{
				try
				{
					r.reportingInternal.SwitchCurrentReportingGroup(reportingGroupName);
					r.UpdateReportingGroupPicker(reportingGroupName);
				}
				catch (Internal.DataManagement.Exceptions.PELVOVANReportingGroupNotFoundException)
				{
					throw;
				}
				catch (Internal.DataManagement.Exceptions.PELVOVANUserIsNotAssignedToReportingGroupException)
				{
					throw;
				}
				catch (PELVOVAN.ReportingInternal.Exceptions.PELVOVANInvalidArgumentException)
				{
					throw;
				}
				catch
				{
					r.LogOff();
					throw;
				}
			}

			public override void PlaybackDeviceChanged(Reporting r, PlaybackDevice device)
			{
				r.reportingInternal.SwitchPlaybackDevice((device != null) ? device.ToCoreAudioDevice() : null);
			}

			public override void AudioInputChanged(Reporting r, string audioFile, InputDeviceType inputDeviceType)
			{
				try
				{
					r.reportingInternal.SwitchAudioInputFile(audioFile, inputDeviceType);
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error(string.Format("Reporting.SwitchAudioInputFile(string,InputDeviceType) error while processing in {0}", Reporting.ReadyState.GetInstance().State), ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Represents every document sub-state with one class. The cached object is replaced
		/// whenever another sub-state is requested. Because ChangeState compares objects by
		/// reference, a repeat of the same sub-state is seen as no change.
		/// </summary>
		private sealed class DocumentState : Reporting.ReportingState
		{
			private static volatile Reporting.ReportingState instance;

			private readonly ReportingStates reportingState;

			private DocumentState(ReportingStates reportingState)
			{
				this.reportingState = reportingState;
			}

			/// <summary>
			/// Requests the object for Idle. If the cached object holds another sub-state, it is
			/// replaced, but the current state of a Reporting, kept in its own field, is
			/// unaffected.
			/// </summary>
			public static Reporting.ReportingState GetInstance()
			{
				return Reporting.DocumentState.GetInstance(SessionStates.Idle);
			}

			public override ReportingStates State
			{
				get
				{
					return this.reportingState;
				}
			}

			public static Reporting.ReportingState GetInstance(SessionStates sessionState)
			{
				ReportingStates reportingState = StateConverter.SessionToReporting(sessionState);
				// For example, Idle then SessionRecord creates two objects one after the other. A
				// second SessionRecord request returns the second object again.
				if (Reporting.DocumentState.instance == null || Reporting.DocumentState.instance.State != reportingState)
				{
					lock (Reporting.ReportingState.InstanceLock)
					{
						if (Reporting.DocumentState.instance == null || Reporting.DocumentState.instance.State != reportingState)
						{
							Reporting.DocumentState.instance = new Reporting.DocumentState(reportingState);
						}
					}
				}
				return Reporting.DocumentState.instance;
			}

			public override void CloseDocument(Reporting r)
			{
				r.reportingInternal.CloseDocument();
			}

			public override void ReleaseInstance(Reporting r)
			{
				this.Transition(r, Reporting.AbortingState.GetInstance());
				r.reportingInternal.Abort();
				this.Transition(r, Reporting.LoggedOnState.GetInstance());
				base.ReleaseInstance(r);
			}

			public override SpeechDocumentCore RetrieveDocument(Reporting r, bool finalSave = true)
			{
				return r.reportingInternal.RetrieveDocument(finalSave);
			}

			public override void EmulateSpeechRecognition(Reporting r, string text)
			{
				r.reportingInternal.EmulateSpeechRecognition(text);
			}

			public override ISet<string> ListUnknownWords(Reporting r)
			{
				return r.reportingInternal.ListUnknownWords();
			}

			public override void SetDictationState(Reporting r, bool active)
			{
				r.reportingInternal.SetDictationState(active);
			}

			public override bool IsRecognitionTopicActive(Reporting r)
			{
				return r.reportingInternal.IsRecognitionTopicActive;
			}

			public override void SetUpTextBlocks(Reporting r, string filter)
			{
				r.reportingInternal.SetUpTextBlocks(filter);
			}

			public override void AudioInputChanged(Reporting r, string audioFile, InputDeviceType inputDeviceType)
			{
				try
				{
					r.reportingInternal.SwitchAudioInputFile(audioFile, inputDeviceType);
				}
				catch (Exception ex)
				{
					PELVOVANContainer.CurrentLog.Error(string.Format("Reporting.SwitchAudioInputFile(string,InputDeviceType) error while processing in {0}", Reporting.DocumentState.GetInstance().State), ex);
					throw;
				}
			}

			/// <summary>
			/// -1 calls the engine overload without a position; any other value is passed as the
			/// position. An engine session-state error becomes a public invalid-state exception
			/// naming this sub-state.
			/// </summary>
			public override void InsertTextBlock(Reporting r, byte[] content, int position = -1)
			{
				try
				{
					if (position == -1)
					{
						r.reportingInternal.InsertTextBlock(content);
					}
					else
					{
						r.reportingInternal.InsertTextBlock(content, position);
					}
				}
				catch (Internal.Core.Exceptions.SessionStateException)
				{
					throw new PELVOVAN.Exceptions.PELVOVANInvalidStateException("Text block cannot be inserted at this moment.", "InsertTextBlock", this.State);
				}
			}

			/// <summary>
			/// Same position rule as the content overload. A missing block is rethrown as the
			/// public not-found exception with the same name.
			/// </summary>
			public override void InsertTextBlock(Reporting r, string name, int position = -1)
			{
				try
				{
					if (position == -1)
					{
						r.reportingInternal.InsertTextBlock(name);
					}
					else
					{
						r.reportingInternal.InsertTextBlock(name, position);
					}
				}
				catch (PELVOVAN.Reporting.Exceptions.PELVOVANTextBlockNotFoundException ex)
				{
					throw new PELVOVAN.Exceptions.PELVOVANTextBlockNotFoundException(ex.TextBlockName);
				}
				catch (Internal.Core.Exceptions.SessionStateException)
				{
					throw new PELVOVAN.Exceptions.PELVOVANInvalidStateException("Text block cannot be inserted at this moment.", "InsertTextBlock", this.State);
				}
			}

			public override void CutFromTo(Reporting r, long from, long to)
			{
				r.reportingInternal.CutFromTo(from, to);
			}
		}
	}
}
