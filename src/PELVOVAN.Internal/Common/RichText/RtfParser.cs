using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Internal.Common.RichText
{
    /// <summary>
    /// Node of the group tree built by PlainText. Each group gathers its own visible text, and that
    /// text is pushed into the parent only when the group closes.
    /// </summary>
    public class Group
    {
        private List<Group> _children;
        private Group _parent;
        private bool _isHidden;
        private bool _skipIfUnknown;
        private string _destination;
        private readonly StringBuilder _text = new StringBuilder();

        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="parent">Parent document group</param>
        public Group(Group parent)
        {
            this.SetParent(parent);
            this._children = new List<Group>();
            this.IsHidden = false;
        }

        /// <summary>
        /// Gets the parent group
        /// </summary>
        public Group Parent { get { return this._parent; } }

        /// <summary>
        /// Sets the parent for the given document group
        /// </summary>
        /// <param name="parent">Parent document group</param>
        private void SetParent(Group parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// Gets the collection of children
        /// </summary>
        public List<Group> Children { get { return this._children; } }

        /// <summary>
        /// Gets or sets the current group destination
        /// </summary>
        public string Destination { get { return this._destination; } set { this._destination = value; } }

        /// <summary>
        /// Gets or sets a value determining whether the group is hidden
        /// </summary>
        public bool IsHidden { get { return this._isHidden; } set { this._isHidden = value; } }

        /// <summary>
        /// Gets or sets a value determining whether the group may be skipped if it is unknown
        /// </summary>
        public bool SkipIfUnknown { get { return this._skipIfUnknown; } set { this._skipIfUnknown = value; } }

        /// <summary>
        /// Gets the text inside the current document group
        /// </summary>
        public string Text { get { string text = this._text.ToString(); return text; } }

        /// <summary>
        /// Append the provided group text to the current text 
        /// </summary>
        /// <param name="text">Text to append</param>
        public void Append(string text)
        {
            _text.Append(text);
        }

        /// <summary>
        /// Append a single character to the current text
        /// </summary>
        /// <param name="c">Character to append</param>
        public void Append(char c)
        {
            _text.Append(c);
        }
    }

    /// <summary>
    /// RTF Text Parser.
    /// </summary>
	public class RtfParser
    {
        /// <summary>
        /// Variable to store the rtf text in.
        /// </summary>
		private readonly string _rtfText;

        /// <summary>
        /// Variable to store the current string encoding in.
        /// </summary>
		private Encoding _encoding;

        /// <summary>
        /// Variable to store the current "hidden" text status.
        /// </summary>
		private bool _isHidden;

        /// <summary>
        /// Determines whether the "plain text" field results will be shown.
        /// </summary>
        private bool _showFieldResults;

        /// <summary>
        /// Determines whether the rows are delimited by vertical tab 0x0B.
        /// </summary>
        private bool _showTableRowDelimiter;

        /// <summary>
        /// Determines if bullets should be appended in the resulting in plain text.
        /// </summary>
        private bool _showBulletsAndNumbering;

        /// <summary>
        /// Determines what string should be appended to the plain text results in case of an image.
        /// </summary>
        private string _imageReplacementString;

        /// <summary>
        /// List holding all field results
        /// </summary>
        private List<AssociativeList> _fieldResultList = new List<AssociativeList>();

        /// <summary>
        /// The associative list associates an RtfField with the location of the field results 
        /// </summary>
        private sealed class AssociativeList
        {
            /// <summary>
            /// Key of the anchor, plus the raw-text positions of its opening tag and its closing
            /// tag.
            /// </summary>
            private string _key;
            private TextRangeBase _fieldRange;
            private TextRangeBase _resultsRange;

            public string Key()
            {
                return this._key;
            }

            public void KeyIs(string value)
            {
                this._key = value;
            }

            public TextRangeBase FieldRange()
            {
                return this._fieldRange;
            }

            public void FieldRangeIs(TextRangeBase value)
            {
                this._fieldRange = value;
            }

            public TextRangeBase ResultsRange()
            {
                return this._resultsRange;
            }

            public void ResultsRangeIs(TextRangeBase value)
            {
                this._resultsRange = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtfParser"/> class.
        /// </summary>
        /// <param name="data">RTF Text to parse</param>
        public RtfParser(byte[] data)
        {
            // Empty input is rejected first, so the prefix copy below always has data to read
            // from.
            if (data.Length == 0)
            {
                throw new ArgumentException("The data is empty", "data");
            }

            byte[] utf8Bom = { 0xEF, 0xBB, 0xBF };
            var bomBytes = new byte[utf8Bom.Length];

            // Only inputs longer than the three BOM bytes are inspected. For shorter ones the
            // buffer is left unfilled, so it cannot match and ASCII is used.
            if (data.Length > utf8Bom.Length)
            {
                Array.Copy(data, bomBytes, bomBytes.Length);
            }

            this._encoding = bomBytes.SequenceEqual(utf8Bom) ? Encoding.UTF8 : Encoding.ASCII;

            // The BOM is skipped only when UTF-8 was chosen. For example, 10 bytes with a BOM
            // decode bytes 3 to 9, which is seven bytes.
            var startIndex = this._encoding is UTF8Encoding ? utf8Bom.Length : 0;
            var text = this._encoding.GetString(data, startIndex, data.Length - startIndex);
            // Trailing NULs are stripped before the control-character check, so zero padding at
            // the end does not cause rejection.
            this._rtfText = text.TrimEnd('\0');

            var legalCC = new[] { '\t', '\r', '\n', '\v' };

            // Reject control characters other than tab, line breaks and vertical tab
            foreach (var c in this._rtfText)
            {
                // Any character below a space other than the four allowed ones throws, including a
                // NUL in the middle of the text.
                if (c < ' ')
                {
                    if (!legalCC.Contains(c))
                    {
                        throw new ArgumentException("The supplied data is not valid RTF text. The text should not contains control characters.");
                    }
                }
            }

            // Field results and row delimiters are shown by default. Bullets and numbering stay
            // off unless set.
            this._showFieldResults = true;
            this._showTableRowDelimiter = true;
            this._imageReplacementString = "[#INLINE-IMAGE#]";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RtfParser"/> class.
        /// </summary>
        /// <param name="rtfText">RTF Text to parse</param>
        public RtfParser(string rtfText)
        {
            this._rtfText = rtfText;
            this._encoding = Encoding.ASCII;
            this._showFieldResults = true;
            this._showTableRowDelimiter = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the field results 
        /// </summary>
        public bool ShowFieldResults
        {
            get { return this._showFieldResults; }
            set { this._showFieldResults = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the table rows delimited by vertical tab 0x0B
        /// </summary>
        public bool ShowTableRowDelimiter
        {
            get
            {
                return this._showTableRowDelimiter;
            }

            set
            {
                this._showTableRowDelimiter = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating bullets and numbering should be appended in the resulting in plain text.
        /// </summary>
        public bool ShowBulletsAndNumbering
        {
            get
            {
                return this._showBulletsAndNumbering;
            }

            set
            {
                this._showBulletsAndNumbering = value;
            }
        }

        /// <summary>
        /// Gets or sets the string that should be appended to the plain text results in case of an image.
        /// </summary>
        public string ImageReplacementString
        {
            get { return _imageReplacementString; }
            set { _imageReplacementString = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the provided data is just text
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is plain text; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlainText
        {
            // Text that does not start with "{\rtf" is treated as plain, and PlainText returns it
            // unchanged.
            get { return !this._rtfText.StartsWith(@"{\rtf"); }
        }

        /// <summary>
        /// Gets the plain text data of RTF
        /// </summary>
        public string PlainText
        {
            get
            {
                if (this.IsPlainText)
                {
                    return this._rtfText;
                }

                // These hold parser state across the single pass. The anchor state is filled in
                // only when tags are met, and the pairs it records are what ConvertAnchorToField
                // later uses.
                StringBuilder anchorKeyBuilder = null; // Initialized only when an anchor is found
                AssociativeList currentAssociativeList = null;
                int anchorStartPos = -1;
                ControlSequence control = null;
                Group group = null;

                for (var i = 0; i < this._rtfText.Length; i++)
                {
                    var c = this._rtfText[i];

                    // While a control sequence is open, each character goes to it first. If the
                    // sequence consumes the character, the loop moves on; otherwise the character
                    // that ended it is handled below as ordinary input.
                    if (control != null)
                    {
                        if (this.AppendToControlSequence(c, ref control, ref group))
                        {
                            continue;
                        }
                    }

                    switch (c)
                    {
                        case '\\':
                            // Because control is now set, the backslash itself is never appended
                            // to the group text.
                            control = new ControlSequence();
                            break;
                        case '{':
                            // The continue keeps the brace out of the text.
                            var newGroup = new Group(group);
                            if (group != null)
                            {
                                group.Children.Add(newGroup);
                            }

                            group = newGroup;
                            continue;
                        case '}':
                            // Closing any group clears the inline hidden state set by \v inside
                            // it.
                            this._isHidden = false;

                            if (group == null)
                            {
                                throw new InvalidOperationException("Attempted to close down too many groups.");
                            }

                            // Closing the outermost group ends parsing and returns its text, so
                            // anything after it is ignored.
                            if (group.Parent == null)
                            {
                                return @group.Text;
                            }

                            // A group with a destination, or one that is hidden, contributes only
                            // if it is a field result, a picture or list text. Any other such
                            // group is dropped together with its text.
                            if (!string.IsNullOrEmpty(group.Destination) || group.IsHidden)
                            {
                                if (this._showFieldResults && (group.Destination == @"\fldrslt" || group.Destination == @"\field"))
                                {
                                    // "Show" fldrslt or field group in plain text
                                    group.Parent.Append(group.Text);
                                }
                                else if (group.Destination == @"\shppict" || group.Destination == @"\pict")
                                {
                                    group.Parent.Append(this.ImageReplacementString);
                                }
                                else if (group.Destination == @"\listtext")
                                {
                                    group.Parent.Append(group.Text);
                                }
                            }
                            else
                            {
                                group.Parent.Append(group.Text);
                            }

                            group = group.Parent;
                            continue;
                        case '|':
                        // '|' falls through to the default handling.
                        default:
                            // Every '<' starts or restarts collecting a tag, and its index marks
                            // the start of the range.
                            if (c == '<')
                            {
                                anchorKeyBuilder = new StringBuilder();
                                anchorStartPos = i;
                            }

                            // Collect the anchor tag characters until the closing '>'
                            if (anchorKeyBuilder != null && c != '\r' && c != '\n')
                            {
                                anchorKeyBuilder.Append(c);

                                if (c == '>')
                                {
                                    if (anchorKeyBuilder.ToString().StartsWith("<v:testFirstAssociativeList"))
                                    {
                                        var match = Regex.Match(anchorKeyBuilder.ToString(), "<*:(?<id>\\w+) .+>");
                                        if (match.Success)
                                        {
                                            // The range spans the tag from '<' through '>', with
                                            // End exclusive. A 5-character tag at index 10 gives
                                            // Start 10 and End 15.
                                            TextRangeBase textRange = new TextRangeBase
                                            {
                                                Start = anchorStartPos,
                                                End = i + 1
                                            };

                                            currentAssociativeList = new AssociativeList();
                                            currentAssociativeList.KeyIs(match.Groups["id"].Value);
                                            currentAssociativeList.FieldRangeIs(textRange);
                                        }

                                        // Reset anchor key builder
                                        anchorKeyBuilder = null;
                                    }
                                    else if (anchorKeyBuilder.ToString().Equals("</v:testFirstAssociativeList>"))
                                    {
                                        // A closing tag seen with no opening tag before it is
                                        // ignored, so only complete pairs are recorded.
                                        if (currentAssociativeList != null)
                                        {
                                            TextRangeBase textRange = new TextRangeBase
                                            {
                                                Start = anchorStartPos,
                                                End = i + 1
                                            };

                                            currentAssociativeList.ResultsRangeIs(textRange);
                                            _fieldResultList.Add(currentAssociativeList);
                                        }

                                        // Reset anchor key builder
                                        anchorKeyBuilder = null;
                                    }
                                }
                            }
                            break;
                    }

                    // A character reaches the text only outside a control sequence, inside some
                    // group and while not hidden. Raw CR/LF are dropped because RTF breaks come
                    // from control words.
                    if (control == null && group != null && c != '\r' && c != '\n')
                    {
                        if (!this._isHidden)
                        {
                            group.Append(c);
                        }
                    }
                }

                // Reached only when the input never closes its outermost group.
                return string.Empty;
            }
        }

        /// <summary>
        /// Rewrites the raw RTF so that the anchor pair recorded under anchorKey becomes a field.
        /// The pairs are collected by PlainText, so it must run first. With no matching key, the
        /// text is only re-encoded.
        /// </summary>
        public byte[] ConvertAnchorToField(string anchorKey, Guid anchorId, string fieldType, string defaultFldrslt)
        {
            string key = anchorKey;
            string rtf = this._rtfText;
            StringBuilder bs = new StringBuilder(rtf);

            var associativeList = this._fieldResultList.Find(e => e.Key().Equals(key));
            if(associativeList != null)
            {
                // Convert anchor to field
                var fldType = $@"{{\*\fldinst {{{fieldType} {key}}}}}";

                // Determine number of extra '}' required to close group and append extra groups if necessary               
                int count = fldType.Count(c => c == '{') - fldType.Count(c => c == '}');
                string padFldEnd = new string('}', count);

                // True when the closing tag starts after the opening tag ends.
                var anchorAfterAssociativeList = associativeList.ResultsRange().Start - associativeList.FieldRange().End > 0;

                // Only null means no custom result. An empty string still counts as custom, yet
                // for REF it is replaced by "FALSE".
                bool customFldrslt = defaultFldrslt != null;

                if (string.IsNullOrEmpty(defaultFldrslt) && fieldType.Equals("REF", StringComparison.OrdinalIgnoreCase))
                {
                    defaultFldrslt = "FALSE";
                }

                string endFm1 = fldType + defaultFldrslt + padFldEnd;
                string endFm = customFldrslt && anchorAfterAssociativeList ? fldType : endFm1;

                var replaceAssociativeListWith = customFldrslt ? padFldEnd : endFm1;

                // Remove the results range, balance the braces and, when it lies after the field range, insert its replacement
                string currentAssociativeList = bs.ToString(associativeList.ResultsRange().Start, associativeList.ResultsRange().Length);

                string plagIn = currentAssociativeList;
                var open = plagIn.Count(ic => ic == '{');
                var close = currentAssociativeList.Count(c => c == '}');

                bs.Remove(associativeList.ResultsRange().Start, associativeList.ResultsRange().Length);
                // Braces left unmatched inside the removed tag are offset. A tag holding two '{'
                // and no '}' is replaced by "}}".
                bs.Insert(associativeList.ResultsRange().Start, open > close ? "}" : "{", Math.Abs(open - close));

                if (anchorAfterAssociativeList)
                {
                    // Inserting at the same start puts the replacement ahead of the balancing
                    // braces.
                    bs.Insert(associativeList.ResultsRange().Start, replaceAssociativeListWith);
                }

                // Remove the field range, balance the braces and insert the field instruction
                string currentAnchor = bs.ToString(associativeList.FieldRange().Start, associativeList.FieldRange().Length);

                open = currentAnchor.Count(c => c == '{');
                close = currentAnchor.Count(c => c == '}');

                bs.Remove(associativeList.FieldRange().Start, associativeList.FieldRange().Length);
                bs.Insert(associativeList.FieldRange().Start, open > close ? "}" : "{", Math.Abs(open - close));

                // The field instruction also goes ahead of the balancing braces, at the old
                // position of the opening tag.
                bs.Insert(associativeList.FieldRange().Start, endFm);
            }

            return this._encoding.GetBytes(bs.ToString());
        }

        /// <summary>
        /// Feeds one character to the open control sequence. It returns true when the character was
        /// consumed, and sets control to null once the sequence is complete.
        /// </summary>
        private bool AppendToControlSequence(char c, ref ControlSequence control, ref Group group)
        {
            // A control sequence outside any group is treated as unbalanced input.
            if (group == null)
            {
                throw new Exception("Attempted to close down too many groups.");
            }

            bool returnVal = control.Append(c);

            // If this control word is complete, attach it to the document.
            if (control.IsComplete)
            {
                if (!string.IsNullOrEmpty(control.Destination))
                {
                    // "\*" only marks the group. The first real destination wins, and later ones
                    // do not overwrite it.
                    if (control.Destination == "*")
                    {
                        group.SkipIfUnknown = true;
                    }
                    else if (string.IsNullOrEmpty(group.Destination))
                    {
                        group.Destination = control.Destination;
                    }
                }
                else
                {
                    switch (control.ControlWord)
                    {
                        case "v":
                            // \v before any text in the group hides the whole group. After text
                            // has appeared it toggles inline hiding instead, and only \v0 ends it.
                            if (string.IsNullOrEmpty(group.Text))
                            {
                                group.IsHidden = true;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(control.Parameter) && control.Parameter == "0")
                                {
                                    this._isHidden = false;
                                }
                                else
                                {
                                    this._isHidden = true;
                                }
                            }

                            break;
                        // \vertdoc also clears inline hiding.
                        case "vertdoc":
                            this._isHidden = false;
                            break;
                    }
                }

                // Append the plain text representation of the control word unless the text is hidden
                var revised = control.PlainText(this.ShowTableRowDelimiter);

                if (!string.IsNullOrEmpty(revised) && !this._isHidden)
                {
                    group.Append(revised);
                }

                // Clearing control ends the sequence, so the next backslash starts a new one.
                control = null;
            }

            if (returnVal)
            {
                return true;
            }

            return false;
        }
    }
}
