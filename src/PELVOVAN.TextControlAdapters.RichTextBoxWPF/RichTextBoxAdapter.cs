using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Reporting.Visuals.Wpf;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    /// <summary>
    /// The text control for a WPF RichTextBox. Offsets are plain-text offsets as XAMLHelper counts
    /// them (a paragraph break is one character); anchors are kept as live text ranges.
    /// </summary>
    internal class RichTextBoxAdapter : ITextControl, IDisposable
    {
        private readonly RichTextBox rtb;
        private readonly XAMLHelper xamlHelper;
        private readonly TextControlAttributes attributes;
        private readonly List<RtbAnchorInfo> anchors = new List<RtbAnchorInfo>();
        private readonly List<SelectAndSayAdorner> selectAdorners = new List<SelectAndSayAdorner>();

        private HypothesisAdorner hypothesisAdorner;
        private MovingAdorner playbackAdorner;
        private StateIndicatorAdorner stateIndicatorAdorner;
        private string currentHypothesis = string.Empty;
        private bool isLocked;
        private bool wasReadOnly;
        private bool disposed;

        public RichTextBoxAdapter(RichTextBox richTextBox)
        {
            rtb = richTextBox ?? throw new ArgumentNullException(nameof(richTextBox));
            xamlHelper = new XAMLHelper(rtb.Document);
            attributes = new TextControlAttributes
            {
                Id = Guid.NewGuid(),
                Name = rtb.Name,
                EditMode = EditModes.None,
                Active = true
            };
        }

        public object UiElement => rtb;

        public TextControlAttributes Attributes
        {
            get
            {
                // The element name may be set after binding (e.g. by XAML loading).
                attributes.Name = rtb.Name;
                return attributes;
            }
        }

        public DocumentInfo DocumentInfo => new DocumentInfo { Format = TextControlDataFormats.XamlPackage, ContainsRevisions = false };

        public bool DisableBorderColor { get; set; }

        /// <summary>
        /// The preview of the text being recognised, shown at the caret; an empty text removes it.
        /// </summary>
        public string CurrentHypothesis
        {
            get => currentHypothesis;
            set
            {
                currentHypothesis = value ?? string.Empty;
                RemoveAdorner(ref hypothesisAdorner);
                if (currentHypothesis.Length > 0)
                {
                    hypothesisAdorner = AddAdorner(new HypothesisAdorner(rtb, rtb.CaretPosition, currentHypothesis));
                }
            }
        }

        /// <summary>
        /// Gives the box the keyboard focus and, unless border colouring is disabled, frames it to
        /// show that it has the audio focus; DeclineFocus removes the frame.
        /// </summary>
        public void Focus(AudioFocusType focusType)
        {
            RemoveAdorner(ref stateIndicatorAdorner);
            if (focusType == AudioFocusType.DeclineFocus)
            {
                return;
            }

            rtb.Focus();
            if (!DisableBorderColor)
            {
                stateIndicatorAdorner = AddAdorner(new StateIndicatorAdorner(rtb, SystemColors.HighlightColor, 0));
            }
        }

        /// <summary>
        /// While locked (dictation or playback owns the text) the box is read-only.
        /// </summary>
        public void LockTextControl(AudioFocusType lockAudioFocus)
        {
            if (!isLocked)
            {
                wasReadOnly = rtb.IsReadOnly;
                rtb.IsReadOnly = true;
                isLocked = true;
            }
        }

        public void UnlockTextControl()
        {
            if (isLocked)
            {
                rtb.IsReadOnly = wasReadOnly;
                isLocked = false;
            }
        }

        /// <summary>
        /// Moves the caret to one of the DefaultAnchors or selects the anchor with the given id.
        /// </summary>
        public void NavigateToAnchor(Guid anchorId)
        {
            var caret = rtb.CaretPosition;
            if (anchorId == DefaultAnchors.DocumentStart)
            {
                MoveCaret(rtb.Document.ContentStart);
            }
            else if (anchorId == DefaultAnchors.DocumentEnd)
            {
                MoveCaret(rtb.Document.ContentEnd);
            }
            else if (anchorId == DefaultAnchors.LineStart)
            {
                MoveCaret(caret.GetLineStartPosition(0) ?? caret);
            }
            else if (anchorId == DefaultAnchors.LineEnd)
            {
                var nextLine = caret.GetLineStartPosition(1);
                MoveCaret(nextLine != null
                    ? nextLine.GetNextInsertionPosition(LogicalDirection.Backward) ?? nextLine
                    : rtb.Document.ContentEnd);
            }
            else if (anchorId == DefaultAnchors.AnchorStart || anchorId == DefaultAnchors.AnchorEnd)
            {
                var current = anchors.FirstOrDefault(a => a.Range.Contains(caret));
                if (current != null)
                {
                    MoveCaret(anchorId == DefaultAnchors.AnchorStart ? current.Range.Start : current.Range.End);
                }
            }
            else
            {
                var anchor = anchors.FirstOrDefault(a => a.Id == anchorId);
                if (anchor != null)
                {
                    rtb.Selection.Select(anchor.Range.Start, anchor.Range.End);
                }
            }
        }

        /// <summary>
        /// Selects the next (previous) anchor after (before) the caret; Guid.Empty when there is
        /// none.
        /// </summary>
        public Guid NavigateToAnchor(NavigationDirection direction)
        {
            var caret = direction == NavigationDirection.Next ? rtb.Selection.End : rtb.Selection.Start;
            var ordered = anchors.OrderBy(a => a.Range.Start, Comparer<TextPointer>.Create((x, y) => x.CompareTo(y)));
            var anchor = direction == NavigationDirection.Next
                ? ordered.FirstOrDefault(a => a.Range.Start.CompareTo(caret) >= 0)
                : ordered.LastOrDefault(a => a.Range.End.CompareTo(caret) <= 0);

            if (anchor == null)
            {
                return Guid.Empty;
            }

            rtb.Selection.Select(anchor.Range.Start, anchor.Range.End);
            return anchor.Id;
        }

        public void SelectAll()
        {
            rtb.SelectAll();
        }

        public void TextFormattingToggle(TextFormatting formatting)
        {
            switch (formatting)
            {
                case TextFormatting.Bold:
                    EditingCommands.ToggleBold.Execute(null, rtb);
                    break;
                case TextFormatting.Italic:
                    EditingCommands.ToggleItalic.Execute(null, rtb);
                    break;
                case TextFormatting.Underline:
                    EditingCommands.ToggleUnderline.Execute(null, rtb);
                    break;
            }
        }

        /// <summary>
        /// Counts the occurrences of the word and, when asked, tags each with its number so a
        /// spoken number can pick one (see DisambiguateSelection). An empty word clears the tags.
        /// </summary>
        public int SelectWord(string word, bool showHighlight)
        {
            ClearSelectAdorners();
            if (string.IsNullOrEmpty(word))
            {
                return 0;
            }

            var occurrences = xamlHelper.Find(word);
            if (showHighlight)
            {
                for (var i = 0; i < occurrences.Length; i++)
                {
                    var adorner = AddAdorner(new SelectAndSayAdorner(rtb, occurrences[i].Start, occurrences[i].End, i + 1));
                    if (adorner != null)
                    {
                        selectAdorners.Add(adorner);
                    }
                }
            }

            return occurrences.Length;
        }

        /// <summary>
        /// Selects the wordIndex-th (1-based, as tagged by SelectWord) occurrence of the word.
        /// </summary>
        public void DisambiguateSelection(string word, int wordIndex)
        {
            ClearSelectAdorners();
            var occurrences = string.IsNullOrEmpty(word) ? new TextRange[0] : xamlHelper.Find(word);
            if (wordIndex >= 1 && wordIndex <= occurrences.Length)
            {
                rtb.Selection.Select(occurrences[wordIndex - 1].Start, occurrences[wordIndex - 1].End);
            }
        }

        public void SetSelection(TextRangeBase range)
        {
            var start = xamlHelper.GetTextPointer(range.Start) ?? rtb.Document.ContentEnd;
            var end = xamlHelper.GetTextPointer(range.End) ?? rtb.Document.ContentEnd;
            rtb.Selection.Select(start, end);
        }

        public TextRangeBase GetSelection()
        {
            return new TextRangeBase(xamlHelper.GetOffset(rtb.Selection.Start), xamlHelper.GetOffset(rtb.Selection.End));
        }

        /// <summary>
        /// Replaces the selection by the text; the caret then stands caretOffset characters from
        /// the end of the inserted text (negative: back into it).
        /// </summary>
        public void ReplaceSelection(string text, int caretOffset)
        {
            CurrentHypothesis = string.Empty;
            rtb.Selection.Text = text ?? string.Empty;
            var caret = xamlHelper.GetOffset(rtb.Selection.End) + caretOffset;
            MoveCaret(xamlHelper.GetTextPointer(Math.Max(0, caret)) ?? rtb.Document.ContentEnd);
        }

        /// <summary>
        /// Inserts a text block (RTF or plain text) for the selection and registers its anchors,
        /// whose positions are relative to the block start.
        /// </summary>
        public void ReplaceSelection(TextBlockContent textBlock)
        {
            CurrentHypothesis = string.Empty;
            var blockStart = xamlHelper.GetOffset(rtb.Selection.Start);

            if (textBlock.DataFormat == DataFormats.Rtf)
            {
                using (var stream = new MemoryStream(textBlock.GetData()))
                {
                    rtb.Selection.Load(stream, DataFormats.Rtf);
                }
            }
            else
            {
                rtb.Selection.Text = textBlock.Text;
            }

            var start = xamlHelper.GetTextPointer(blockStart) ?? rtb.Document.ContentStart;
            foreach (var info in textBlock.Anchors ?? new List<AnchorInfo>())
            {
                info.TextControlName = rtb.Name;
                anchors.Add(new RtbAnchorInfo(info, rtb, start));
            }

            MoveCaret(rtb.Selection.End);
        }

        public CaretSurroundings GetCaretSurroundings()
        {
            return new CaretSurroundings { UIElementName = rtb.Name };
        }

        /// <summary>
        /// Playback highlighting: marks the text at the position (a plain-text offset) with a mark
        /// that moves by the given speed; no text (or a negative position) removes it.
        /// </summary>
        public void Highlight(string text, int position, int audioPositionMovingSpeed, HighlightPositionInfo positionInfo)
        {
            if (string.IsNullOrEmpty(text) || position < 0)
            {
                RemoveAdorner(ref playbackAdorner);
                return;
            }

            var start = xamlHelper.GetTextPointer(position);
            var end = xamlHelper.GetTextPointer(position + text.Length) ?? rtb.Document.ContentEnd;
            if (start == null)
            {
                RemoveAdorner(ref playbackAdorner);
                return;
            }

            if (playbackAdorner != null)
            {
                playbackAdorner.UpdateRange(start, end, audioPositionMovingSpeed);
            }
            else
            {
                playbackAdorner = AddAdorner(new MovingAdorner(rtb, start, end, audioPositionMovingSpeed));
            }
        }

        public void SetDocument(byte[] content)
        {
            anchors.Clear();
            var range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            using (var stream = new MemoryStream(content))
            {
                range.Load(stream, DataFormats.XamlPackage);
            }
        }

        public byte[] GetDocument()
        {
            var range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                range.Save(stream, DataFormats.XamlPackage);
                return stream.ToArray();
            }
        }

        public string GetText()
        {
            return xamlHelper.GetText();
        }

        public IEnumerable<AnchorInfo> GetAllDocumentAnchors()
        {
            return anchors.Select(a => a.BaseInfo).ToArray();
        }

        /// <summary>
        /// Restores anchors saved by SaveAnchors; their positions are document offsets.
        /// </summary>
        public void LoadAnchors(byte[] anchorData)
        {
            anchors.Clear();
            foreach (var info in AnchorInfo.Load(anchorData))
            {
                anchors.Add(new RtbAnchorInfo(info, rtb));
            }
        }

        public byte[] SaveAnchors()
        {
            return AnchorInfo.Save(GetAllDocumentAnchors());
        }

        public void InitPELVOVANItems()
        {
            CurrentHypothesis = string.Empty;
            ClearSelectAdorners();
            RemoveAdorner(ref playbackAdorner);
        }

        public void CleanPELVOVANItems()
        {
            InitPELVOVANItems();
            anchors.Clear();
            RemoveAdorner(ref stateIndicatorAdorner);
            UnlockTextControl();
        }

        public void CopyToClipboard()
        {
            rtb.Copy();
        }

        public void PasteFromClipboard()
        {
            rtb.Paste();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed || !disposing)
            {
                return;
            }

            disposed = true;
            ClearSelectAdorners();
            RemoveAdorner(ref hypothesisAdorner);
            RemoveAdorner(ref playbackAdorner);
            RemoveAdorner(ref stateIndicatorAdorner);
            UnlockTextControl();
        }

        private void MoveCaret(TextPointer position)
        {
            rtb.Selection.Select(position, position);
        }

        private void ClearSelectAdorners()
        {
            var layer = AdornerLayer.GetAdornerLayer(rtb);
            foreach (var adorner in selectAdorners)
            {
                layer?.Remove(adorner);
            }

            selectAdorners.Clear();
        }

        /// <summary>
        /// Adds the adorner to the box's adorner layer; null when the box has none (it is not
        /// shown yet).
        /// </summary>
        private T AddAdorner<T>(T adorner) where T : Adorner
        {
            var layer = AdornerLayer.GetAdornerLayer(rtb);
            DocumentAdornerManager.ValidateAdornerLayer(layer);
            if (layer == null)
            {
                return null;
            }

            layer.Add(adorner);
            return adorner;
        }

        private void RemoveAdorner<T>(ref T adorner) where T : Adorner
        {
            if (adorner != null)
            {
                AdornerLayer.GetAdornerLayer(rtb)?.Remove(adorner);
                adorner = null;
            }
        }
    }
}
