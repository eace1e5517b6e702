/*
 * Converts between positions in a WPF FlowDocument and character offsets in a flattened plain-text
 * view of it. IteratePositions walks context positions from a start pointer, appending run text
 * and separator characters until a target is reached. CalculateText stops at a given TextPointer;
 * CalculateOffset stops at a given text length. TextLength and GetOffset measure text built this
 * way, and GetTextPointer maps a character offset back to a pointer. Each of these calls walks the
 * document again from its start pointer, so cost grows with the distance covered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    internal class XAMLHelper
    {
        private readonly FlowDocument _XAMLDocument;

        public XAMLHelper(FlowDocument document)
        {
            _XAMLDocument = document;
        }

        public int TextLength
        {
            // Rebuilds the whole document text every time it is read.
            get { return GetText().Length; }
        }

        /// <summary>
        /// Returns the string between the two specified location
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public string GetText(TextPointer start, TextPointer end)
        {
            if (start == null)
                throw new ArgumentException(Resources.IMPL_EXCEPTION, "start");
            if (end == null)
                throw new ArgumentException(Resources.IMPL_EXCEPTION, "end");

            CalculateText calc = new CalculateText(start, end);
            return calc.StringBuilder.ToString();
        }

        public string GetText()
        {
            return GetText(_XAMLDocument.ContentStart, _XAMLDocument.ContentEnd);
        }


        /// <summary>
        /// Returns the pointer's character offset in the flattened text: the length of the text
        /// built from ContentStart up to the pointer, separators included.
        /// </summary>
        public int GetOffset(TextPointer pointer)
        {
            if (pointer == null)
                throw new ArgumentException(Resources.IMPL_EXCEPTION, "pointer");

            return GetText(_XAMLDocument.ContentStart, pointer).Length;
        }

        public TextPointer GetTextPointer(int offset)
        {
            if (offset < 0) throw new ArgumentException(Resources.OFFSET_INVALID, Resources.OFFSET);
            return GetTextPointer(_XAMLDocument.ContentStart, offset);
        }

        /// <summary>
        /// Walks from start until the built text holds offset characters, trims a partly used run
        /// back to that count, then snaps forward to an insertion position. Returns null when the
        /// walk runs past the document end.
        /// </summary>
        public TextPointer GetTextPointer(TextPointer start, int offset)
        {
            if (start == null)
                throw new ArgumentException(Resources.IMPL_EXCEPTION, Resources.START);
            if (offset < 0)
                throw new ArgumentException(Resources.OFFSET_INVALID, Resources.OFFSET);

            CalculateOffset calc = new CalculateOffset(start, offset);
            return calc.End != null ? calc.End.GetInsertionPosition(LogicalDirection.Forward) : null;
        }


        /// <summary>
        /// Calculate current offset
        /// </summary>
        /// <param name="position">Current object offset in text</param>
        /// <returns></returns>
        public int GetOffset(int position)
        {
            // Here position is a TextPointer symbol offset, not a character offset. It is
            // converted to a flattened-text offset, or -1 when it lies beyond the document.
            if (position < 0) throw new ArgumentException(Resources.OFFSET_INVALID, Resources.OFFSET);
            TextPointer start;
            if ((start = _XAMLDocument.ContentStart.GetPositionAtOffset(position)) != null)
                return GetOffset(start);
            return -1;
        }

        /// <summary>
        /// Also takes a symbol offset. Returns the first character of the text run that follows it,
        /// or '\0' when no text follows directly, as at an element edge or past the end.
        /// </summary>
        public char GetCharAt(int position)
        {
            if (position < 0) throw new ArgumentException(Resources.OFFSET_INVALID, Resources.OFFSET);
            TextPointer tp;
            if ((tp = _XAMLDocument.ContentStart.GetPositionAtOffset(position)) != null)
            {
                string runText = tp.GetTextInRun(LogicalDirection.Forward);
                if (!string.IsNullOrEmpty(runText))
                    return runText[0];
            }
            return '\0';
        }

        private sealed class CalculateText : IteratePositions<TextPointer>
        {
            public CalculateText(TextPointer start, TextPointer end)
                : base(start, end)
            {
            }

            protected override int Offset(TextPointer pointer)
            {
                // Negative while the walk position End is still before the target pointer;
                // otherwise, the number of symbols it has gone past.
                return pointer.GetOffsetToPosition(End);
            }
        }

        private sealed class CalculateOffset : IteratePositions<int>
        {
            public CalculateOffset(TextPointer start, int position)
                : base(start, position)
            {
                // A length that differs from the request is only logged as a warning with the
                // difference. This happens when the walk hit the document end or a separator
                // carried it past the target.
                if (StringBuilder.Length != position)
                    ((log4net.Core.LogImpl)PELVOVANContainer.CurrentLog).WarnFormat(Resources.Field_0_Is_Less_Most_Likelly_With_Space_As_First_OfDocument_Or_NOT_Present, position - StringBuilder.Length);
            }

            protected override int Offset(int position)
            {
                // Negative while fewer characters than requested have been collected; otherwise,
                // the surplus.
                return StringBuilder.Length - position;
            }
        }

        private abstract class IteratePositions<T>
        {
            /// <summary>
            /// Subclass contract: a negative value means the target is not yet reached, and a
            /// positive value is the overshoot to trim.
            /// </summary>
            protected abstract int Offset(T val);
            private StringBuilder _StringBuilder;


            protected IteratePositions(TextPointer start, T end)
            {
                SetStart(start);
                SetTo(start, end);
            }

            public StringBuilder StringBuilder
            {
                get { return _StringBuilder; }
                private set { _StringBuilder = value; }
            }

            private TextPointer _Start;
            public TextPointer Start
            {
                get { return _Start; }
                private set { _Start = value; }
            }

            private TextPointer _End;
            public TextPointer End
            {
                get { return _End; }
                private set { _End = value; }
            }

            private void SetTo(TextPointer start, T end)
            {
                // Becomes true after the first paragraph end. From then on, each paragraph start
                // adds "\n", so the first paragraph gets no leading newline.
                bool FirstParaQuick = false;
                SetEnd(start);

                StringBuilder = new StringBuilder();

                TextPointerContext previewsContext = TextPointerContext.None;

                // Each step reads the symbol after End and appends its text. Runs are appended
                // whole, so the last run can overshoot the target.
                while (End != null && Offset(end) < 0)
                {
                    DependencyObject parent = null;
                    previewsContext = End.GetPointerContext(LogicalDirection.Forward);

                    switch (previewsContext)
                    {
                        case TextPointerContext.Text:
                            string run = End.GetTextInRun(LogicalDirection.Forward);
                            StringBuilder.Append(run);
                            break;
                        case TextPointerContext.ElementStart:
                            parent = End.GetAdjacentElement(LogicalDirection.Forward);
                            if (parent is Paragraph)
                            {
                                if (FirstParaQuick)
                                {
                                    StringBuilder.Append("\n");
                                }
                            }
                            break;
                        case TextPointerContext.ElementEnd:
                            // At an element end, the forward adjacent element is the element being
                            // closed.
                            parent = End.GetAdjacentElement(LogicalDirection.Forward);
                            if (parent is Paragraph)
                            {
                                FirstParaQuick = true;
                            }
                            else if (parent is LineBreak)
                            {
                                // A LineBreak adds character code 11 (vertical tab).
                                StringBuilder.Append((char)11);
                            }
                            else if (parent is System.Windows.Documents.TableCell)
                            {
                                // A closing table cell adds code 11 only when no other cell starts
                                // right after it, which happens after the last cell of a row.
                                TextPointer nextContex = End.GetNextContextPosition(LogicalDirection.Forward);
                                if (nextContex != null && !(nextContex.GetAdjacentElement(LogicalDirection.Forward) is System.Windows.Documents.TableCell))
                                    StringBuilder.Append((char)11);
                            }
                            break;
                        case TextPointerContext.EmbeddedElement:
                            // An embedded object counts as one space character.
                            StringBuilder.Append(" ");
                            break;
                    }
                    SetEnd(End.GetNextContextPosition(LogicalDirection.Forward));
                }

                // Overshoot is trimmed only when the last step was a text run, and since one text
                // symbol is one character, End moves back by the same count. Example: with a
                // target of 5, runs "abc" and "defgh" build "abcdefgh", giving an overrun of 3;
                // the result is "abcde", with End between e and f.
                if (previewsContext == TextPointerContext.Text)
                {
                    int overrun = Offset(end);
                    if (overrun > 0)
                    {
                        StringBuilder.Remove(StringBuilder.Length - overrun, overrun);
                        if (End != null)
                            SetEnd(End.GetPositionAtOffset(-overrun));
                    }
                }
            }

            private void SetEnd(TextPointer end)
            {
                End = end;
            }
            private void SetStart(TextPointer start)
            {
                Start = start;
            }
        }
    }
}
