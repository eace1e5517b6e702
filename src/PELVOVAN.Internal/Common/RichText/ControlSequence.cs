using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PELVOVAN.Internal.Common.RichText
{
    /// <summary>
    /// One RTF control word or control symbol, fed character by character after its backslash.
    /// </summary>
    public class ControlSequence
    {
        /// <summary>
        /// Control words that start a destination group.
        /// </summary>
        private static readonly HashSet<string> Destinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "shppict", "nonshppict", "listtext", "pntext",
            "field", "fldinst", "fldrslt", "header", "headerl", "headerr", "headerf", "footer", "footerl", "footerr",
            "footerf", "footnote", "annotation", "object", "listtable", "listoverridetable", "rsidtbl", "generator",
            "xmlnstbl", "themedata", "colorschememapping", "latentstyles", "datastore", "revtbl", "filetbl",
            "bkmkstart", "bkmkend", "userprops", "operator", "author", "title", "comment", "company"
        };

        private readonly StringBuilder word = new StringBuilder();
        private readonly StringBuilder parameter = new StringBuilder();
        private string symbol;
        private string hex;
        private bool skipFallback;

        /// <summary>
        /// True when the sequence has ended.
        /// </summary>
        public bool IsComplete { get; private set; }

        /// <summary>
        /// The letters of the control word (empty for a control symbol).
        /// </summary>
        public string ControlWord => word.ToString();

        /// <summary>
        /// The numeric parameter of the control word, or empty.
        /// </summary>
        public string Parameter => parameter.ToString();

        /// <summary>
        /// "*" for \*, the control word with its backslash for a destination word, else null.
        /// </summary>
        public string Destination
        {
            get
            {
                if (symbol == "*")
                {
                    return "*";
                }

                return Destinations.Contains(ControlWord) ? @"\" + ControlWord : null;
            }
        }

        /// <summary>
        /// Feeds the next character; returns false when the character ends the sequence without
        /// belonging to it (it is then handled as ordinary input).
        /// </summary>
        public bool Append(char c)
        {
            if (skipFallback)
            {
                // The one fallback character after \uN is dropped, except RTF syntax characters.
                skipFallback = false;
                IsComplete = true;
                return c != '\\' && c != '{' && c != '}';
            }

            if (hex != null)
            {
                hex += c;
                if (hex.Length == 2)
                {
                    IsComplete = true;
                }

                return true;
            }

            if (word.Length == 0 && symbol == null)
            {
                if (char.IsLetter(c))
                {
                    word.Append(c);
                }
                else if (c == '\'')
                {
                    hex = string.Empty;
                }
                else
                {
                    symbol = c.ToString();
                    IsComplete = true;
                }

                return true;
            }

            if (char.IsLetter(c) && parameter.Length == 0)
            {
                word.Append(c);
                return true;
            }

            if (char.IsDigit(c) || (c == '-' && parameter.Length == 0))
            {
                parameter.Append(c);
                return true;
            }

            // After \uN one fallback character follows (after the delimiting space, if there is
            // one); it is dropped, except RTF syntax characters.
            if (ControlWord == "u" && parameter.Length > 0)
            {
                if (c == ' ')
                {
                    skipFallback = true;
                    return true;
                }

                IsComplete = true;
                return c != '\\' && c != '{' && c != '}';
            }

            // A space delimits the word and belongs to it; anything else ends it and is read again.

            IsComplete = true;
            return c == ' ';
        }

        /// <summary>
        /// The text the sequence stands for in plain text.
        /// </summary>
        public string PlainText(bool showTableRowDelimiter)
        {
            if (hex != null)
            {
                int code;
                return int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
                    ? Encoding.GetEncoding(1252).GetString(new[] { (byte)code })
                    : string.Empty;
            }

            if (symbol != null)
            {
                switch (symbol)
                {
                    case "\\":
                    case "{":
                    case "}":
                        return symbol;
                    case "~":
                        return "\u00A0";
                    case "_":
                        return "\u2011";
                    case "\r":
                    case "\n":
                        return "\r";
                    default:
                        return string.Empty;
                }
            }

            switch (ControlWord)
            {
                case "par":
                case "sect":
                case "page":
                    return "\r";
                case "line":
                    return "\n";
                case "tab":
                    return "\t";
                case "cell":
                    return "\t";
                case "row":
                    return showTableRowDelimiter ? "\v" : string.Empty;
                case "emdash":
                    return "\u2014";
                case "endash":
                    return "\u2013";
                case "lquote":
                    return "\u2018";
                case "rquote":
                    return "\u2019";
                case "ldblquote":
                    return "\u201C";
                case "rdblquote":
                    return "\u201D";
                case "bullet":
                    return "\u2022";
                case "u":
                    int value;
                    if (int.TryParse(Parameter, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
                    {
                        return ((char)(value < 0 ? value + 65536 : value)).ToString();
                    }

                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
