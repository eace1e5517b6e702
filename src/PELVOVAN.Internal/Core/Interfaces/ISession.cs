using System;

namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>
    /// The side of a session that the UI element controller works with: the session asks the UI
    /// (through these events) to show, select, navigate and lock text, and is told which text
    /// control is active.
    /// </summary>
    internal interface ISession
    {
        event EventHandler<NavigateToAnchorEventArgs> NavigateToAnchor;

        event EventHandler<TryNavigateToAnchorEventArgs> TryNavigateToAnchor;

        event EventHandler<FormatTextEventArgs> FormatText;

        event EventHandler<HighlightWordOccurrencesEventArgs> HighlightWordOccurrences;

        event EventHandler<SelectEventArgs> Select;

        event EventHandler<SelectWordEventArgs> SelectWord;

        event EventHandler<RecognizedTextEventArgs> RecognizedText;

        event EventHandler<UpdateCaretSurroundingsEventArgs> UpdateCaretSurroundingsEvent;

        event EventHandler<UpdateSelectionEventArgs> UpdateSelectionEvent;

        event EventHandler<HypothesisEventArgs> CurrentHypothesis;

        event EventHandler<HighlightEventArgs> Highlight;

        event EventHandler<LockTextControlEventArgs> LockTextControl;

        event EventHandler<DocumentOpeningEventArgs> DocumentOpening;

        event EventHandler<DocumentDataRequestEventArgs> DocumentSaving;

        event EventHandler<RecordingStartingEventArgs> RecordingStarting;

        event EventHandler<MoveCaretEventArgs> MoveCaret;

        event EventHandler<UpdateTextEventArgs> UpdateTextEvent;

        event EventHandler<UiElementPingEventArgs> PingUiElementEvent;

        event EventHandler CopyToClipboard;

        event EventHandler PasteFromClipboard;

        /// <summary>
        /// Held by the UI while it changes its elements, so the session does not use them
        /// meanwhile.
        /// </summary>
        object UiElementsLock { get; }

        /// <summary>
        /// The speech-enabled elements and anchors that can be navigated to by voice.
        /// </summary>
        NavigableItemCollection NavigableItems { get; }

        bool IsDictationActive { get; }

        void ActiveTextControlChanged(AudioFocusType? focusType);
    }
}
