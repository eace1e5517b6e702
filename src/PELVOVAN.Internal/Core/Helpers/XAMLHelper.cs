using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core.Helpers
{
    class XAMLHelper
    {
        private readonly FlowDocument m_doc;

        /// <summary>
        /// Creates a helper for the specified FlowDocument.
        /// </summary>
        /// <param name="doc"></param>
        public XAMLHelper(FlowDocument doc)
        {
            this.m_doc = doc;
        }


        /// This count excludes all XML
        /// <summary>
        /// Returns the number of characters between ContentStart and ContentEnd;
        /// </summary>
        public int TextLength
        {
            // Rebuilds the whole text on every call, so each use walks the entire document.
            get { return this.GetText().Length; }
        }

        /// <summary>
        /// Retrieves the plain text between [start] and [end] including all WhiteSpaces in the string
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public string GetText(TextPointer start, TextPointer end)
        {
            if(start == null)
            {
                throw new ArgumentException("Can't be null", "start");
            }
            if(end == null)
            {
                throw new ArgumentException("Can't be null", "end");
            }
            StringHelper strHelp = new StringHelper(start, end);
            return strHelp.Text.ToString();
        }

        /// <summary>
        /// Retrieves all text between ContentStart and ContentEnd.
        /// </summary>
        /// <returns></returns>
        public string GetText()
        {
            return this.GetText(this.m_doc.ContentStart, this.m_doc.ContentEnd);
        }


        /// <summary>
        /// Gets the offset of the TextPointer (including all special characters).
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public int GetOffset(TextPointer ptr)
        {
            if(ptr == null)
            {
                throw new ArgumentException("Can't be null", "ptr");
            }
            // The offset counts the characters produced by the text extraction (newlines, '\v',
            // spaces for embedded elements), not WPF symbol offsets.
            return this.GetText(m_doc.ContentStart, ptr).Length;
        }

        /// <summary>
        /// Returns a new TextPointer which Points to the specified offset in the FlowDoc.
        /// </summary>
        /// <param name="offset">Number of characters to look forward including all special characters</param>
        /// <returns></returns>
        public TextPointer GetTextPointer(int offset)
        {
            if(offset < 0)
            {
                throw new ArgumentException("Can only be 0 or more", "offset");
            }
            return this.GetTextPointer(m_doc.ContentStart, offset);
        }

        /// <summary>
        /// Returns a new TextPointer starting at [ptr] forwards for [offset] characters.
        /// </summary>
        /// <param name="ptr">Starting TextPointer. Search the next [offset] characters.</param>
        /// <param name="offset">The offset to search for in ALL characters.</param>
        /// <returns>TextPointer - If no valid TextPointer is found, null is returned.</returns>
        public TextPointer GetTextPointer(TextPointer ptr, int offset)
        {
            if(ptr == null)
            {
                throw new ArgumentException("Can't be null", "ptr");
            }
            if(offset < 0)
            {
                throw new ArgumentException("Must be 0 or greater", "offset");
            }
            // Ptr is null when the walk ran past ContentEnd before collecting [offset] characters.
            OffsetHelper ptrHelp = new OffsetHelper(ptr, offset);
            if(ptrHelp.Ptr == null)
            {
                return null;
            }
            // Moved forward to an insertion position so the pointer can be used for selections and
            // ranges.
            return ptrHelp.Ptr.GetInsertionPosition(LogicalDirection.Forward);
        }

        /// <summary>
        /// Gets the offset to the position (ignoring the offset that containers (e.g. Paragraph) add).
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public int GetOffset(int offset)
        {
            if(offset < 0)
            {
                throw new ArgumentException("Must be 0 or greater", "offset");
            }

            // Here [offset] is a WPF symbol offset, which counts element tags; the result converts
            // it to a text offset. Returns -1 when the offset lies beyond the document.
            TextPointer ptr = this.m_doc.ContentStart.GetPositionAtOffset(offset);
            if(ptr != null)
            {
                return this.GetOffset(ptr);
            }
            return -1;
        }

        /// <summary>
        /// Returns the character at the specified offset (ignoring the offset that containers (e.g. Paragraph) add).
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        public char GetCharAt(int offset)
        {
            if(offset < 0)
            {
                throw new ArgumentException("Must be 0 or greater", "offset");
            }

            // [offset] is a WPF symbol offset; '\0' is returned when it is outside the document or
            // does not sit directly before text.
            TextPointer ptr = this.m_doc.ContentStart.GetPositionAtOffset(offset);
            if(ptr != null)
            {
                string str = ptr.GetTextInRun(LogicalDirection.Forward);
                if(!String.IsNullOrEmpty(str))
                {
                    return str[0];
                }
            }
            return '\0';
        }

        /// <summary>
        /// Searches the FlowDoc for the specified query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public TextRange[] Find(string query)
        {
            List<TextRange> results = new List<TextRange>();
            // Matches run against the extracted text, so their indexes are text offsets, which
            // GetTextPointer maps back to positions.
            string xamlString = this.GetText();

            // Escaped so the query is matched literally; an empty query matches at every offset,
            // and a null query throws.
            MatchCollection queryMatches = Regex.Matches(xamlString, Regex.Escape(query));
            TextRange range;
            foreach(Match match in queryMatches)
            {
                // GetTextPointer may return null for a match near the end of the document, in
                // which case the TextRange constructor throws.
                range = new TextRange(
                    this.GetTextPointer(match.Index),
                    this.GetTextPointer(match.Index + query.Length));
                results.Add(range);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Retrieves a list of all the Hyperlinks in the document.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Hyperlink> GetHyperlinks()
        {
            List<Hyperlink> retVal = new List<Hyperlink>();
            TextPointer ptr = this.m_doc.ContentStart;

            // Starts from the position after ContentStart, so an element beginning exactly at
            // ContentStart is not checked.
            while((ptr = ptr.GetNextContextPosition(LogicalDirection.Forward)) != null)
            {
                TextPointerContext context = ptr.GetPointerContext(LogicalDirection.Forward);
                if(context == TextPointerContext.ElementStart)
                {
                    DependencyObject elem = ptr.GetAdjacentElement(LogicalDirection.Forward);
                    if(elem is Hyperlink)
                    {
                        retVal.Add((elem as Hyperlink));
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the Xaml in the entire document
        /// </summary>
        /// <returns></returns>
        public string GetXaml()
        {
            string retVal;
            using(MemoryStream stream = new MemoryStream())
            {
                TextRange all = new TextRange(this.m_doc.ContentStart, this.m_doc.ContentEnd);
                // Saves only the range content as XAML; the document's own properties are not part
                // of the output.
                all.Save(stream, DataFormats.Xaml);
                // Decoded as UTF-8 to match the bytes written by the XAML save.
                retVal = System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves all text between a specified start and end.
        /// </summary>
        /// <typeparam name="T0"></typeparam>
        private abstract class ReaderBase<T0>
        {
            protected abstract int ComparisonHelper(T0 other);

            /// <summary>
            /// The StringBuilder that is built on.
            /// </summary>
            public StringBuilder Text { get; private set; }

            /// <summary>
            /// The TextPointer to the start.
            /// </summary>
            public TextPointer Start { get; private set; }

            /// <summary>
            /// The TextPointer to the the end.
            /// </summary>
            public TextPointer Ptr { get; private set; }

            /// <summary>
            /// Stores the start position.
            /// </summary>
            /// <param name="start"></param>
            protected ReaderBase(TextPointer start)
            {
                this.Start = start;
            }

            protected void Init(TextPointer ptr, T0 comparer)
            {
                bool prevParagraph = false;
                this.Ptr = ptr;
                this.Text = new StringBuilder();
                TextPointerContext currentContext = TextPointerContext.None;
                // The walk stops once the comparer reports the pointer has reached or passed the
                // target; a null pointer means the end of the document was hit first, so Text may
                // then be shorter than requested.
                while(this.Ptr != null && ComparisonHelper(comparer) < 0)
                {
                    DependencyObject elem = null;
                    currentContext = this.Ptr.GetPointerContext(LogicalDirection.Forward);
                    switch(currentContext)
                    {
                        case TextPointerContext.Text:
                            string addText = this.Ptr.GetTextInRun(LogicalDirection.Forward);
                            this.Text.Append(addText);
                            break;

                        case TextPointerContext.ElementStart:
                            elem = this.Ptr.GetAdjacentElement(LogicalDirection.Forward);
                            if(elem is Paragraph)
                            {
                                // A newline goes in only between paragraphs, never before the
                                // first one, so the first paragraph adds no offset.
                                if (prevParagraph) this.Text.Append('\n');
                            }
                            break;

                        case TextPointerContext.ElementEnd:
                            elem = this.Ptr.GetAdjacentElement(LogicalDirection.Forward);
                            //ElementEnd && Is Paragraph -> set the switch to prevParagraph, to check, if next Paragraph has started,
                            //because if so, we add one newline to the Text (meaning a new Paragraph) and continue...
                            if(elem is Paragraph)
                            {
                                // The flag stays set for the rest of the walk, so every later
                                // paragraph start adds exactly one newline.
                                prevParagraph = true;
                            }
                            else if(elem is LineBreak)
                            {
                                //LineBreaks are new OffsetSymbols (like in Paragraphs), thus need a line separator.
                                this.Text.Append('\v');
                            }
                            else if(elem is TableCell)
                            {
                                //Check if the next context is a TableElement
                                TextPointer nextCtxt = this.Ptr.GetNextContextPosition(LogicalDirection.Forward);
                                if(nextCtxt != null)
                                {
                                    // A row separator is added only after the last cell of a row,
                                    // i.e. when the next element is not another TableCell; a cell
                                    // at the very end of the document adds nothing.
                                    if(!(nextCtxt.GetAdjacentElement(LogicalDirection.Forward) is TableCell))
                                    {
                                        this.Text.Append('\v');
                                    }
                                }
                            }
                            break;

                        case TextPointerContext.EmbeddedElement:
                            // Embedded elements such as images count as one space so each still
                            // takes one offset.
                            this.Text.Append(' ');
                            break;
                        default:
                            break;
                    }
                    this.Ptr = this.Ptr.GetNextContextPosition(LogicalDirection.Forward);
                }

                //If Context is Text, there's a high chance, that we went over 1-2 characters, fix this!
                if(currentContext == TextPointerContext.Text)
                {
                    int remainder = ComparisonHelper(comparer);
                    if(remainder > 0)
                    {
                        this.Text.Remove(this.Text.Length - remainder, remainder);
                        if(this.Ptr != null)
                        {
                            this.Ptr = this.Ptr.GetPositionAtOffset(-remainder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Helper class to retrieve all text between a start and end position {via TextPointers}
        /// </summary>
        private sealed class StringHelper : ReaderBase<TextPointer>
        {
            public StringHelper(TextPointer start, TextPointer end) : base(start)
            {
                this.Init(start, end);
            }

            protected override int ComparisonHelper(TextPointer other)
            {
                // Negative while Ptr is still before [other]; once positive, the value is the
                // number of symbols overshot past the end pointer.
                return other.GetOffsetToPosition(this.Ptr);
            }
        }

        /// <summary>
        /// Helper class to retrieve all text between a start, and an offset.
        /// </summary>
        private sealed class OffsetHelper : ReaderBase<int>
        {
            public OffsetHelper(TextPointer start, int offset) : base(start)
            {
                this.Init(start, offset);

                // A shortfall here also occurs when the document ends before the offset is
                // reached; the result is then logged, not thrown.
                if(this.Text.Length != offset)
                {
                    //When doing a search by offset, this occurs
                    //if there are deleted characters in the document, since that will add white spaces to document.Length
                    PELVOVANContainer.CurrentLog.Warn(string.Format("{0} Characters differs from the offset.", offset - this.Text.Length));
                }
            }

            protected override int ComparisonHelper(int other)
            {
                // Compares characters collected so far with the requested count, so positive means
                // Text has overshot.
                return this.Text.Length - other;
            }
        }
    }
}
