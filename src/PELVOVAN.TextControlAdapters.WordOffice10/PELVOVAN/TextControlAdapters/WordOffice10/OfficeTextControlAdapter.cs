using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32.SafeHandles;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using Window = Microsoft.Office.Interop.Word.Window;
using Range = Microsoft.Office.Interop.Word.Range;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    /// <summary>
    /// The text control for a Word document, hosted by Word itself (WordTextControlAdapter) or by
    /// an Outlook inspector (OutlookTextControlAdapter). Offsets are Word character positions.
    /// The overlays (audio focus frame, hypothesis, playback mark) are drawn in a transparent
    /// CoverWindow over the document window; the numbered tags of SelectWord are
    /// SelectionHighlightWindows.
    /// </summary>
    internal abstract class OfficeTextControlAdapter : ITextControl, IDisposable
    {
        /// <summary>
        /// The document window (class _WwG) of the bound document.
        /// </summary>
        protected DocumentWindowHandle _document2WindowHandle;

        protected WordDocumentWrapper _wordDocumentWrapper;

        /// <summary>
        /// Serialises edits of a protected document (see EditProtectedWordDoc).
        /// </summary>
        protected readonly object _editLock = new object();

        private readonly TextControlAttributes attributes = new TextControlAttributes
        {
            Id = Guid.NewGuid(),
            Name = "Document",
            EditMode = EditModes.None,
            Active = true
        };

        private readonly List<WordAnchorInfo> anchors = new List<WordAnchorInfo>();
        private readonly List<SelectionHighlightWindow> highlightWindows = new List<SelectionHighlightWindow>();
        private CoverWindow coverWindow;
        private TrackChangesInfo storedTrackChanges;
        private string currentHypothesis = string.Empty;
        private bool presentationMode;
        private bool disposed;

        public event EventHandler SelectionChanged;

        public event EventHandler TextChanged;

        /// <summary>
        /// The Word document; the UiElement for Word, the inline response editor for Outlook.
        /// </summary>
        public abstract object UiElement { get; }

        protected Document WordDocument => UiElement as Document;

        public TextControlAttributes Attributes => attributes;

        public DocumentInfo DocumentInfo => new DocumentInfo
        {
            Format = TextControlDataFormats.OpenXML,
            ContainsRevisions = WordDocument != null && WordDocument.Revisions.Count > 0
        };

        public bool DisableBorderColor { get; set; }

        protected bool IsSelectionChangeEventSubscribed => SelectionChanged != null;

        protected bool IsTextChangeEventSubscribed => TextChanged != null;

        /// <summary>
        /// Set while the highlight windows of SelectWord are being created; creating them moves
        /// the selection, which must not be reported as a change.
        /// </summary>
        protected bool HighlightWindowsShowInProgress { get; private set; }

        public string CurrentHypothesis
        {
            get => currentHypothesis;
            set
            {
                currentHypothesis = value ?? string.Empty;
                if (coverWindow == null)
                {
                    return;
                }

                if (currentHypothesis.Length == 0)
                {
                    coverWindow.ClearHypothesis();
                    return;
                }

                var selection = WordDocument.ActiveWindow.Selection;
                var rect = GetScreenRect(selection.Range);
                var font = selection.Font;
                coverWindow.DisplayHypothesis(new Point(rect.Left, rect.Top), currentHypothesis,
                    Convert.ToDouble(((dynamic)font).Size), (string)((dynamic)font).Name);
            }
        }

        /// <summary>
        /// Brings the document window to the front and, unless border colouring is disabled,
        /// frames it to show that it has the audio focus; DeclineFocus removes the frame.
        /// </summary>
        public void Focus(AudioFocusType focusType)
        {
            if (focusType == AudioFocusType.DeclineFocus)
            {
                coverWindow?.HideBorder();
                return;
            }

            FocusDocument2WindowHandle();
            if (!DisableBorderColor)
            {
                EnsureCoverWindow();
                coverWindow?.ShowBorder(SystemColors.HighlightColor);
            }
        }

        /// <summary>
        /// While locked, revisions are shown as PELVOVAN needs them (TrackChangesInfo); unlocking
        /// restores the user's view.
        /// </summary>
        public virtual void LockTextControl(AudioFocusType lockAudioFocus)
        {
            if (storedTrackChanges == null && WordDocument != null)
            {
                storedTrackChanges = TrackChangesInfo.FromDocument(WordDocument);
                storedTrackChanges?.ModifiedForPelvovanActivity().ApplyToDocument(WordDocument);
            }
        }

        public virtual void UnlockTextControl()
        {
            if (storedTrackChanges != null && WordDocument != null)
            {
                storedTrackChanges.ApplyToDocument(WordDocument);
            }

            storedTrackChanges = null;
        }

        public void NavigateToAnchor(Guid anchorId)
        {
            var selection = WordDocument.ActiveWindow.Selection;
            var content = WordDocument.Content;
            if (anchorId == DefaultAnchors.DocumentStart)
            {
                selection.SetRange(content.Start, content.Start);
            }
            else if (anchorId == DefaultAnchors.DocumentEnd)
            {
                // The final paragraph mark is not text, so the end is just before it.
                selection.SetRange(content.End - 1, content.End - 1);
            }
            else if (anchorId == DefaultAnchors.LineStart)
            {
                object unit = WdUnitsLine;
                object extend = Missing.Value;
                selection.HomeKey(ref unit, ref extend);
            }
            else if (anchorId == DefaultAnchors.LineEnd)
            {
                object unit = WdUnitsLine;
                object extend = Missing.Value;
                selection.EndKey(ref unit, ref extend);
            }
            else if (anchorId == DefaultAnchors.AnchorStart || anchorId == DefaultAnchors.AnchorEnd)
            {
                var caret = selection.Start;
                var current = anchors.FirstOrDefault(a => a.Range.Start <= caret && caret <= a.Range.End);
                if (current != null)
                {
                    var position = anchorId == DefaultAnchors.AnchorStart ? current.Range.Start : current.Range.End;
                    selection.SetRange(position, position);
                }
            }
            else
            {
                var anchor = anchors.FirstOrDefault(a => a.Id == anchorId);
                if (anchor != null)
                {
                    selection.SetRange(anchor.Range.Start, anchor.Range.End);
                }
            }
        }

        public Guid NavigateToAnchor(NavigationDirection direction)
        {
            var selection = WordDocument.ActiveWindow.Selection;
            var ordered = anchors.OrderBy(a => a.Range.Start);
            var anchor = direction == NavigationDirection.Next
                ? ordered.FirstOrDefault(a => a.Range.Start >= selection.End)
                : ordered.LastOrDefault(a => a.Range.End <= selection.Start);

            if (anchor == null)
            {
                return Guid.Empty;
            }

            selection.SetRange(anchor.Range.Start, anchor.Range.End);
            return anchor.Id;
        }

        public void SelectAll()
        {
            var content = WordDocument.Content;
            WordDocument.ActiveWindow.Selection.SetRange(content.Start, content.End);
        }

        public void TextFormattingToggle(TextFormatting formatting)
        {
            dynamic font = WordDocument.ActiveWindow.Selection.Font;
            using (new EditProtectedWordDoc(WordDocument, _editLock, ref presentationMode))
            {
                switch (formatting)
                {
                    // Word's True is -1; a mixed selection (9999999) becomes formatted.
                    case TextFormatting.Bold:
                        font.Bold = font.Bold == -1 ? 0 : -1;
                        break;
                    case TextFormatting.Italic:
                        font.Italic = font.Italic == -1 ? 0 : -1;
                        break;
                    case TextFormatting.Underline:
                        font.Underline = font.Underline == WdUnderlineSingle ? WdUnderlineNone : WdUnderlineSingle;
                        break;
                }
            }
        }

        /// <summary>
        /// Counts the occurrences of the word and, when asked, tags each with its number in a
        /// highlight window so a spoken number can pick one. An empty word removes the tags.
        /// </summary>
        public int SelectWord(string word, bool showHighlight)
        {
            RemoveSelectionHighlight();
            if (string.IsNullOrEmpty(word))
            {
                return 0;
            }

            var occurrences = FindAll(word);
            if (showHighlight)
            {
                HighlightWindowsShowInProgress = true;
                try
                {
                    var window = WordDocument.ActiveWindow;
                    var handle = _document2WindowHandle?.DangerousGetHandle() ?? IntPtr.Zero;
                    for (var i = 0; i < occurrences.Count; i++)
                    {
                        var highlight = new SelectionHighlightWindow(i + 1, occurrences[i], window, handle, null);
                        highlightWindows.Add(highlight);
                        highlight.Show();
                    }
                }
                finally
                {
                    HighlightWindowsShowInProgress = false;
                }
            }

            return occurrences.Count;
        }

        public void DisambiguateSelection(string word, int wordIndex)
        {
            RemoveSelectionHighlight();
            var occurrences = string.IsNullOrEmpty(word) ? new List<Range>() : FindAll(word);
            if (wordIndex >= 1 && wordIndex <= occurrences.Count)
            {
                var range = occurrences[wordIndex - 1];
                WordDocument.ActiveWindow.Selection.SetRange(range.Start, range.End);
            }
        }

        public void SetSelection(TextRangeBase range)
        {
            WordDocument.ActiveWindow.Selection.SetRange(range.Start, range.End);
        }

        public TextRangeBase GetSelection()
        {
            var selection = WordDocument.ActiveWindow.Selection;
            return new TextRangeBase(selection.Start, selection.End);
        }

        /// <summary>
        /// Replaces the selection by the text; the caret then stands caretOffset characters from
        /// the end of the inserted text (negative: back into it).
        /// </summary>
        public void ReplaceSelection(string text, int caretOffset)
        {
            CurrentHypothesis = string.Empty;
            var selection = WordDocument.ActiveWindow.Selection;
            using (new EditProtectedWordDoc(WordDocument, _editLock, ref presentationMode))
            {
                selection.Text = text ?? string.Empty;
                var caret = Math.Max(0, selection.End + caretOffset);
                selection.SetRange(caret, caret);
            }

            RaiseTextChangedEvent();
        }

        /// <summary>
        /// Inserts a text block (RTF or plain text) for the selection and registers its anchors,
        /// whose positions are relative to the block start.
        /// </summary>
        public void ReplaceSelection(TextBlockContent textBlock)
        {
            CurrentHypothesis = string.Empty;
            var selection = WordDocument.ActiveWindow.Selection;
            var blockStart = selection.Start;
            using (new EditProtectedWordDoc(WordDocument, _editLock, ref presentationMode))
            {
                if (textBlock.DataFormat == DataFormats.Rtf)
                {
                    InsertRtf(selection.Range, textBlock.GetData());
                }
                else
                {
                    selection.Text = textBlock.Text;
                }
            }

            foreach (var info in textBlock.Anchors ?? new List<AnchorInfo>())
            {
                object start = blockStart + info.Position.Start;
                object end = blockStart + info.Position.End;
                anchors.Add(new WordAnchorInfo(info, WordDocument.Range(ref start, ref end), attributes.Name));
            }

            RaiseTextChangedEvent();
        }

        public CaretSurroundings GetCaretSurroundings()
        {
            return new CaretSurroundings { UIElementName = attributes.Name };
        }

        /// <summary>
        /// Playback highlighting: marks the text at the position with the playback mark of the
        /// cover window; no text (or a negative position) removes it.
        /// </summary>
        public void Highlight(string text, int position, int audioPositionMovingSpeed, HighlightPositionInfo positionInfo)
        {
            EnsureCoverWindow();
            if (coverWindow == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(text) || position < 0)
            {
                coverWindow.ClearPlaybackAdorner();
                return;
            }

            object start = position;
            object end = position + text.Length;
            var range = WordDocument.Range(ref start, ref end);
            coverWindow.UpdatePlaybackAdorner(GetScreenRect(range), 0);
            Marshal.ReleaseComObject(range);
        }

        /// <summary>
        /// Replaces the document content: Word XML (as GetDocument gives it) or RTF.
        /// </summary>
        public void SetDocument(byte[] content)
        {
            DisposeAnchors();
            var range = WordDocument.Content;
            using (new EditProtectedWordDoc(WordDocument, _editLock, ref presentationMode))
            {
                var text = System.Text.Encoding.UTF8.GetString(content);
                if (text.TrimStart('\uFEFF', ' ', '\r', '\n').StartsWith("<"))
                {
                    var selection = WordDocument.ActiveWindow.Selection;
                    selection.SetRange(range.Start, range.End);
                    object transform = Missing.Value;
                    selection.InsertXML(text, ref transform);
                }
                else
                {
                    InsertRtf(range, content);
                }
            }

            RaiseTextChangedEvent();
        }

        /// <summary>
        /// The document as Word XML (flat OPC).
        /// </summary>
        public byte[] GetDocument()
        {
            return System.Text.Encoding.UTF8.GetBytes(WordDocument.WordOpenXML);
        }

        public string GetText()
        {
            return WordDocument.Content.Text;
        }

        public IEnumerable<AnchorInfo> GetAllDocumentAnchors()
        {
            return anchors.Select(a => a.BaseInfo).ToArray();
        }

        /// <summary>
        /// Restores anchors saved by SaveAnchors; their positions are Word character positions.
        /// </summary>
        public void LoadAnchors(byte[] anchorData)
        {
            DisposeAnchors();
            foreach (var info in AnchorInfo.Load(anchorData))
            {
                object start = info.Position.Start;
                object end = info.Position.End;
                anchors.Add(new WordAnchorInfo(info, WordDocument.Range(ref start, ref end), attributes.Name));
            }
        }

        public byte[] SaveAnchors()
        {
            return AnchorInfo.Save(GetAllDocumentAnchors());
        }

        public void CopyToClipboard()
        {
            WordDocument.ActiveWindow.Selection.Copy();
        }

        public void PasteFromClipboard()
        {
            using (new EditProtectedWordDoc(WordDocument, _editLock, ref presentationMode))
            {
                WordDocument.ActiveWindow.Selection.Paste();
            }

            RaiseTextChangedEvent();
        }

        public void InitPELVOVANItems()
        {
            CurrentHypothesis = string.Empty;
            RemoveSelectionHighlight();
            coverWindow?.ClearPlaybackAdorner();
        }

        public void CleanPELVOVANItems()
        {
            InitPELVOVANItems();
            DisposeAnchors();
            coverWindow?.HideBorder();
            UnlockTextControl();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the overlay windows and releases the anchor ranges; the hosts release their COM
        /// objects after this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed || !disposing)
            {
                return;
            }

            disposed = true;
            RemoveSelectionHighlight();
            DisposeAnchors();
            if (coverWindow != null)
            {
                coverWindow.Close();
                coverWindow = null;
            }

            _document2WindowHandle?.Dispose();
            _document2WindowHandle = null;
        }

        /// <summary>
        /// Gives the document window the keyboard focus.
        /// </summary>
        protected abstract void FocusDocument2WindowHandle();

        protected void RemoveSelectionHighlight()
        {
            foreach (var window in highlightWindows)
            {
                window.DetachAndClose();
                window.Dispose();
            }

            highlightWindows.Clear();
        }

        protected void RaiseSelectionChangedEvent()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseTextChangedEvent()
        {
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True when the selection lies in the bound document (the marker names the binding in
        /// the log only).
        /// </summary>
        protected bool PelvovanBindingMarker(string marker, Selection selection)
        {
            var document = selection.Document;
            try
            {
                var isBound = WordDocument != null && document != null && document.FullName == WordDocument.FullName;
                if (!isBound)
                {
                    PELVOVANContainer.CurrentLog.Debug(string.Format("Selection outside binding {0}.", marker));
                }

                return isBound;
            }
            finally
            {
                if (document != null)
                {
                    Marshal.ReleaseComObject(document);
                }
            }
        }

        /// <summary>
        /// Only this assembly and the assemblies it names in InternalsVisibleTo may create an
        /// adapter.
        /// </summary>
        protected static void EnforceCodeAccessPermissions(Assembly callingAssembly)
        {
            var thisAssembly = typeof(OfficeTextControlAdapter).Assembly;
            var callerName = callingAssembly.FullName.Split(',')[0];
            var allowed = callingAssembly == thisAssembly || thisAssembly
                .GetCustomAttributes(typeof(InternalsVisibleToAttribute), false)
                .OfType<InternalsVisibleToAttribute>()
                .Any(ivt => ivt.AssemblyName.Split(',')[0] == callerName);

            if (!allowed)
            {
                var message = string.Format("Assembly '{0}' is not allowed to create '{1}'.", callingAssembly.FullName, thisAssembly.FullName);
                PELVOVANContainer.CurrentLog.Error(message);
                throw new PELVOVANInternalErrorException(message);
            }
        }

        /// <summary>
        /// Creates the overlay window over the document window once its handle is known.
        /// </summary>
        protected void EnsureCoverWindow()
        {
            if (coverWindow != null || _document2WindowHandle == null)
            {
                return;
            }

            var mainWindow = System.Windows.Application.Current?.MainWindow;
            var mainWindowHandle = mainWindow != null ? new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle : IntPtr.Zero;
            coverWindow = new CoverWindow(_document2WindowHandle.DangerousGetHandle(), mainWindowHandle)
            {
                Zoom = WordDocument.ActiveWindow.View.Zoom.Percentage
            };
            coverWindow.Show();
        }

        private Rect GetScreenRect(Range range)
        {
            int left, top, width, height;
            WordDocument.ActiveWindow.GetPoint(out left, out top, out width, out height, range);
            return new Rect(left, top, width, height);
        }

        private List<Range> FindAll(string word)
        {
            var found = new List<Range>();
            var content = WordDocument.Content;
            var find = content.Find;
            find.Text = word;
            find.Forward = true;
            object missing = Missing.Value;
            object findText = word;
            object matchCase = true;
            object wrap = WdFindStop;
            while (find.Execute(ref findText, ref matchCase, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref wrap, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing))
            {
                // After a successful Execute the searched range is the occurrence.
                found.Add(content.Duplicate);
                object direction = WdCollapseDirection.wdCollapseEnd;
                content.Collapse(ref direction);
            }

            return found;
        }

        /// <summary>
        /// Word takes RTF through a file: the data is written to a temporary .rtf file and
        /// inserted over the range.
        /// </summary>
        private static void InsertRtf(Range range, byte[] rtf)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".rtf");
            File.WriteAllBytes(path, rtf);
            try
            {
                ((dynamic)range).InsertFile(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private void DisposeAnchors()
        {
            foreach (var anchor in anchors)
            {
                anchor.Dispose();
            }

            anchors.Clear();
        }

        // Word constants passed as VARIANTs: WdUnits.wdLine, WdFindWrap.wdFindStop, WdUnderline.
        private const int WdUnitsLine = 5;
        private const int WdFindStop = 0;
        private const int WdUnderlineNone = 0;
        private const int WdUnderlineSingle = 1;

        /// <summary>
        /// A window handle that this process does not own: nothing is released with it.
        /// </summary>
        protected internal sealed class DocumentWindowHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public DocumentWindowHandle(IntPtr handle)
                : base(false)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle()
            {
                return true;
            }
        }
    }
}
