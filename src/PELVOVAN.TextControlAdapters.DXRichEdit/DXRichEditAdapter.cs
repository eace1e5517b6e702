using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using DevExpress.XtraRichEdit.API.Native;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Reporting.Visuals.Wpf;
using RichEditControl = DevExpress.Xpf.RichEdit.RichEditControl;

namespace PELVOVAN.TextControlAdapters.DXRichEdit
{
    /// <summary>
    /// The text control for a DevExpress RichEdit control. Offsets are those of the text as
    /// RichEditExtension counts it (GetPelvovanCompliantText); the overlays are drawn by
    /// DxAdornerManager.
    /// </summary>
    internal class DXRichEditAdapter : ITextControl, IDisposable
    {
        private readonly RichEditControl richEdit;
        private readonly DxAdornerManager adornerManager;
        private readonly TextControlAttributes attributes;
        private readonly List<DxRichEditAnchorInfo> anchors = new List<DxRichEditAnchorInfo>();

        private string currentHypothesis = string.Empty;
        private bool isLocked;
        private bool wasReadOnly;
        private bool disposed;

        /// <summary>
        /// The control comes in as object because the SDK finds it by its type name.
        /// </summary>
        public DXRichEditAdapter(object richEditControl)
        {
            richEdit = richEditControl as RichEditControl
                ?? throw new ArgumentException("The text control is not a DevExpress RichEditControl.", nameof(richEditControl));
            adornerManager = new DxAdornerManager(richEdit);
            attributes = new TextControlAttributes
            {
                Id = Guid.NewGuid(),
                Name = richEdit.Name,
                EditMode = EditModes.None,
                Active = true
            };
        }

        private Document Document => richEdit.Document;

        public object UiElement => richEdit;

        public TextControlAttributes Attributes
        {
            get
            {
                attributes.Name = richEdit.Name;
                return attributes;
            }
        }

        public DocumentInfo DocumentInfo => new DocumentInfo { Format = TextControlDataFormats.CompressedExtendedTextWithFontInfo, ContainsRevisions = false };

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
                adornerManager.RemoveAllAdorners(typeof(HypothesisAdorner));
                if (currentHypothesis.Length > 0)
                {
                    var positionInfo = new StringBuilder();
                    adornerManager.InitHypothesisAdorner(Document.CaretPosition, currentHypothesis, ref positionInfo);
                }
            }
        }

        /// <summary>
        /// Gives the control the keyboard focus and, unless border colouring is disabled, frames
        /// it to show that it has the audio focus; DeclineFocus removes the frame.
        /// </summary>
        public void Focus(AudioFocusType focusType)
        {
            adornerManager.RemoveAllAdorners(typeof(StateIndicatorAdorner));
            if (focusType == AudioFocusType.DeclineFocus)
            {
                return;
            }

            richEdit.Focus();
            if (!DisableBorderColor)
            {
                adornerManager.InitStateIndicatorAdorner(SystemColors.HighlightColor, 0);
            }
        }

        /// <summary>
        /// While locked (dictation or playback owns the text) the control is read-only.
        /// </summary>
        public void LockTextControl(AudioFocusType lockAudioFocus)
        {
            if (!isLocked)
            {
                wasReadOnly = richEdit.ReadOnly;
                richEdit.ReadOnly = true;
                isLocked = true;
            }
        }

        public void UnlockTextControl()
        {
            if (isLocked)
            {
                richEdit.ReadOnly = wasReadOnly;
                isLocked = false;
            }
        }

        /// <summary>
        /// Moves the caret to one of the DefaultAnchors or selects the anchor with the given id.
        /// </summary>
        public void NavigateToAnchor(Guid anchorId)
        {
            var caret = Document.CaretPosition;
            var text = Document.GetText(Document.Range);
            if (anchorId == DefaultAnchors.DocumentStart)
            {
                MoveCaret(Document.Range.Start.ToInt());
            }
            else if (anchorId == DefaultAnchors.DocumentEnd)
            {
                // The final paragraph mark is not text, so the end is just before it.
                MoveCaret(Document.Range.End.ToInt() - 1);
            }
            else if (anchorId == DefaultAnchors.LineStart)
            {
                var position = caret.ToInt();
                MoveCaret(position == 0 ? 0 : text.LastIndexOf('\r', position - 1) + 1);
            }
            else if (anchorId == DefaultAnchors.LineEnd)
            {
                var end = text.IndexOf('\r', caret.ToInt());
                MoveCaret(end < 0 ? Document.Range.End.ToInt() - 1 : end);
            }
            else if (anchorId == DefaultAnchors.AnchorStart || anchorId == DefaultAnchors.AnchorEnd)
            {
                var current = anchors.FirstOrDefault(a => a.Range.Contains(caret));
                if (current != null)
                {
                    MoveCaret(anchorId == DefaultAnchors.AnchorStart ? current.Range.Start.ToInt() : current.Range.End.ToInt());
                }
            }
            else
            {
                var anchor = anchors.FirstOrDefault(a => a.Id == anchorId);
                if (anchor != null)
                {
                    Document.Selection = anchor.Range;
                }
            }
        }

        /// <summary>
        /// Selects the next (previous) anchor after (before) the selection; Guid.Empty when there
        /// is none.
        /// </summary>
        public Guid NavigateToAnchor(NavigationDirection direction)
        {
            var ordered = anchors.OrderBy(a => a.Range.Start.ToInt());
            var anchor = direction == NavigationDirection.Next
                ? ordered.FirstOrDefault(a => a.Range.Start >= Document.Selection.End)
                : ordered.LastOrDefault(a => a.Range.End <= Document.Selection.Start);

            if (anchor == null)
            {
                return Guid.Empty;
            }

            Document.Selection = anchor.Range;
            return anchor.Id;
        }

        public void SelectAll()
        {
            Document.Selection = Document.CreateRange(Document.Range.Start, Document.Range.Length - 1);
        }

        public void TextFormattingToggle(TextFormatting formatting)
        {
            var properties = Document.BeginUpdateCharacters(Document.Selection);
            switch (formatting)
            {
                case TextFormatting.Bold:
                    properties.Bold = !(properties.Bold ?? false);
                    break;
                case TextFormatting.Italic:
                    properties.Italic = !(properties.Italic ?? false);
                    break;
                case TextFormatting.Underline:
                    properties.Underline = properties.Underline == UnderlineType.Single ? UnderlineType.None : UnderlineType.Single;
                    break;
            }

            Document.EndUpdateCharacters(properties);
        }

        /// <summary>
        /// Counts the occurrences of the word and, when asked, tags each with its number so a
        /// spoken number can pick one (see DisambiguateSelection). An empty word clears the tags.
        /// </summary>
        public int SelectWord(string word, bool showHighlight)
        {
            adornerManager.RemoveAllAdorners(typeof(SelectAdorner));
            if (string.IsNullOrEmpty(word))
            {
                return 0;
            }

            var occurrences = Document.FindEx(word);
            if (showHighlight)
            {
                for (var i = 0; i < occurrences.Length; i++)
                {
                    adornerManager.InitSelectAdorner(occurrences[i], i + 1);
                }
            }

            return occurrences.Length;
        }

        /// <summary>
        /// Selects the wordIndex-th (1-based, as tagged by SelectWord) occurrence of the word.
        /// </summary>
        public void DisambiguateSelection(string word, int wordIndex)
        {
            adornerManager.RemoveAllAdorners(typeof(SelectAdorner));
            var occurrences = string.IsNullOrEmpty(word) ? new DocumentRange[0] : Document.FindEx(word);
            if (wordIndex >= 1 && wordIndex <= occurrences.Length)
            {
                Document.Selection = occurrences[wordIndex - 1];
            }
        }

        public void SetSelection(TextRangeBase range)
        {
            Document.Selection = Document.CreateRange(range.Start, range.Length);
        }

        public TextRangeBase GetSelection()
        {
            return new TextRangeBase(
                Document.GetCharacterPosition(Document.Selection.Start),
                Document.GetCharacterPosition(Document.Selection.End));
        }

        /// <summary>
        /// Replaces the selection by the text; the caret then stands caretOffset characters from
        /// the end of the inserted text (negative: back into it).
        /// </summary>
        public void ReplaceSelection(string text, int caretOffset)
        {
            CurrentHypothesis = string.Empty;
            var start = Document.Selection.Start.ToInt();
            var inserted = text ?? string.Empty;
            Document.Replace(Document.Selection, inserted);
            MoveCaret(Math.Max(0, start + inserted.Length + caretOffset));
        }

        /// <summary>
        /// Inserts a text block (RTF or plain text) for the selection and registers its anchors,
        /// whose positions are relative to the block start.
        /// </summary>
        public void ReplaceSelection(TextBlockContent textBlock)
        {
            CurrentHypothesis = string.Empty;
            var blockStart = Document.Selection.Start.ToInt();

            if (textBlock.DataFormat == DataFormats.Rtf)
            {
                Document.Delete(Document.Selection);
                Document.InsertRtfText(Document.CreatePosition(blockStart), Encoding.Default.GetString(textBlock.GetData()));
            }
            else
            {
                Document.Replace(Document.Selection, textBlock.Text);
            }

            foreach (var info in textBlock.Anchors ?? new List<AnchorInfo>())
            {
                info.TextControlName = richEdit.Name;
                anchors.Add(new DxRichEditAnchorInfo(info, richEdit, blockStart));
            }

            MoveCaret(blockStart + (textBlock.Text ?? string.Empty).Length);
        }

        public CaretSurroundings GetCaretSurroundings()
        {
            return new CaretSurroundings { UIElementName = richEdit.Name };
        }

        /// <summary>
        /// Playback highlighting: marks the text at the position with the playback mark; no text
        /// (or a negative position) removes it.
        /// </summary>
        public void Highlight(string text, int position, int audioPositionMovingSpeed, HighlightPositionInfo positionInfo)
        {
            adornerManager.RemoveAllAdorners(typeof(PlaybackAdorner));
            if (string.IsNullOrEmpty(text) || position < 0)
            {
                return;
            }

            adornerManager.InitPlaybackAdorner(Document.CreateRange(position, text.Length), 0);
        }

        /// <summary>
        /// Loads a document saved by GetDocument: the RTF of the document (text with its font
        /// information), GZip-compressed.
        /// </summary>
        public void SetDocument(byte[] content)
        {
            anchors.Clear();
            using (var input = new GZipStream(new MemoryStream(content), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                Document.RtfText = reader.ReadToEnd();
            }
        }

        public byte[] GetDocument()
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                using (var writer = new StreamWriter(gzip, Encoding.UTF8))
                {
                    writer.Write(Document.RtfText);
                }

                return output.ToArray();
            }
        }

        public string GetText()
        {
            return Document.GetPelvovanCompliantText();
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
                anchors.Add(new DxRichEditAnchorInfo(info, richEdit));
            }
        }

        public byte[] SaveAnchors()
        {
            return AnchorInfo.Save(GetAllDocumentAnchors());
        }

        public void CopyToClipboard()
        {
            richEdit.Copy();
        }

        public void PasteFromClipboard()
        {
            richEdit.Paste();
        }

        public void InitPELVOVANItems()
        {
            CurrentHypothesis = string.Empty;
            adornerManager.RemoveAllAdorners(typeof(SelectAdorner));
            adornerManager.RemoveAllAdorners(typeof(PlaybackAdorner));
        }

        public void CleanPELVOVANItems()
        {
            InitPELVOVANItems();
            anchors.Clear();
            adornerManager.RemoveAllAdorners(typeof(StateIndicatorAdorner));
            UnlockTextControl();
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
            UnlockTextControl();
            adornerManager.Dispose();
        }

        private void MoveCaret(int position)
        {
            Document.CaretPosition = Document.CreatePosition(position);
            Document.Selection = Document.CreateRange(Document.CaretPosition, 0);
        }
    }
}
