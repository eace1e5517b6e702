using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.CentralRepository;

namespace PELVOVAN.Reporting.Interfaces
{
    /// <summary>
    /// The callee may assign the ref argument, which lets the caller supply the UI element created
    /// for the given type and name.
    /// </summary>
    public delegate void UIElementRequestDelegate<T>(Type type, string name, ref T o);

    /// <summary>
    /// Expected order: LogOn, bind UI elements, OpenSession, dictate, RetrieveDocument,
    /// CloseSession or AbortSession, release UI elements, LogOff.
    /// </summary>
    public interface IReporting
    {
        /// <summary>
        /// There is a new command event to be interpreted. <see cref="CommandEventArgs"/>
        /// </summary>
        event EventHandler<CommandEventArgs> CommandEvent;

        /// <summary>
        /// There is a problem event to be interpreted. <see cref="ProblemEventArgs"/>
        /// </summary>
        event EventHandler<ProblemEventArgs> ProblemEvent;

        /// <summary>
        /// There is a new recognition previews event to be interpreted. <see cref="RecognitionPreviewsEventArgs"/>
        /// </summary>
        event EventHandler<RecognitionPreviewsEventArgs> RecognitionPreviewEvent;

        /// <summary>
        /// Is a session open or not.
        /// </summary>
        bool IsSessionOpen { get; }

        /// <summary>
        /// The current state. <see cref="StatusInformation"/>
        /// </summary>
        StatusInformation CurrentState { get; }

        /// <summary>
        /// The selected reporting group.
        /// </summary>
        string ReportingGroup { get; set; }

        /// <summary>
        /// See <see cref="IReportingGrammarCollection"/>
        /// </summary>
        IReportingGrammarCollection Grammars { get; }

        /// <summary>
        /// Set global reco state.
        /// </summary>
        /// <remarks>Cannot be set when session is closed</remarks>
        bool IsRecognitionTopicActive { get; set; }

        /// <summary>
        /// See <see cref="IReportingTextBlockCollection"/>
        /// </summary>
        IReportingTextBlockCollection TextBlocks { get; }

        /// <summary>
        /// Gets or sets an actual content audio source. see <see cref="IAudioEndpoint"/>
        /// </summary>
        /// <remarks>Can only be set when no session is open</remarks>
        IAudioEndpoint AudioSource { get; set; }

        /// <summary>
        /// Gets or sets the audio playback device. see <see cref="IAudioEndpoint"/>
        /// </summary>
        /// <remarks>Can only be set when no session is open</remarks>
        IAudioEndpoint PlaybackDevice { get; set; }

        /// <summary>
        /// See<see cref="ReportingControlCollection"/>
        /// </summary>
        ReportingControlCollection Controls { get; }

        /// <summary>
        /// The server reporting mode. <see cref="ReportingModes"/>, retrieved when logged on.
        /// </summary>
        ReportingModes ReportingMode { get; }

        /// <summary>
        /// Playback settings for the current profile; there is no setter.
        /// </summary>
        PELVOVAN.PlaybackOptions PlaybackOptions { get; }

        /// <summary>
        /// The profile language. see <see cref="SpeechRecognitionLanguage"/>
        /// </summary>
        SpeechRecognitionLanguage SpeechRecognitionLanguage { get; }

        /// <summary>
        /// Is showing of recognition previews enabled? Default is true to stay backward compatible.
        /// Set to false (recommended), for better performance.
        /// if <see cref="ReportingModes.FrontendRecognitionRemote"/> show recognition previews will be forced false.
        /// </summary>
        bool ShowRecognitionPreviews { get; set; }

        /// <summary>
        /// Retrieves or sets the UILanguage.
        /// </summary>
        UILanguages UILanguage { get; set; }

        /// <summary>
        /// Open the logon of server and profile of speaker for rcg and log on to server.
        /// </summary>
        /// <param name="logonName">Name provided by server administrator</param>
        /// <param name="password">Password provided by server administrator, for READONLY mode password is empty string</param>
        /// <param name="mode">
        /// The reporting mode. Currently supported are: <see cref="ReportingModes.FrontendRecognition"/>,
        /// <see cref="ReportingModes.DigitalDictation"/> and <see cref="ReportingModes.FrontendRecognitionRemote"/>
        /// </param>
        /// <param name="omitCredentialsCheck">Used for "silent" mode login when we have logged successfully with this user/password on the active installation.</param>
        /// <param name="frontendRemoteServerURI">For <see cref="ReportingModes.FrontendRecognitionRemote"/> only.Frontend remote server has to be already running.</param>
        void LogOn(string logonName, string password, ReportingModes mode, bool omitCredentialsCheck, string frontendRemoteServerURI);

        /// <summary>
        /// Open a session with no transcription document for <see cref="ReportingModes.DigitalDictation"/>  or  <see cref="ReportingModes.FrontendRecognitionRemote"/> or a blank session for
        /// <see cref="ReportingModes.FrontendRecognition"/> and no call back is provided.
        /// </summary>
        void OpenSession();

        /// <summary>
        /// Open a session with a transcription document data for <see cref="ReportingModes.DigitalDictation"/>  or <see cref="ReportingModes.FrontendRecognitionRemote"/>.
        /// And no call back is provided.
        /// </summary>
        /// <param name="template">The template as byte array.</param>
        /// <param name="templateDataFormat">Specifies the mime type of the template. can be "RTF" or "TXT". </param>
        void OpenSession(byte[] template, string templateDataFormat);

        /// <summary>
        /// Open a session with transcription document for <see cref="ReportingModes.DigitalDictation"/> , for recognition session see other overloads.
        /// speechDocument can be null and in this case a call back is required!
        /// </summary>
        /// <param name="document">A transcription document of type <see cref="SpeechDocument"/></param>
        /// <param name="d">Call back for demand for ui element creation</param>
        void OpenSession(SpeechDocument document, UIElementRequestDelegate<object> d);

        /// <summary>
        /// Retrieves the status of the current session and returns it as a <see cref="SpeechDocument"/>.
        /// </summary>
        /// <param name="intermediateSave">if true the document is saved on server and the session is paused!
        /// If false the document is returned.</param>
        /// <remarks>
        /// *For digital dictation intermediate save set to true (can be used for intermediate saves) - all possible to alert the user for a session interruption.
        /// The session's state will be "interrupted_saved" and when session reopened and retrieve called again the state will
        /// be also "interrupted_saved". The session is "key" activated so when a key is pressed it will become active again...
        /// 
        /// **For digital dictation Retrieve is used to save the transcription right after the widget is closed.Steps (as example):
        /// Workflow opens the session (on dictation) -> The user dictates -> When widget is closed, Retrive is called with
        /// intermediateSave == false and the method returns with the document. The session is closed immediately after
        /// retrieval. The VisionXTextEditorUIElement has built-in support for digital dictation (autodetection is turned on by default)
        /// If the property is turned off make sure to call Retrieve after session is closed.
        /// 
        /// *For recognition mode - the transcription can be retrieved any time before the session is closed.
        /// 
        /// In no case call Retrieve 2 or more times consecutively.Possible results:
        /// 1. The first call will save and pause the session on server and the second call to timeout with exception.
        /// 2. The call will timeout with exception for both methods.
        /// The parameter can have changing affect on the session state (in addition to the retrieval). For instance 
        /// when we want to save the result on diconnect and then reconnect.
        /// </remarks>
        SpeechDocument RetrieveDocument(bool intermediateSave);

        /// <summary>
        /// Closes the current session.
        /// * For recognition - session saved on server.
        /// * For digital dictation - session muted on server.
        /// After session is closed resuming is possible.
        /// They session that was last closed is last opened...
        /// </summary>
        void CloseSession();

        /// <summary>
        /// Aborts the current session.
        /// * For recognition - session deleted from server.
        /// * For digital dictation - session muted on server. DIFFERENT THAN RecognitionClientUtil behavior.
        /// </summary>
        void AbortSession();

        /// <summary>
        /// Do a log off from the current server.
        /// </summary>
        void LogOff();

        /// <summary>
        /// Binds a ui element for speech.Call before open session.
        /// </summary>
        /// <param name="uiElement">The object to speech enable</param>
        /// <param name="editMode">The client edit mode.Valid string is "DESK".</param>
        /// <param name="cmdList"></param>
        void BindSpeechEnabledUIElement(object uiElement, string editMode = "DESK", IList<string> cmdList = null);

        /// <summary>
        /// Releases a bound ui element. Call after a session is closed.
        /// * The passed element has to be bound at that point otherwise exception.
        /// </summary>
        /// <param name="name">The element name</param>
        void ReleaseSpeechEnabledUIElement(string name);

        /// <summary>
        /// Activate\deactivate the state of the ui element(ms's).
        /// </summary>
        /// <param name="name">The element name</param>
        /// <param name="active">Passed element is active/ inactive.</param>
        void ActivateUIElement(string name, bool active);

        /// <summary>
        /// Retrieves the ui element's active state.
        /// </summary>
        /// <param name="name">The name of the element</param>
        /// <returns>When true the specified element is active</returns>
        bool GetUIElementActiveState(string name);

        /// <summary>
        /// Focus a ui element for dication or correction in desk edit mode.
        /// * Only one element can be focused at a time
        /// * Every ui element is focused right after creation.
        /// </summary>
        /// <param name="name">thee element name</param>
        void FocusUIElement(string name);

        /// <summary>
        /// The lock lasts until the returned object is disposed, so wrap the call in a using block.
        /// </summary>
        IDisposable LockUiElements(UiElementLockReasons reason);

        /// <summary>
        /// Set the sound to play when dictation starts and stops. Must be of type PCM 16kHz 16 bit mono.
        /// </summary>
        /// <param name="soundToPlayOnRecordStartPCM16kHz16bitMono">Sound before dictation start.</param> 
        /// <param name="soundToPlayOnRecordStopPCM16kHz16bitMono">Sound after dictation stop.</param> 
        void SetAudioFeedback(byte[] soundToPlayOnRecordStartPCM16kHz16bitMono, byte[] soundToPlayOnRecordStopPCM16kHz16bitMono);

        /// <summary>
        /// Retrieves the ui element's focused state
        /// </summary>
        /// <param name="name">The name of the element</param>
        /// <returns>When true the element is focused.</returns>
        bool GetUIElementFocusedState(string name);

        /// <summary>
        /// Loads the text block collection with its content.
        /// </summary>
        /// <param name="filter"></param>
        void SetUpTextBlocks(string filter);

        /// <summary>
        /// Insert a text block into the collection. At the end...
        /// </summary>
        /// <param name="content">The content for text block.</param>
        void InsertTextBlock(byte[] content);

        /// <summary>
        /// Insert a text block into the collection at specified position.
        /// </summary>
        /// <param name="content">The content for text block.</param>
        /// <param name="position">The position where to insert it.position is 0 based index.</param>
        void InsertTextBlock(byte[] content, int position);

        /// <summary>
        /// Insert a text block into the collection at the end.
        /// </summary>
        /// <param name="name">Valid Templatepack name.</param>
        void InsertTextBlock(string name);

        /// <summary>
        /// Insert a text block into the collection at specified position.
        /// </summary>
        /// <param name="name">Valid Templatepack name.</param>
        /// <param name="position">The position where to insert it.position is 0 based index.</param>
        void InsertTextBlock(string name, int position);

        /// <summary>
        /// Feeds text as if it had been spoken, without any audio input.
        /// </summary>
        void EmulateSpeechRecognition(string text);

        /// <summary>
        /// A set, so each unknown word is listed once.
        /// </summary>
        ISet<string> ListUnknownWords();
    }
}
