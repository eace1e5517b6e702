// Stand-in for DevExpress.XtraRichEdit.API.Native (DevExpress RichEdit document API, not served):
// the members the code calls, over a plain-text document model.
using System;
using System.Collections.Generic;
using System.Text;
using DevExpress.XtraRichEdit.Export;

namespace DevExpress.XtraRichEdit.API.Native
{
    [Flags]
    public enum SearchOptions
    {
        None = 0,
        CaseSensitive = 1,
        WholeWord = 2
    }

    /// <summary>A character offset in a <see cref="Document"/>.</summary>
    public class DocumentPosition : IComparable<DocumentPosition>
    {
        private readonly int position;

        internal DocumentPosition(int position)
        {
            this.position = position;
        }

        public int ToInt()
        {
            return position;
        }

        public int CompareTo(DocumentPosition other)
        {
            return position.CompareTo(other.position);
        }

        public static bool operator <(DocumentPosition a, DocumentPosition b) { return a.position < b.position; }
        public static bool operator >(DocumentPosition a, DocumentPosition b) { return a.position > b.position; }
        public static bool operator <=(DocumentPosition a, DocumentPosition b) { return a.position <= b.position; }
        public static bool operator >=(DocumentPosition a, DocumentPosition b) { return a.position >= b.position; }

        public override string ToString()
        {
            return position.ToString();
        }
    }

    /// <summary>A span [Start, End) of a <see cref="Document"/>.</summary>
    public class DocumentRange
    {
        internal DocumentRange(int start, int length)
        {
            Start = new DocumentPosition(start);
            End = new DocumentPosition(start + length);
            Length = length;
        }

        public DocumentPosition Start { get; private set; }
        public DocumentPosition End { get; private set; }
        public int Length { get; private set; }

        public bool Contains(DocumentPosition pos)
        {
            return pos >= Start && pos <= End;
        }
    }

    public enum UnderlineType
    {
        None,
        Single
    }

    /// <summary>Character formatting of a range (null: mixed or unset).</summary>
    public class CharacterProperties
    {
        internal CharacterProperties(DocumentRange range)
        {
            Range = range;
        }

        internal DocumentRange Range { get; private set; }
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public UnderlineType? Underline { get; set; }
    }

    public class Field
    {
        public DocumentRange Range { get; internal set; }
        public DocumentRange ResultRange { get; internal set; }
    }

    public class FieldCollection : List<Field>
    {
    }

    /// <summary>
    /// The document of a RichEdit control. Like the editor, it always ends in a final paragraph
    /// mark, which <see cref="Range"/> includes.
    /// </summary>
    public class Document
    {
        private string text = "\r";

        public Document()
        {
            Fields = new FieldCollection();
            Selection = CreateRange(0, 0);
            CaretPosition = CreatePosition(0);
        }

        public string Text
        {
            get { return text.Substring(0, text.Length - 1); }
            set { text = (value ?? string.Empty) + "\r"; Selection = CreateRange(0, 0); CaretPosition = CreatePosition(0); }
        }

        public DocumentRange Range
        {
            get { return new DocumentRange(0, text.Length); }
        }

        public DocumentRange Selection { get; set; }

        public DocumentPosition CaretPosition { get; set; }

        /// <summary>The whole document as RTF; setting it replaces the text by the RTF's text.</summary>
        public string RtfText
        {
            get { return GetRtfText(Range, new RtfDocumentExporterOptions { ExportFinalParagraphMark = Export.Rtf.ExportFinalParagraphMark.Never }); }
            set { Text = RtfToText(value); }
        }

        public FieldCollection Fields { get; private set; }

        public DocumentPosition CreatePosition(int start)
        {
            return new DocumentPosition(Clamp(start));
        }

        public DocumentRange CreateRange(int start, int length)
        {
            start = Clamp(start);
            return new DocumentRange(start, Math.Max(0, Math.Min(length, text.Length - start)));
        }

        public DocumentRange CreateRange(DocumentPosition start, int length)
        {
            return CreateRange(start.ToInt(), length);
        }

        public DocumentRange Replace(DocumentRange range, string newText)
        {
            Delete(range);
            return InsertText(range.Start, newText);
        }

        public void Delete(DocumentRange range)
        {
            text = text.Remove(range.Start.ToInt(), Math.Min(range.Length, text.Length - 1 - range.Start.ToInt()));
        }

        public DocumentRange InsertText(DocumentPosition position, string newText)
        {
            newText = newText ?? string.Empty;
            var start = Math.Min(position.ToInt(), text.Length - 1);
            text = text.Insert(start, newText);
            return new DocumentRange(start, newText.Length);
        }

        public DocumentRange InsertRtfText(DocumentPosition position, string rtfText)
        {
            return InsertText(position, RtfToText(rtfText));
        }

        public CharacterProperties BeginUpdateCharacters(DocumentRange range)
        {
            return new CharacterProperties(range);
        }

        public void EndUpdateCharacters(CharacterProperties properties)
        {
            // The plain-text model keeps no character formatting.
        }

        public DocumentRange[] FindAll(string textToFind, SearchOptions options)
        {
            var found = new List<DocumentRange>();
            if (string.IsNullOrEmpty(textToFind))
            {
                return found.ToArray();
            }

            var comparison = (options & SearchOptions.CaseSensitive) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var index = text.IndexOf(textToFind, 0, comparison);
            while (index >= 0)
            {
                if ((options & SearchOptions.WholeWord) == 0 || IsWholeWord(index, textToFind.Length))
                {
                    found.Add(new DocumentRange(index, textToFind.Length));
                }
                index = text.IndexOf(textToFind, index + textToFind.Length, comparison);
            }
            return found.ToArray();
        }

        public string GetText(DocumentRange range)
        {
            return text.Substring(range.Start.ToInt(), range.Length);
        }

        public string GetText(DocumentRange range, PlainTextDocumentExporterOptions options)
        {
            var result = GetText(range);
            if (options != null && options.ExportFinalParagraphMark == Export.PlainText.ExportFinalParagraphMark.Never
                && range.End.ToInt() == text.Length && result.EndsWith("\r"))
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// RTF of the range: one group, paragraph marks as \par, tabs as \tab, other characters
        /// escaped. With ExportFinalParagraphMark.Never a final paragraph mark is left out.
        /// </summary>
        public string GetRtfText(DocumentRange range, RtfDocumentExporterOptions options)
        {
            var part = GetText(range);
            if (options != null && options.ExportFinalParagraphMark == Export.Rtf.ExportFinalParagraphMark.Never && part.EndsWith("\r"))
            {
                part = part.Substring(0, part.Length - 1);
            }

            var rtf = new StringBuilder(@"{\rtf1\ansi ");
            foreach (var c in part)
            {
                switch (c)
                {
                    case '\r': rtf.Append(@"\par "); break;
                    case '\t': rtf.Append(@"\tab "); break;
                    case '\\': rtf.Append(@"\\"); break;
                    case '{': rtf.Append(@"\{"); break;
                    case '}': rtf.Append(@"\}"); break;
                    default:
                        if (c > 127) rtf.Append(@"\u").Append((int)(short)c).Append('?');
                        else rtf.Append(c);
                        break;
                }
            }
            return rtf.Append('}').ToString();
        }

        /// <summary>
        /// The text of an RTF string: \par and \line end a paragraph, \tab is a tab, \uN is a
        /// Unicode character (its fallback character skipped), escaped braces and backslashes are
        /// kept, other control words and groups' braces are dropped.
        /// </summary>
        private static string RtfToText(string rtf)
        {
            var result = new StringBuilder();
            if (string.IsNullOrEmpty(rtf))
            {
                return string.Empty;
            }

            for (var i = 0; i < rtf.Length; i++)
            {
                var c = rtf[i];
                if (c == '{' && IsDestinationGroup(rtf, i))
                {
                    i = EndOfGroup(rtf, i);
                    continue;
                }

                if (c == '{' || c == '}' || c == '\r' || c == '\n')
                {
                    continue;
                }

                if (c != '\\')
                {
                    result.Append(c);
                    continue;
                }

                if (i + 1 < rtf.Length && (rtf[i + 1] == '\\' || rtf[i + 1] == '{' || rtf[i + 1] == '}'))
                {
                    result.Append(rtf[++i]);
                    continue;
                }

                var word = new StringBuilder();
                while (i + 1 < rtf.Length && char.IsLetter(rtf[i + 1]))
                {
                    word.Append(rtf[++i]);
                }

                var number = new StringBuilder();
                while (i + 1 < rtf.Length && (char.IsDigit(rtf[i + 1]) || (number.Length == 0 && rtf[i + 1] == '-')))
                {
                    number.Append(rtf[++i]);
                }

                if (i + 1 < rtf.Length && rtf[i + 1] == ' ')
                {
                    i++;
                }

                switch (word.ToString())
                {
                    case "par":
                    case "line":
                        result.Append('\r');
                        break;
                    case "tab":
                        result.Append('\t');
                        break;
                    case "u":
                        result.Append((char)(short)int.Parse(number.ToString()));
                        if (i + 1 < rtf.Length && rtf[i + 1] == '?')
                        {
                            i++;
                        }
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>Groups that hold no document text (font and colour tables, styles, info, \*).</summary>
        private static bool IsDestinationGroup(string rtf, int index)
        {
            var rest = rtf.Substring(index + 1);
            return rest.StartsWith("\\*") || rest.StartsWith("\\fonttbl") || rest.StartsWith("\\colortbl")
                || rest.StartsWith("\\stylesheet") || rest.StartsWith("\\info");
        }

        private static int EndOfGroup(string rtf, int index)
        {
            var depth = 0;
            for (var i = index; i < rtf.Length; i++)
            {
                if (rtf[i] == '\\')
                {
                    i++;
                }
                else if (rtf[i] == '{')
                {
                    depth++;
                }
                else if (rtf[i] == '}' && --depth == 0)
                {
                    return i;
                }
            }

            return rtf.Length;
        }

        private int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, text.Length));
        }

        private bool IsWholeWord(int index, int length)
        {
            var before = index == 0 || !char.IsLetterOrDigit(text[index - 1]);
            var after = index + length >= text.Length || !char.IsLetterOrDigit(text[index + length]);
            return before && after;
        }
    }
}
