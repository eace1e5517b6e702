using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using log4net;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Exceptions;
using PELVOVAN.ReportingInternal.Exceptions;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.ReportingInternal
{
    ///<summary>
    /// Controller class for UI controls 
    ///</summary>
    internal partial class UIElementController : IDisposable
    {
        #region Fields     
        /// <summary>
        /// An ordered list of all speech enabled UI elements
        /// </summary>
        private List<SpeechEnabledUiElement> speechEnabledUiElements;
        private ISession session;


        /// <summary>
        /// The currently focused UI element
        /// </summary>
        private SpeechEnabledUiElement focusedUiElement;
        /// <summary>
        /// The UI element that got highlighted at last
        /// </summary>
        private SpeechEnabledUiElement highlightedUiElement;
        /// <summary>
        /// Delegate for binding wpf UI elements
        /// </summary>
        private InternalBindUIDelegate<object> bindUiElement;

        /// <summary>
        /// If true, data structures are locked in higher layers (Session or Proxy)
        /// </summary>
        private bool higherLayerLocked = false;

        /// <summary>
        /// The type of UI element, all other ui elements added must have the same type 
        /// </summary>
        private Type activeElementType;

        /// <summary>
        /// Expresses if show recognition previews is activated or deactivated
        /// </summary>
        private bool showRecognitionPreviews = true;

        /// <summary>
        /// The id of UI element which has started the thread
        /// </summary>
        private static int uiThreadId;

        /// <summary>
        /// Expresses if the editor is bound to a document.
        /// </summary>
        private bool isWordBound = false;

        /// <summary>
        /// UI element data structures lock reasons 
        /// </summary>
        private UiElementLockReasons lockInfo;
        #endregion 

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UIElementController" /> class
        /// </summary>
        public UIElementController()
        {
            speechEnabledUiElements = new List<SpeechEnabledUiElement>();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~UIElementController()
        {
            // This runs only when Dispose was never called. It cleans up and then reports the
            // missed disposal.
            Dispose();
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }
        #endregion

        #region Properties and Indexers

        /// <summary>
        /// Gets the UI thread id
        /// </summary>
        public static int UIThreadId
        {
            get { return uiThreadId; }
        }

        /// <summary>
        /// Sets UI thread id
        /// </summary>
        private static void SetUIThreadId(int id)
        {
            uiThreadId = id;
        }     
        
        /// <summary>
        /// Gets the number of active UI elements
        /// </summary>
        public int ActiveUIElementCount
        {
            get
            {
                ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

                if (speechEnabledUiElements == null)
                {
                    return 0;
                }

                // Only active elements are counted, so this can be smaller than the list size.
                return speechEnabledUiElements.Count(o => o.IsActive);
            }
        }

        /// <summary>
        /// Gets a copy of the list of speech enabled UI elements.
        /// </summary>
        public List<SpeechEnabledUiElement> SpeechEnabledUiElements
        {
            // After Dispose the field is null, and this returns a new empty list instead of null.
            get { return speechEnabledUiElements ?? new List<SpeechEnabledUiElement>(); }
        }

        /// <summary>
        /// Gets binding to Ui element delegate
        /// </summary>
        private InternalBindUIDelegate<object> GetBindUiElement()
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            return this.bindUiElement;
        }

        /// <summary>
        /// Sets binding to Ui element
        /// </summary>
        public InternalBindUIDelegate<object> BindUiElement
        {
            set
            {
                ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
                this.bindUiElement = value;
            }
        }

        /// <summary>
        /// Gets information about the focused UI element.
        /// </summary>
        public SpeechEnabledUiElement FocusedUiElement
        {
            get { return focusedUiElement; }
        }

        /// <summary>
        /// Gets or sets if show recognition previews is activated or not
        /// </summary>
        public bool ShowRecognitionPreviews
        {
            get
            {
                return showRecognitionPreviews;
            }
            set
            {
                showRecognitionPreviews = value;

                // Toggling the property adds or removes the hypothesis handler immediately, but
                // only while a session is attached. AttachSession honours the stored value later.
                if (session != null)
                {
                    if (showRecognitionPreviews)
                    {
                        this.session.CurrentHypothesis += ProcessCurrentHypothesis;
                    }
                    else
                    {
                        this.session.CurrentHypothesis -= ProcessCurrentHypothesis;
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether the editor is bound to a document
        /// </summary>
        public bool IsWordBound
        {
            get { return isWordBound; }
        }

        /// <summary>
        /// Sets whether the editor is bound to a document
        /// </summary>
        private void SetWordBound(bool val)
        {
            isWordBound = val;
        }

        /// <summary>
        /// Gets or sets UiElementLockReasons
        /// </summary>
        public UiElementLockReasons LockInfo
        {
            get { return lockInfo; }
            set { lockInfo = value; }
        }
    
        /// <summary>
        /// Gets the text control of the focused UI element
        /// </summary>
        private ITextControl GetTextControl()
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            // This assumes the focused element is a text control. The cast throws for other
            // element types, and a null focus leads to a null dereference.
            return this.speechEnabledUiElements != null ? ((SpeechEnabledTextControl)this.FocusedUiElement).TextControl : null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Attach UiElementController to the session
        /// </summary>     
        /// <param name="session">The session which should be notified.</param>
        public void AttachToSession(ISession session)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            this.session = session;
            AttachSession();
        }

        /// <summary>
        /// Release the session from the editor
        /// </summary>  
        public void ReleaseSession()
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            DetachSession();          
            this.session = null;
        }

        #region Ui Element Management Methods

        /// <summary>
        /// Add an UI element to the list of speech enabled UI elements.
        /// </summary>
        /// <param name="uiElement">The UI element to add.</param>
        /// <param name="editorType">Defines which commands are allowed.</param>  
        /// <param name="commands">A list of commands which should be used with the UI element.</param>
        public void AddUIElement(object uiElement, EditModes editorType, IEnumerable<string> commands)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            if (uiElement == null)
            {
                PELVOVANContainer.CurrentLog.Error("UiElementController.AddUIElement invalid argument");
                throw new ArgumentNullException("uiElement", "UiElementController.AddUIElement invalid argument");
            }

            Type type = uiElement.GetType();

            PELVOVANContainer.CurrentLog.DebugFormat("AddUIElement executed. Element type '{0}'", type.FullName);

            #region Check whether the UI element has the same type as previously added UI elements

            // Only one element type may be registered at a time. The stored type is cleared again
            // when the last element is removed.
            if (activeElementType != null && activeElementType != type)
            {
                PELVOVANContainer.CurrentLog.ErrorFormat(
                    "Type '{0}' has been passed to RegisterControl as uiElement parameter. All other UI elements must have the save type. Previously passed UI element type was '{1}'",
                    type.FullName,
                    activeElementType.FullName);

                throw new RSDKUIElementException(type, string.Empty,
                                                   RSDKUIElementException.UIElementExceptionReasons.
                                                       MixedEditorTypes);
            }
            #endregion

            SpeechEnabledTextControl newUiElementInfo = new SpeechEnabledTextControl();
            newUiElementInfo.Initialize(uiElement);

            // A Word-bound element may not be added once more than one element is registered. The
            // error text depends on whether the host is an Outlook inspector.
            if (newUiElementInfo.IsWord && speechEnabledUiElements.Count > 1)
            {
                string errorText = uiElement is Microsoft.Office.Interop.Outlook.Inspector ?
                    SpeechCore.MecNotAllowedForOutlookInspector :
                    SpeechCore.Body;

                throw new RSDKUIElementException(type, errorText, RSDKUIElementException.UIElementExceptionReasons.MECIsNotAllowedForWord);
            }

            // Commands are stored as an array. A string array passes through as is, any other
            // sequence is copied, and null stays null.
            IEnumerable<string> commandsArray = (commands as string[]) ?? (commands != null ? commands.ToArray() : null);

            #region Set the UI element properties

            newUiElementInfo.EditMode = editorType;
            newUiElementInfo.Commands = commandsArray;
            newUiElementInfo.IsActive = true;
            newUiElementInfo.IsBoundToDocument = false;
            
            #endregion

            #region Check whether the control has a valid name

            if (string.IsNullOrEmpty(newUiElementInfo.Name))
            {
                throw new RSDKUIElementException(type, newUiElementInfo.Name,
                                                      RSDKUIElementException.UIElementExceptionReasons.EmptyName);
            }

            #endregion

            #region Check whether the control with such a name has been registered already

            // Names are the lookup key for anchors, sections and saving, so a second element with
            // the same name is disposed and rejected.
            if (speechEnabledUiElements.Exists(o => o.Name == newUiElementInfo.Name))
            {
                string controlName = newUiElementInfo.Name;

                PELVOVANContainer.CurrentLog.ErrorFormat(
                    "Control with the name '{0}' has been already registered.",
                    controlName);

                // Release the UI element
                newUiElementInfo.Dispose();
                newUiElementInfo = null;

                throw new RSDKUIElementException(type, controlName,
                                                  RSDKUIElementException.UIElementExceptionReasons.Duplicate);
            }
            #endregion

            #region Register the UI element

            // The type is recorded only after all checks pass, so a rejected element does not fix
            // the type for later additions.
            activeElementType = type;
            // This may throw for an element that is not yet loaded. In that case the element has
            // not been added to the list.
            AddBindedWpfNameChangedListener(newUiElementInfo);

            speechEnabledUiElements.Add(newUiElementInfo);
            // The bound flag reflects the most recently added element.
            this.SetWordBound(newUiElementInfo.IsWord);
            
            #endregion 
        }

        /// <summary>
        /// Remove an UI element from the list of speech enabled UI elements.
        /// </summary>
        /// <param name="uiElement">The UI element to remove.</param>
        public void RemoveUIElement(object uiElement)
        {
            PELVOVANContainer.CurrentLog.Debug("RemoveUIElement Executed");

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            SpeechEnabledUiElement speechEnabledUiElement = uiElement as SpeechEnabledUiElement;

            if (speechEnabledUiElement == null)
            {
                throw new PELVOVANInvalidArgumentException("uiElement", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnsupportedType);
            }

            if(speechEnabledUiElements.Contains(speechEnabledUiElement) == false)
            {
                throw new PELVOVANInvalidArgumentException("uiElement", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnknownObject);
            }

            speechEnabledUiElements.Remove(speechEnabledUiElement);
            
            // Once the list is empty, any element type may be registered again.
            if(speechEnabledUiElements.Count == 0)
            {
                activeElementType = null;
                this.SetWordBound(false);
            }

            // Clears the focus reference so handlers do not use a disposed element.
            if ((object)focusedUiElement == uiElement)
            {
                focusedUiElement = null;
            }

            if ((object)highlightedUiElement == uiElement)
            {
                highlightedUiElement = null;
            }

            if (speechEnabledUiElement is SpeechEnabledTextControl)
            {
                // The element is disposed in finally, so it is released even if unlocking its text
                // control throws.
                try
                {
                    (speechEnabledUiElement as SpeechEnabledTextControl).TextControl.UnlockTextControl();
                }
                finally
                {
                    (speechEnabledUiElement as SpeechEnabledTextControl).Dispose();
                    speechEnabledUiElement = null;
                }
            }
        }

        /// <summary>
        /// Find the control with the specified name.
        /// </summary>
        /// <param name="uiElementName">The name of the UI element .</param>
        /// <returns>A reference to the CustomTextEditorData structure.</returns>
        public object GetUIElement(string uiElementName)
        {
            string uiElementNameLocal = uiElementName;

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            return speechEnabledUiElements.Find(o => o.Name == uiElementNameLocal);
        }
        
        /// <summary>
        /// Focus the specified UI element.
        /// </summary>
        /// <param name="uiElement">The UI element to focus.</param>        
        /// <param name="focusType">Defines the style and character of focus (and maybe recognition style).</param>
        public void FocusUIElement(object uiElement, Nullable<AudioFocusType> focusType)
        {
            PELVOVANContainer.CurrentLog.Debug("FocusUIElement Executed");

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            SpeechEnabledUiElement speechEnabledUiElement = uiElement as SpeechEnabledUiElement;

            if (speechEnabledUiElement == null)
            {
                throw new PELVOVANInvalidArgumentException("uiElement", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnsupportedType);
            }

            if (speechEnabledUiElements.Contains(speechEnabledUiElement) == false)
            {
                throw new PELVOVANInvalidArgumentException("uiElement", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnknownObject);
            }

            // The previous element loses focus first, so only one element shows focus at a time.
            if (focusedUiElement != null && (object)focusedUiElement != uiElement)
            {
                focusedUiElement.RemoveFocus();
            }

            // The second argument tells the element whether it is being re-focused while already
            // focused.
            speechEnabledUiElement.Focus(focusType, speechEnabledUiElement == FocusedUiElement);

            focusedUiElement = speechEnabledUiElement;

            // The session is told after the field is updated, so its handlers see the new focused
            // element.
            session.ActiveTextControlChanged(focusType);
        }

        /// <summary>
        /// Activate or deactivate the UI element.
        /// </summary>
        /// <param name="uiElement">The UI element to activate.</param>        
        /// <param name="activate">Defines whether to activate or deactivate the UI element.</param>
        public void ActivateUIElement(object uiElement, bool activate)
        {
            PELVOVANContainer.CurrentLog.Debug("ActivateUIElement Executed");

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            SpeechEnabledUiElement speechEnabledUiElement = uiElement as SpeechEnabledUiElement;

            if (speechEnabledUiElement == null)
            {
                throw new PELVOVANInvalidArgumentException("uiElement", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnsupportedType);
            }

            if (speechEnabledUiElements.Contains(speechEnabledUiElement) == false)
            {
                throw new PELVOVANInvalidArgumentException("uiElement", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnknownObject);
            }

            // Unlock all not locked ui elements in the session document
            var speechEnabledTextControl = uiElement as SpeechEnabledTextControl;
            // Session-level lock state is changed only for text controls and only while a session
            // is attached. The active flag is set in every case.
            if (speechEnabledTextControl != null && session != null)
            {
                if (activate)
                {
                    this.UnlockUiElementInSession(session, speechEnabledTextControl);
                }
                else
                {
                    this.LockUiElementInSession(session, speechEnabledTextControl);
                }
            }

            speechEnabledUiElement.IsActive = activate;
        }

        /// <summary>
        /// Locks UI elements in order to obtain data structures 
        /// </summary>
        public void LockUiElements(UiElementLockReasons lockInfo)
        {
            PELVOVANContainer.CurrentLog.Info("LockUiElements executed");
            LockInfo = lockInfo;

            // Without a session, only the lock reason is recorded and no monitor is held.
            if (session != null)
            {
                // The lock is taken only while a session exists. The ref flag records whether it
                // was really acquired, so UnlockUiElements exits it only in that case.
                Monitor.Enter(this.session.UiElementsLock, ref higherLayerLocked);
            }
        }

        /// <summary>
        /// Unlock UI elements
        /// </summary>
        public void UnlockUiElements()
        {
            PELVOVANContainer.CurrentLog.Info("UnlockUiElements executed");
            try
            {
                UiElementLockReasons lockReasons = LockInfo;
                // Caret surroundings are refreshed only after an anchor navigation, while the lock
                // is still held.
                if ( lockReasons == UiElementLockReasons.NavigateToAnchor && session is Session)
                {
                    ( session as Session ).UpdateCaretSurroundings();
                }
            }
            finally
            {
                if (session != null && higherLayerLocked)
                {
                    Monitor.Exit(this.session.UiElementsLock);
                    higherLayerLocked = false;
                }
                // The reason is reset in every case, so a later unlock without a new lock does not
                // repeat the caret refresh.
                LockInfo = UiElementLockReasons.None;
            }
        }
        #endregion

        /// <summary>
        /// Returns the names of all registered text controls
        /// </summary>
        public List<string> GetTextControlNames()
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            return speechEnabledUiElements.OfType<SpeechEnabledTextControl>().Select(o => o.Name).ToList();
        }

        #region IDisposable implementation
        /// <summary>
        /// Dispose the UIElementController object
        /// </summary>
        public void Dispose()
        {
            // Events are detached before the session reference is dropped, otherwise the session
            // would keep calling into disposed elements.
            DetachSession();
            activeElementType = null;

            if (speechEnabledUiElements != null)
            {
                // Every entry is cast to SpeechEnabledTextControl, so the list is expected to hold
                // only text controls.
                foreach (SpeechEnabledTextControl data in this.speechEnabledUiElements)
                {
                    data.Dispose();
                }
                this.speechEnabledUiElements.Clear();
                this.speechEnabledUiElements = null;
            }

            this.session = null;
            // The finalizer calls Dispose as well, and suppressing finalization prevents a second
            // run after explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Switch focus to the UI element
        /// </summary>
        /// <param name="newFocusedUiElement">uiElement to focus</param>
        /// <param name="type">The focus type.</param>
        private void SwitchRecognitionPreviewsOff(object newFocusedUiElement, AudioFocusType type)
        {
            // RecognitionPreview and UiElement.Focus use the same data structures on the UI thread so switching 
            // recognition preview off is essential
            bool oldShowRecognitionPreviews = this.ShowRecognitionPreviews;
            // Going through the property unsubscribes the hypothesis handler while focus moves.
            this.ShowRecognitionPreviews = false;
            (this.FocusedUiElement as SpeechEnabledTextControl).TextControl.CurrentHypothesis = string.Empty;
            this.FocusUIElement(newFocusedUiElement, type);
            this.ShowRecognitionPreviews = oldShowRecognitionPreviews;
        }

        /// <summary>
        /// Gets the uiElement name
        /// </summary>
        /// <param name="uiElement"> Wpf UiElement binding object</param>        
        /// <returns>UiElement name</returns>
        private string GetUiElementName(object uiElement)
        {
            if (uiElement == null)
            {
                throw new ArgumentNullException("uiElement", "uiElement parameter cannot be null");
            }

            string result = null;

            if (uiElement is Control)
            {
                string bindingResult = string.Empty;

                ExtendedSendOrPostCallback method = new ExtendedSendOrPostCallback
                                                      {
                                                          StackInfo = SpeechCore.UiElementTypeUnavailableInExport,
                                                          TimeStamp = DateTime.UtcNow, 
                                                          Method = o => { bindingResult = (uiElement as Control).Name; }
                                                      };

                // Reading a WPF control's Name must happen on its thread. The reporting
                // synchronization context is used when present. Otherwise the call runs inline,
                // but only on the recorded UI thread.
                if (PELVOVANContainer.ReportingSynchronizationContext != null)
                {
                    PELVOVANContainer.ReportingSynchronizationContextSend(method);
                }
                else if (UIThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    method.Method(this);
                }
                else
                {
                    // There is no way to marshal to the UI thread from here, so the call fails
                    // instead of touching the control cross-thread.
                    throw new PELVOVANInternalErrorException("Reporting Synchronization Context is not set, but speech enabled ui element processing is required.");
                }

                result = bindingResult;
            }

            // Null is returned for anything that is not a WPF Control.
            return result;
        }

        /// <summary>
        /// Handle the necessary events with Session.
        /// </summary>
        private void AttachSession()
        {

            if (this.session == null)
            {
                return;
            }

            // Attach session events
            session.NavigateToAnchor += HandleNavigateToAnchor;
            session.FormatText += HandleFormatText;
            session.HighlightWordOccurrences += HandleHighlightWordOccurrences;
            session.Select += HandleSelect;
            session.SelectWord += HandleSelectWord;
            session.RecognizedText += HandleRecognizedText;
            session.UpdateCaretSurroundingsEvent += HandleUpdateCaretSurroundings;
            session.UpdateSelectionEvent += HandleUpdateSelection;

            // The hypothesis handler is attached only when previews are enabled. Detaching it
            // unconditionally is harmless.
            if (this.showRecognitionPreviews)
            {
                this.session.CurrentHypothesis += this.ProcessCurrentHypothesis;
            }

            session.Highlight += HandleHighlight;
            session.LockTextControl += HandleLockTextControl;
            session.DocumentOpening += HandleOpenDocument;
            session.DocumentSaving += HandleDocumentSaving;
            session.RecordingStarting += HandleRecordingStaring;
            session.MoveCaret += HandleMoveCaret;
            session.UpdateTextEvent += HandleUpdateText;
            session.PingUiElementEvent += HandleUiElementPing;
            session.CopyToClipboard += this.HandleCopyToClipboard;
            session.PasteFromClipboard += this.HandlePasteFromClipboard;
            session.TryNavigateToAnchor += HandleTryNavigateToAnchor;
        }

        /// <summary>
        /// Destruct the session events.
        /// </summary>
        private void DetachSession()
        {
            if (this.session == null)
            {
                return;
            }

            // Detach session events
            session.TryNavigateToAnchor -= HandleTryNavigateToAnchor;
            session.NavigateToAnchor -= HandleNavigateToAnchor;
            session.FormatText -= HandleFormatText;
            session.HighlightWordOccurrences -= HandleHighlightWordOccurrences;
            session.Select -= HandleSelect;
            session.SelectWord -= HandleSelectWord;
            session.RecognizedText -= HandleRecognizedText;
            session.UpdateCaretSurroundingsEvent -= HandleUpdateCaretSurroundings;
            session.UpdateSelectionEvent -= HandleUpdateSelection;
            session.CurrentHypothesis -= this.ProcessCurrentHypothesis;
            session.Highlight -= HandleHighlight;
            session.LockTextControl -= HandleLockTextControl;
            session.DocumentOpening -= HandleOpenDocument;
            session.DocumentSaving -= HandleDocumentSaving;
            session.RecordingStarting -= HandleRecordingStaring;
            session.MoveCaret -= HandleMoveCaret;
            session.UpdateTextEvent -= HandleUpdateText;
            session.PingUiElementEvent -= HandleUiElementPing;
            session.CopyToClipboard -= this.HandleCopyToClipboard;
            session.PasteFromClipboard -= this.HandlePasteFromClipboard;
        } 

        /// <summary>
        /// Find next active UI element from the specified starting point
        /// </summary>
        /// <param name="currentIndex">Starting index</param>
        /// <param name="direction">Next or previous navigation</param>
        /// <returns>New active UI element</returns>
        private SpeechEnabledUiElement NavigateToNextUiElement(int currentIndex, NavigationDirection direction)
        {
            int newActiveIndex = currentIndex;

            int modifier;

            if (direction == NavigationDirection.Next)
            {
                modifier = 1;
            }
            else
            {
                modifier = -1;
            }

            // The search steps one position at a time in the chosen direction and skips inactive
            // elements. For example, from index 1 going Next over [active, active, inactive,
            // active], it stops at index 3.
            do
            {
                newActiveIndex = (newActiveIndex + modifier);
            } while (newActiveIndex >= 0 && newActiveIndex < SpeechEnabledUiElements.Count && !SpeechEnabledUiElements[newActiveIndex].IsActive);

            // If the list edge is reached without finding an active element, the starting element
            // is returned. Callers compare names to detect that nothing changed.
            if (newActiveIndex < 0 || newActiveIndex >= SpeechEnabledUiElements.Count)
            {
                // No new active element found
                newActiveIndex = currentIndex;
            }

            return SpeechEnabledUiElements[newActiveIndex];
        }

        /// <summary>
        /// Handle the TryNavigateToAnchor event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A NavigateToAnchorEventArgs object with information about the event.</param>
        private void HandleTryNavigateToAnchor(object sender, TryNavigateToAnchorEventArgs e)
        {
            bool anchorDetected = false;

            // The text control navigates under the UI element lock. Unlocking with the
            // NavigateToAnchor reason refreshes the caret surroundings.
            this.LockUiElements(UiElementLockReasons.NavigateToAnchor);
            Guid anchor;
            try
            {
                anchor = this.GetTextControl().NavigateToAnchor(e.Direction.Value);
            }
            finally
            {
                this.UnlockUiElements();
            }

            if (anchor != Guid.Empty)
            {
                anchorDetected = true;
            }

            // If no anchor remains in the focused control, navigation moves on to the next active
            // element in the given direction.
            if (!anchorDetected)
            {
                bool switched = false;

                for (int i = 0; i < speechEnabledUiElements.Count; i++)
                {
                    if (speechEnabledUiElements[i].Name == FocusedUiElement.Name)
                    {
                        SpeechEnabledUiElement newUiElement = NavigateToNextUiElement(i, e.Direction.Value);

                        // No switch needed 
                        if (newUiElement.Name == FocusedUiElement.Name)
                        {
                            break;
                        }

                        // The border is suppressed only while the focus switch runs and is
                        // restored afterwards.
                        if (e.DisableBorderColor)
                        {
                            newUiElement.DisableBorderColor();
                            SwitchRecognitionPreviewsOff(newUiElement, AudioFocusType.Normal);
                            newUiElement.EnableBorderColor();
                        }
                        else
                        {
                            SwitchRecognitionPreviewsOff(NavigateToNextUiElement(i, e.Direction.Value), AudioFocusType.Normal);
                        }

                        switched = true;
                        break;
                    }
                }

                if (!switched)
                {
                    throw new PELVOVANInternalErrorException(string.Format("Cannot perform virtual navigation from opened ui element to the {0} ui element. No {0} ui element available", e.Direction, switched));
                }
            }
        }

        /// <summary>
        /// Handle the NavigateToAnchor event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A NavigateToAnchorEventArgs object with information about the event.</param>
        private void HandleNavigateToAnchor(object sender, NavigateToAnchorEventArgs e)
        {
            NavigateToAnchorEventArgs args = e;

            PELVOVANContainer.CurrentLog.Debug("HandleNavigateToAnchor");
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            #region Determine the direction in case of a virtual end or start anchor
            // A missing anchor id with a direction stands for a virtual start or end anchor. The
            // current control is tried first, and focus moves to the neighbour only when it has no
            // further anchor.
            if (!args.AnchorId.HasValue && args.Direction == NavigationDirection.Next)
            {
                Guid anchorId = GetTextControl().NavigateToAnchor(NavigationDirection.Next);
                
                if (anchorId == Guid.Empty)
                {
                    int uiElementInfoIndex = SpeechEnabledUiElements.IndexOf(FocusedUiElement);

                    // The last element has no next neighbour, so focus stays where it is.
                    if (uiElementInfoIndex < SpeechEnabledUiElements.Count - 1)
                    {
                        FocusUIElement(NavigateToNextUiElement(uiElementInfoIndex, NavigationDirection.Next), AudioFocusType.Normal);

                        if (FocusedUiElement is SpeechEnabledTextControl)
                        {
                            (GetTextControl() as ITextControl).SelectWord(string.Empty, false);
                        }
                    }
                }

                return;
            }

            if (!args.AnchorId.HasValue && args.Direction == NavigationDirection.Previous)
            {
                Guid anchorId = GetTextControl().NavigateToAnchor(NavigationDirection.Previous);
                
                if (anchorId == Guid.Empty)
                {
                    int uiElementInfoIndex = SpeechEnabledUiElements.IndexOf(FocusedUiElement);

                    // The first element has no previous neighbour.
                    if (uiElementInfoIndex > 0)
                    {
                        FocusUIElement(NavigateToNextUiElement(uiElementInfoIndex, NavigationDirection.Previous), AudioFocusType.Normal);

                        if (FocusedUiElement is SpeechEnabledTextControl)
                        {
                            (GetTextControl() as ITextControl).SelectWord(string.Empty, false);
                        }
                    }
                }

                return;
            }

            #endregion

            #region Focus on Controls when anchor points to a control
            // An anchor id may equal an element id, which means focusing the whole control.
            // Inactive controls are not focused, but the navigation still ends here.
            SpeechEnabledUiElement anchorPointsToControl = this.speechEnabledUiElements.Find(o => o.Id == args.AnchorId);

            if (anchorPointsToControl != null)
            {
                if (anchorPointsToControl.IsActive == true)
                {
                    FocusUIElement(anchorPointsToControl, AudioFocusType.Normal);
                }

                return;
            }
            #endregion

            #region Navigate anchors
            
            if (args.AnchorId == null)
            {
                return;
            }

            // Document, line and anchor start or end ids are handled without consulting the
            // session's navigable items.
            if (this.HandleNavigateSpecialAnchor(args.AnchorId.Value))
            {
                return;
            }

            var anchorInfo = session.NavigableItems.Get(args.AnchorId.Value) as AnchorInfo;

            if (anchorInfo == null)
            {
                throw new PELVOVANInternalErrorException(String.Format("Anchor {0} not found", args.AnchorId));
            }

            try
            {
                // Single throws when zero or several elements carry the control name. Both cases
                // are wrapped into one internal error.
                var uiElement = speechEnabledUiElements.Single(o => o.Name == anchorInfo.TextControlName);

                // Focus moves first, so the anchor navigation happens in the control that is now
                // focused.
                FocusUIElement(uiElement, AudioFocusType.Normal);
                (uiElement as SpeechEnabledTextControl).TextControl.NavigateToAnchor(args.AnchorId.Value);
            }
            catch (Exception exception)
            {
                throw new PELVOVANInternalErrorException(string.Format("Structural Navigation to anchor {0} failed. Text control '{1}' may not be registered or more than one anchor with such an ID exists", anchorInfo.Id, anchorInfo.TextControlName), exception, true);
            }
            #endregion

        }

        /// <summary>
        /// Handle special anchors
        /// </summary>
        /// <param name="anchorId">Id of the special anchor located at the beginning or the end of a text control</param>
        /// <returns>True if the provided anchor Id is a special anchor and it has been successfully handled, false otherwise</returns>
        private bool HandleNavigateSpecialAnchor(Guid anchorId)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            ITextControl textControl;
            bool handled = false;

            if (anchorId == DefaultAnchors.DocumentStart)
            {
                // Document start always means the first registered element.
                textControl = ((SpeechEnabledTextControl)this.speechEnabledUiElements[0]).TextControl;
                textControl.NavigateToAnchor(DefaultAnchors.DocumentStart);
                FocusUIElement(SpeechEnabledUiElements[0], AudioFocusType.Normal);

                handled = true;
            }

            if (anchorId == DefaultAnchors.DocumentEnd)
            {
                // Document end means the last active element in the list.
                SpeechEnabledUiElement lastActiveElement = this.speechEnabledUiElements.LastOrDefault(o => o.IsActive);
                if (lastActiveElement != null)
                {
                    textControl = ((SpeechEnabledTextControl)lastActiveElement).TextControl;
                    textControl.NavigateToAnchor(DefaultAnchors.DocumentEnd);
                    FocusUIElement(lastActiveElement, AudioFocusType.Normal);
                }

                handled = true;
            }

            // Line and anchor start / end must be in the same control as the focused element
            textControl = GetTextControl();

            if (anchorId == DefaultAnchors.LineStart)
            {
                textControl.NavigateToAnchor(DefaultAnchors.LineStart);

                handled = true;
            }

            if (anchorId == DefaultAnchors.LineEnd)
            {
                textControl.NavigateToAnchor(DefaultAnchors.LineEnd);

                handled = true;
            }

            if (anchorId == DefaultAnchors.AnchorStart)
            {
                textControl.NavigateToAnchor(DefaultAnchors.AnchorStart);

                handled = true;
            }

            if (anchorId == DefaultAnchors.AnchorEnd)
            {
                textControl.NavigateToAnchor(DefaultAnchors.AnchorEnd);

                handled = true;
            }

            return handled;
        }

        /// <summary>
        /// Handle the FormatText event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A FormatTextEventArgs object with information about the event.</param>
        private void HandleFormatText(object sender, FormatTextEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleFormatText");
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // Each format is checked separately. An unlisted format does nothing.
            if (e.Format == TextFormatting.Bold)
            {
                GetTextControl().TextFormattingToggle(TextFormatting.Bold);
            }

            if (e.Format == TextFormatting.Italic)
            {
                GetTextControl().TextFormattingToggle(TextFormatting.Italic);
            }

            if (e.Format == TextFormatting.Underline)
            {
                GetTextControl().TextFormattingToggle(TextFormatting.Underline);
            }
        }

        /// <summary>
        /// Highlight all occurrences of the specified word.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A HighlightWordOccurrencesEventArgs object with information about the event.</param>
        private void HandleHighlightWordOccurrences(object sender, HighlightWordOccurrencesEventArgs e)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();   

            // The number of occurrences is returned to the session through the event args.
            e.Occurrences = GetTextControl().SelectWord(e.Word, e.ShowHighlight);

            PELVOVANContainer.CurrentLog.DebugFormat("HandleHighlightWordOccurrences Executed. Word '{0}'  UpdateText {1} ", e.Word, e.Occurrences);
        }

        /// <summary>
        /// Return word occurrences with the specified word index.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A SelectWordEventArgs object with information about the event.</param>
        private void HandleSelectWord(object sender, SelectWordEventArgs e)
        {
            PELVOVANContainer.CurrentLog.DebugFormat("HandleSelectWord Executed. Word '{0}' WordIndex '{1}'", e.Word, e.WordIndex);
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();
            GetTextControl().DisambiguateSelection(e.Word, e.WordIndex);
        }

        /// <summary>
        /// Handles the SelectionChange event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A SelectEventArgs object with information about the event.</param>
        private void HandleSelect(object sender, SelectEventArgs e)
        {
            // With a single element, the section name is ignored. With several, an unknown section
            // gives null, and nothing is selected.
            SpeechEnabledUiElement speechEnabledUiElement = speechEnabledUiElements.Count > 1
                                ? speechEnabledUiElements.Find(o => o.Name == e.SelectionStart.SectionName)
                                : speechEnabledUiElements[0];

            if (speechEnabledUiElement is SpeechEnabledTextControl &&
                speechEnabledUiElement.IsActive)
            {
                ITextControl edit = (speechEnabledUiElement as SpeechEnabledTextControl).TextControl;
                // The range runs from the start position over the given length. For example, start
                // 10 with length 5 gives 10..15.
                TextRangeBase range = new TextRangeBase(e.SelectionStart.Position, e.SelectionStart.Position + e.SelectionLength);

                edit.SetSelection(range);
            }
        }

        /// <summary>
        /// Recognized Text Event Handler
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A RecognizedTextEventArgs object with information about the event.</param>
        private void HandleRecognizedText(object sender, RecognizedTextEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleRecognizedText");
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // This is reset first, so the session gets null unless a plain text insert computed
            // new surroundings.
            e.UpdatedCaretSurroundings = null;

            if (FocusedUiElement is SpeechEnabledTextControl)
            {
                // Plain text wins over structured data. Data is used only when the text property
                // is not valid.
                if (e.IsTextPropertyValid == true)
                {
                    this.GetTextControl().ReplaceSelection(e.Text, e.NumberOfLeadingBlanks);

                    // Caret surroundings are returned only for non-Word controls.
                    if ((FocusedUiElement as SpeechEnabledTextControl).IsWord == false)
                    {
                        e.UpdatedCaretSurroundings = this.GetTextControl().GetCaretSurroundings();
                    }

                }
                else if (e.Data != null && e.Data.Length > 0)
                {
                    TextBlockContent textBlock = new TextBlockContent();

                    textBlock.ProcessTextBlock(  e.Data, this.GetTextControl().Attributes );

                    this.GetTextControl().ReplaceSelection(textBlock);
                }
            }
        }

        /// <summary>
        /// Gets the Current Hypothesis contents and processes it.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A HypothesisEventArgs object with information about the event.</param>
        private void ProcessCurrentHypothesis(object sender, HypothesisEventArgs e)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // Previews are shown only while dictation is active and a text control has focus.
            // Others are logged and dropped.
            if (session.IsDictationActive && FocusedUiElement is SpeechEnabledTextControl)
            {
                (FocusedUiElement as SpeechEnabledTextControl).TextControl.CurrentHypothesis = e.Text;
            }
            else
            {
                PELVOVANContainer.CurrentLog.Debug("RecognitionPreview received recognition preview when it is not allowed.");
            }
        }

        /// <summary>
        /// Handle the UpdateCaretSurroundings event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">An UpdateCaretSurroundingsEventArgs object with information about the event.</param>
        private void HandleUpdateCaretSurroundings(object sender, UpdateCaretSurroundingsEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleGetCaretInfo");
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            CaretSurroundings caretSurroundings = null;

            if (FocusedUiElement is SpeechEnabledTextControl)
            {
                try
                {
                    caretSurroundings = GetTextControl().GetCaretSurroundings();
                }
                catch (PELVOVANInternalErrorException exception)
                {
                    // An internal error here is reported to the caller as wrong usage.
                    throw new PELVOVANNotAllowedException(exception.Message, NotAllowedReasons.WrongUsage);
                }

                // The surroundings are tagged with the element name so the session knows which
                // section they belong to.
                caretSurroundings.UIElementName = FocusedUiElement.Name;
            }

            e.CaretSurroundings = caretSurroundings;
        }

        /// <summary>
        /// Handle the UpdateSelection event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A UpdateSelectionEventArgs object with information about the event.</param>
        private void HandleUpdateSelection(object sender, UpdateSelectionEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleGetSelection");
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // The selection carries the control name. With no text control focused, null is
            // reported.
            e.Selection = FocusedUiElement is SpeechEnabledTextControl ? new MecSelection { ControlName = FocusedUiElement.Name, Range = GetTextControl().GetSelection() } : null;
        }

        /// <summary>
        /// Handle the HandleHighlight event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A HighlightEventArgs object with information about the event.</param>
        private void HandleHighlight(object sender, HighlightEventArgs e)
        {
            HighlightEventArgs args = e;

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // Synchronous uiElements
            if (args.HighlightStyle == HighlightStyle.Synchronous)
            {
                foreach (SpeechEnabledUiElement element in this.speechEnabledUiElements)
                {
                    if (element is SpeechEnabledTextControl)
                    {
                        (element as SpeechEnabledTextControl).TextControl.Highlight(args.Text, args.Position, args.AudioPositionMovingSpeed, args.PositionInfo);

                        // Forgetting the highlighted element makes the next non-synchronous
                        // highlight focus its element again.
                        if (highlightedUiElement == element)
                        {
                            highlightedUiElement = null;
                        }
                    }
                }
                return;
            }

            // Non-synchronous uiElements
            SpeechEnabledUiElement uiElement = speechEnabledUiElements.Count > 1
                ? speechEnabledUiElements.Find(o => o.Name == args.Section)
                : speechEnabledUiElements[0];

            #region Process Tts and Tta text
            if (uiElement is SpeechEnabledTextControl)
            {
                if (!uiElement.IsActive)
                {
                    return;
                }

                // Handle audio focus
                if (highlightedUiElement == null)
                {
                    highlightedUiElement = uiElement;
                    FocusUIElement(uiElement, AudioFocusType.Tts);
                }
                else if (highlightedUiElement != uiElement)
                {
                    highlightedUiElement.RemoveFocus();
                    highlightedUiElement = uiElement;
                    FocusUIElement(uiElement, AudioFocusType.Tts);
                }

                // Handle the highlight
                ITextControl textControl = (uiElement as SpeechEnabledTextControl).TextControl;
                textControl.Highlight(args.Text, args.Position, args.AudioPositionMovingSpeed, args.PositionInfo);
            }
            #endregion
        }

        /// <summary>
        /// Handle LockTextControl event for document node data structures 
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A LockTextControlEventArgs object with information about the event.</param>
        private void HandleLockTextControl(object sender, LockTextControlEventArgs e)
        {
            PELVOVANContainer.CurrentLog.DebugFormat("HandleLockTextControl Executed. Text control lock state {0}", e.LockState);
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            foreach (SpeechEnabledUiElement uiElement in this.SpeechEnabledUiElements)
            {
                if (uiElement is SpeechEnabledTextControl)
                {
                    ITextControl textControl = (uiElement as SpeechEnabledTextControl).TextControl;

                    // Locking applies to all text controls. Unlocking also gives each one system
                    // audio focus.
                    if (e.LockState == true)
                    {
                        textControl.LockTextControl(e.AudioFocusType);
                    }
                    else
                    {
                        textControl.UnlockTextControl();
                        textControl.Focus(AudioFocusType.System);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a new document.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A DocumentOpeningEventArgs object with information about the event.</param>
        private void HandleOpenDocument(object sender, DocumentOpeningEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleOpenDocument");
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            var uiElementThreadId = Thread.CurrentThread.ManagedThreadId;
            // The thread that opens documents is recorded as the UI thread. GetUiElementName
            // checks against it when no synchronization context is set.
            SetUIThreadId(uiElementThreadId);

            var textControls = speechEnabledUiElements.FindAll(o => o is SpeechEnabledTextControl);
            SpeechEnabledTextControl uiElement = null;

            //Root document was requested
            if (e.IsForm)
            {
                //Check whether user has registered uiElement with such a name
                uiElement = textControls.Find(o => o.Name == e.Name) as SpeechEnabledTextControl;
            }
            else
            {
                if (textControls.Count == 1)
                {
                    uiElement = textControls[0] as SpeechEnabledTextControl;
                }
                else if (textControls.Count > 1)
                {
                    PELVOVANContainer.CurrentLog.ErrorFormat("Bind UI elements failed. Multiple text controls {0}", string.Join(", ", textControls.Select(o=> o.Name)) );
                    throw new PELVOVANOpenDocumentException("Subschema requested in sub document scenarios", PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.TextControlApplicationFailed);
                }
            }

            // Without content, plain text is assumed, which selects the default WPF RichTextBox.
            TextControlDataFormats format = TextControlDataFormats.Text;

            if (e.Content != null)
            {
                format = SpeechDocumentCore.GetFormattedDataFormat(e.Content);
            }

            #region Try to bind WPF, MSWord XOML, DevExpress XOML UI elements, Outlook Inspector and SAPI UI element
            // A new control is created through the host's bind delegate only when no registered
            // control fits and a delegate is set.
            if (uiElement == null && GetBindUiElement() != null)
            {
                object newUiElement = null;
                string uiElementName = e.IsForm ? e.Name : string.Empty;

                Type boundType = typeof(System.Windows.Controls.RichTextBox);
                // Default wpf controls
                Guid textControlAdapter = PelvovanTextControlAdapters.MsRichTextBoxWpf;

                
                // UIElement is chosen based on the accompanying text content
                if (format == TextControlDataFormats.Text)
                {
                    //Do nothing, default Rich Text Box UI element is used
                }
                else if (format == TextControlDataFormats.RtfForOutlook)
                {
                    boundType = typeof(Microsoft.Office.Interop.Word.Document);
                    textControlAdapter = PelvovanTextControlAdapters.MsWord10;
                    uiElementName = SpeechCore.Body;
                }
                else if (format == TextControlDataFormats.Xaml)
                {
                    // The DevExpress editor type is resolved by name from the configured assembly.
                    // A null type is logged here and later fails binding.
                    Assembly devExpressAssembly = Assembly.Load( PELVOVAN.Internal.Common.Configuration.Reporting.DevExpressAssemblyName );
                    boundType = devExpressAssembly.GetType( "DevExpress.Xpf.RichEdit.RichEditControl" );
                    textControlAdapter = PelvovanTextControlAdapters.DxRichEditControlWpf;

                    if (boundType != null)
                    {
                        PELVOVANContainer.CurrentLog.Info(string.Format("Choosing DevExpress UI element in assembly {0} located in {1} inside {2}", devExpressAssembly.FullName, devExpressAssembly.GlobalAssemblyCache, devExpressAssembly.HostContext));
                    }
                    else
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format("DevExpress text control binding failed. {0} assembly could not be bound", PELVOVAN.Internal.Common.Configuration.Reporting.DevExpressAssemblyName));
                    }
                }

                // The Word path registers the element directly instead of going through
                // AddUIElement, so no name, type or loaded checks run for it.
                if (textControlAdapter == PelvovanTextControlAdapters.MsWord10)
                {
                    SpeechEnabledTextControl speechEnabledTextControl = null;
                    try
                    {
                        speechEnabledTextControl = new SpeechEnabledTextControl();
                        speechEnabledTextControl.Initialize( typeof(Microsoft.Office.Interop.Word.Document), e.Content );
                        speechEnabledTextControl.EditMode = EditModes.None;
                        speechEnabledTextControl.Commands = null;
                        speechEnabledTextControl.IsActive = true;
                        speechEnabledTextControl.IsBoundToDocument = true;

                        activeElementType = typeof (Microsoft.Office.Interop.Word.Document);
                        speechEnabledUiElements.Add(speechEnabledTextControl);
                        
                        
                        uiElement = speechEnabledTextControl;

                        object wordUiElement = speechEnabledTextControl.TextControl.UiElement;
                        this.GetBindUiElement()(boundType, uiElementName, ref wordUiElement);
                    }
                    catch
                    {
                        // A failed Word binding disposes the half-built element and rethrows the
                        // original exception.
                        if (speechEnabledTextControl != null)
                        {
                            speechEnabledUiElements.Remove(speechEnabledTextControl);
                            speechEnabledTextControl.Dispose();
                            speechEnabledTextControl = null;
                        }
                        throw;
                    }

                }
                else
                {
                    GetBindUiElement()(boundType, uiElementName, ref newUiElement);
                }

                // This stays null on the Word path, because that element is already registered
                // above.
                if (newUiElement != null)
                {
                    if (textControlAdapter != PelvovanTextControlAdapters.MsWord10)
                    {
                        uiElementName = GetUiElementName(newUiElement);
                    }

                    // For forms, the host must bind a control under exactly the requested name.
                    if (e.IsForm && !uiElementName.Equals(e.Name))
                    {
                        PELVOVANContainer.CurrentLog.ErrorFormat("Document loading failed. Bound {0} UI element cannot be bound under the name '{0}'",
                            e.Name);
                        throw new PELVOVANOpenDocumentException("Document loading failed. Bound UI element cannot be bound under the requested name.", PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.BindUIElementsFailed);
                    }

                    try
                    {
                        // Recognizer information is set, ready to add new UI element
                        AddUIElement(newUiElement, EditModes.None, null);
                    }
                    catch (Exception exception)
                    {
                        throw new PELVOVANOpenDocumentException("Document loading failed. Bound UI element cannot be bound under the requested name.", PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.BindUIElementsFailed, exception);
                    }

                    // Looking the element up again by name returns the registered wrapper, not the
                    // raw control.
                    uiElement = GetUIElement(uiElementName) as SpeechEnabledTextControl;
                }

            }
            #endregion 

            // Every binding path ends here, so a null means nothing suitable was registered or
            // bound.
            if (uiElement == null)
            {
                throw new PELVOVANOpenDocumentException("Document loading failed. Bound UI element cannot be bound under the requested name.", PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.BindUIElementsFailed);
            }

            // The format check runs before any state changes, so an unsupported format leaves the
            // element unbound.
            if (!uiElement.CanLoadDataFormat(format))
            {
                throw new PELVOVANOpenDocumentException( string.Format( "Document loading failed. Document format {0} is not supported by {1} ui element", format, uiElement.TextControl.UiElement.GetType().FullName ), PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.DataFormatNotSupported);
            }

            uiElement.IsBoundToDocument = true;

            //Register Nodes of type INavigableItem
            if (sender is RecognizerSession && ((Session)(RecognizerSession)sender).NavigableItems != null)
            {
                ( ( Session ) ( RecognizerSession ) sender ).NavigableItems.Add( uiElement );
            }

            // Start listening to property changes for FrameworkElement (e.g. on Name change)
            if (uiElement.TextControl.UiElement is FrameworkElement)
            {
                AddBindedWpfNameChangedListener(uiElement);
            }

            // Apply the data to the text control
            if (e.Content != null && e.Content.Length > 0)
            {
                try
                {
                    uiElement.TextControl.SetDocument(e.Content);
                }
                catch (PELVOVANOpenDocumentException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new PELVOVANOpenDocumentException("Document loading failed. Text Control application failed.", PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.BindUIElementsFailed, exception);
                }
            }
            else if (e.TextContent != null && e.TextContent.Count > 0)
            {
                // Get the actual text
                string blockText = string.Join(string.Empty, e.TextContent.Select(o=>o.Item2));

                // Store the actual text without modifying Nodes
                string textCache = uiElement.TextControl.GetText();

                // An empty control skips the re-layout entirely, and only the new block text is
                // inserted.
                if (textCache.Length > 0)
                {
                    PELVOVANContainer.CurrentLog.Info("Document loading: nodes created, but some NUI data is already in the text control. This will be added, nodes will be relocated.");

                    // Add existing text behind document. This will split the existing text into multiple TextNodes
                    TextRangeBase selection = uiElement.TextControl.GetSelection();
                    // Splits the cached text at the current selection. Text before selection.Start
                    // and text after selection.End are re-added as their own blocks, and the
                    // selected span itself is dropped. For example, text "abcdef" with selection
                    // 2..4 gives "ab" before and "ef" after.
                    string existingTextBefore = textCache.Substring(0, selection.Start);
                    string existingTextAfter = textCache.Substring(selection.End);

                    SpeechDocumentCore speechDocumentCore = ((Session)sender).SpeechDocument;

                    // Existing text after is added first because the write position is added AFTER the existing text
                    if (existingTextAfter.Length > 0)
                    {
                        // The new block text will occupy positions 0 to blockText.Length, so the
                        // text that was after the selection goes right behind it. For example, a
                        // 20-character block puts existing trailing text at position 20.
                        speechDocumentCore.TextCaretPosition.TextPosition = new TextPositionWithSection(e.Name, blockText.Length);
                        speechDocumentCore.AddTextBlock(existingTextAfter);
                    }

                    if (existingTextBefore.Length > 0)
                    {
                        speechDocumentCore.TextCaretPosition.TextPosition = new TextPositionWithSection(e.Name, 0);
                        speechDocumentCore.AddTextBlock(existingTextBefore);
                    }

                    // The caret ends at the old selection start. It is set by absolute position,
                    // so it does not follow the text blocks inserted above.
                    speechDocumentCore.TextCaretPosition.TextPosition = new TextPositionWithSection(e.Name, selection.Start);
                }

                // Send file content to text control
                uiElement.TextControl.ReplaceSelection(blockText, 0);
            }
            else
            {
                // Register anchors created by external NUI implementation
                session.NavigableItems.AddRange(uiElement.TextControl.GetAllDocumentAnchors());
            }

            // The element is unlocked in the session before anchors load and before the text
            // control's own unlock.
            UnlockUiElementInSession(sender, uiElement);

            if (e.AnchorData != null)
            {
                uiElement.TextControl.LoadAnchors(e.AnchorData);
            }

            // Initialization done, reactivate the changedelegate
            uiElement.TextControl.UnlockTextControl();

            // Focus the first ui element
            FocusUIElement(this.speechEnabledUiElements[0], default(AudioFocusType?));
        }

        /// <summary>
        /// Locks the text control of a deactivated UI element while holding the session's UI element lock.
        /// </summary>
        private void LockUiElementInSession(object session, SpeechEnabledTextControl uiElement)
        {
            lock ((session as ISession).UiElementsLock)
            {
                uiElement.TextControl.LockTextControl(AudioFocusType.DeclineFocus);
            }
        }

        /// <summary>
        /// Unlocks the text control of a UI element while holding the session's UI element lock;
        /// a session locked as a whole keeps it locked.
        /// </summary>
        private void UnlockUiElementInSession(object session, SpeechEnabledTextControl uiElement)
        {
            ISession iSession = session as ISession;
            lock (iSession.UiElementsLock)
            {
                if (!(session is Session) || !(session as Session).IsSessionLocked)
                {
                    uiElement.TextControl.UnlockTextControl();
                }
            }
        }

        /// <summary>
        /// Checks whether a given text control can be detached from the locked NUI framework
        /// </summary>
        /// <param name="textControl">The text control to check</param>
        private void AddBindedWpfNameChangedListener(SpeechEnabledTextControl textControl)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            string processName = PELVOVANContainer.ProcessInfo.ProcessName;

            // Inside these two host processes, the name-change check is skipped entirely.
            bool isSupportedProcess = !processName.ToLower().Contains("devenv") && !processName.ToLower().Contains("winword");

            if (!isSupportedProcess)
            {
                PELVOVANContainer.CurrentLog.Info("Word process: Can not detach after bind, since UI element name is not expected to change.");
                return;
            }
            // This is no wpf/dx - and it can not be detached at all
            if (textControl.IsWord)
            {
                PELVOVANContainer.CurrentLog.Info("Text control is CLR text control: can not detach after bind, since UI element name is not expected to change.");
                return;
            }

            // A WPF element must already be loaded. Any non-WPF element, including null, is
            // rejected.
            if (textControl.TextControl.UiElement is FrameworkElement)
            {
                bool isLoaded = ((FrameworkElement)textControl.TextControl.UiElement).IsLoaded;

                if (!isLoaded)
                {
                    PELVOVANContainer.CurrentLog.WarnFormat("Detaching text control is not supported. Text control {0} of type {1} has loaded property {2}", textControl.Name, textControl.TextControl.GetType(), isLoaded);
                    throw new RSDKUIElementException(textControl.TextControl.GetType(), textControl.Name, RSDKUIElementException.UIElementExceptionReasons.NotInitialized);
                }
            }
            else
            {
                if(textControl.TextControl.UiElement == null) { PELVOVANContainer.CurrentLog.WarnFormat("Detaching text control is not supported. Text control {0} has delegate property set to null", textControl.Name); }
                else { PELVOVANContainer.CurrentLog.WarnFormat("Detaching text control is not supported. Text control {0} of type {1} has no Name property", textControl.Name, textControl.TextControl.UiElement.GetType()); } 

                throw new RSDKUIElementException(textControl.TextControl.GetType(), textControl.Name, RSDKUIElementException.UIElementExceptionReasons.NotInitialized);
            }
        }

        /// <summary>
        /// Handles the save document event
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A DocumentDataRequestEventArgs object with information about the event.</param>
        private void HandleDocumentSaving(object sender, DocumentDataRequestEventArgs e)
        {
            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            TextControlData data = new TextControlData();

            // If only single text control is registered than return
            SpeechEnabledTextControl textControl = SpeechEnabledUiElements.Count(o => o is SpeechEnabledTextControl) == 1
                ? SpeechEnabledUiElements[0] as SpeechEnabledTextControl
                : SpeechEnabledUiElements.Find(
                    o => o is SpeechEnabledTextControl && o.Name == e.Name) as SpeechEnabledTextControl;

            if (textControl != null)
            {
                data.Name = textControl.TextControl.Attributes.Name;
                data.AnchorData = textControl.TextControl.SaveAnchors();
                data.ContentData = textControl.TextControl.GetDocument();
                data.ContentInfo = textControl.TextControl.DocumentInfo;
            }

            e.TextControlData = data;
        }

        /// <summary>
        /// Handle recording starting event
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A RecordingStartingEventArgs object with information about the event.</param>
        private void HandleRecordingStaring(object sender, RecordingStartingEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleRecordingStaring");

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // Change selection rectangle  
            if (FocusedUiElement is SpeechEnabledTextControl && e.Purpose == RecordingPurpose.Dialog)
            {
                SpeechEnabledTextControl textControl = FocusedUiElement as SpeechEnabledTextControl;
                textControl.TextControl.Focus(AudioFocusType.Normal);
            }
        }

        /// <summary>
        /// Event handler for MoveCaret event
        /// </summary>
        private void HandleMoveCaret(object sender, MoveCaretEventArgs e)
        {
            MoveCaretEventArgs args = e;

            PELVOVANContainer.CurrentLog.Debug("HandleMoveCaret");

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            SpeechEnabledUiElement uiElement = speechEnabledUiElements.Count == 1
                ? speechEnabledUiElements[0]
                : speechEnabledUiElements.Find(o => o.Name == args.Section);

            // Focus is possible only for text controls not for other elements
            if (uiElement is SpeechEnabledTextControl)
            {

                // Start and end are equal, so the selection collapses to a caret at the position.
                TextRangeBase range = new TextRangeBase
                {
                    Start = args.Position,
                    End = args.Position
                };

                (uiElement as SpeechEnabledTextControl).TextControl.SetSelection(range);
            }
        }

        /// <summary>
        /// Event handler for UpdateText event
        /// </summary>
        private void HandleUpdateText(object sender, UpdateTextEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("HandleUpdateText");

            ReportingBootstrapper.ThreadSafetyManager.CheckConsistency();

            // With one element, the name is ignored. An unknown name throws instead of returning
            // empty text.
            SpeechEnabledUiElement uiElement = speechEnabledUiElements.Count == 1 ? speechEnabledUiElements[0] : speechEnabledUiElements.Find(o => o.Name == e.Name);

            // Set property
            if (uiElement is SpeechEnabledTextControl)
            {
                e.Text = (uiElement as SpeechEnabledTextControl).TextControl.GetText();
            }
            else
            {
                throw new PELVOVANInvalidArgumentException( string.Format( "UIElement '{0}' is not found during UpdateText request", e.Name ), PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.UnknownObject );
            }
        }

        /// <summary>
        /// Event handler for ping UiElement event
        /// </summary>
        private void HandleUiElementPing(object sender, UiElementPingEventArgs e)
        {
            UiElementPingEventArgs args = e;

            args.IsAvailable = false;

            // A single element counts as available when active, without checking the name or
            // document binding.
            if (speechEnabledUiElements.Count == 1)
            {
                args.IsAvailable = speechEnabledUiElements[0].IsActive;
                return;
            }

            SpeechEnabledUiElement uiElement = speechEnabledUiElements.Find(o => o.Name == args.Name);

            if (uiElement != null)
            {
                // With several elements, the named one must be both bound to a document and
                // active.
                if (uiElement.IsBoundToDocument && uiElement.IsActive)
                {
                    args.IsAvailable = true;
                }
            }
        }

        /// <summary>
        /// Handle anchor change event for user typed or pasted special anchors
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A AnchorChangeEventArgs object with information about the event.</param>
        private void HandleAnchorChange(object sender, AnchorChangeEventArgs e)
        {
            ITextControl control = sender as ITextControl;

            if (control == null || session == null)
            {
                return;
            }
            List<AnchorInfo> actualDocumentAnchors = new List<AnchorInfo>(control.GetAllDocumentAnchors());
            List<AnchorInfo> anchorsToRemove = new List<AnchorInfo>();

            // Anchors registered for this control but no longer present in its document are
            // collected first, then removed. This avoids changing the collection while enumerating
            // it.
            foreach (INavigableItem registeredAnchor in this.session.NavigableItems)
            {
                {
                    AnchorInfo anchor = registeredAnchor as AnchorInfo;
                    if (anchor != null && anchor.TextControlName == control.Attributes.Name && !actualDocumentAnchors.Exists(zm => zm.Id == anchor.Id))
                    {
                        anchorsToRemove.Add(anchor);
                    }
                }
            }

            foreach (AnchorInfo anchor in anchorsToRemove)
            {
                this.session.NavigableItems.Remove(anchor);
            }
            // Only anchors not yet registered are added, so existing entries are not duplicated.
            actualDocumentAnchors.RemoveAll(zp => this.session.NavigableItems.Get( zp.Id ) != null);

            this.session.NavigableItems.AddRange(actualDocumentAnchors.ToArray());
        }

        /// <summary>
        /// Handle Copy To Clipboard event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A EventArgs object with no information about the event.</param>
        private void HandleCopyToClipboard(object sender, EventArgs e)
        {
            SpeechEnabledTextControl activeUiElement = this.FocusedUiElement as SpeechEnabledTextControl;
            // Clipboard actions do nothing when the focus is not a text control.
            if (activeUiElement != null)
            {
                activeUiElement.TextControl.CopyToClipboard();
            }
        }

        /// <summary>
        /// Handle Paste From Clipboard event.
        /// </summary>
        /// <param name="sender">The object which raised that event.</param>
        /// <param name="e">A EventArgs object with no information about the event.</param>
        private void HandlePasteFromClipboard(object sender, EventArgs e)
        {
            SpeechEnabledTextControl activeUiElement = this.FocusedUiElement as SpeechEnabledTextControl;
            if (activeUiElement != null)
            {
                activeUiElement.TextControl.PasteFromClipboard();
            }
        }

        #endregion 
    }
}
