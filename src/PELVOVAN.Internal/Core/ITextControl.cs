using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A text control (WPF RichTextBox, DevExpress RichEdit, Word document, Outlook inspector) as
    /// the reporting layer drives it, through the text control adapters.
    /// </summary>
    internal interface ITextControl
    {
        /// <summary>
        /// The wrapped control (RichTextBox, RichEditControl, Word document ...).
        /// </summary>
        object UiElement { get; }

        TextControlAttributes Attributes { get; }

        /// <summary>
        /// The text of the current recognition hypothesis shown in the control; empty for none.
        /// </summary>
        string CurrentHypothesis { get; set; }

        bool DisableBorderColor { get; set; }

        void LockTextControl(AudioFocusType lockAudioFocus);

        void UnlockTextControl();

        void Focus(AudioFocusType focusType);

        /// <summary>
        /// Moves the caret to the anchor; DefaultAnchors name the fixed places.
        /// </summary>
        void NavigateToAnchor(Guid anchorId);

        IEnumerable<AnchorInfo> GetAllDocumentAnchors();

        void LoadAnchors(byte[] anchorData);

        void SetDocument(byte[] content);

        string GetText();

        TextRangeBase GetSelection();

        void SetSelection(TextRangeBase range);

        void SelectAll();

        /// <summary>
        /// Replaces the selection by the text; the caret then stands at the given offset from
        /// the end of the inserted text.
        /// </summary>
        void ReplaceSelection(string text, int caretOffset);

        /// <summary>
        /// Selects (and with showHighlight marks) the occurrences of the word; returns their
        /// number.
        /// </summary>
        int SelectWord(string word, bool showHighlight);

        void Highlight(string text, int position, int audioPositionMovingSpeed, HighlightPositionInfo positionInfo);

        /// <summary>
        /// Moves the caret to the next or previous anchor; returns its id.
        /// </summary>
        Guid NavigateToAnchor(NavigationDirection direction);

        void TextFormattingToggle(TextFormatting formatting);

        void DisambiguateSelection(string text, int index);

        CaretSurroundings GetCaretSurroundings();

        void ReplaceSelection(TextBlockContent content);

        /// <summary>
        /// After a document was created or opened: the marks the SDK left in the control for the
        /// previous document (hypothesis, playback and select marks) go.
        /// </summary>
        void InitPELVOVANItems();

        /// <summary>
        /// When the session closes: the SDK's marks, anchors and focus frame leave the control,
        /// which is writable again; its text stays.
        /// </summary>
        void CleanPELVOVANItems();

        byte[] SaveAnchors();

        byte[] GetDocument();

        DocumentInfo DocumentInfo { get; }

        void CopyToClipboard();

        void PasteFromClipboard();
    }
}
