/*
 * Holds one piece of document text together with a non-serialized link to the DocumentSection that
 * contains it. Position methods turn a local character offset into a section offset by summing the
 * lengths of the ranges before this one in the parent's Ranges list; the section then resolves
 * that to a document position. Split and Append build new Range objects that share the parent but
 * are not placed in the parent's list. InsertText, Delete and RemoveTrailingBlank change the text
 * in place. The serializer attributes register SpeechRange and TextBlockRange as subtypes, and the
 * virtual editing methods let them change behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Helpers;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A sentence-style (or text-block-style) Range, split up into ElementRanges
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SpeechRange))]
    [XmlInclude(typeof(TextBlockRange))]
    [System.Runtime.Serialization.KnownType(typeof(SpeechRange))]
    [System.Runtime.Serialization.KnownType(typeof(TextBlockRange))]
    internal class Range
    {
        /// <summary>
        /// The parameterless and parent-only constructors start this as empty. Length reads it
        /// directly, so a null passed to the (string, section) constructor makes Length throw.
        /// </summary>
        string _text;

        /// <summary>
        /// Kept out of binary serialization, and Parent carries XmlIgnore and ScriptIgnore, so a
        /// deserialized Range has no parent until one is assigned.
        /// </summary>
        [NonSerialized]
        DocumentSection _parentSection;

        public Range()
        {
            this._text = string.Empty;
            this.Parent = null;
        }

        public Range(DocumentSection parent)
        {
            this._text = string.Empty;
            this.Parent = parent;
        }

        public Range(string text, DocumentSection section)
        {
            this._text = text;
            this._parentSection = section;
        }

        /// <summary>
        /// Copies the text reference and points at the same parent, but does not add the copy to
        /// that parent's Ranges.
        /// </summary>
        public Range(Range other)
        {
            this.Text = other.Text;
            this.Parent = other.Parent;
        }

        /// <summary>
        /// DocumentSection this range belongs to.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [XmlIgnore]
        public DocumentSection Parent
        {
            get { return _parentSection; }
            set { _parentSection = value; }
        }

        /// <summary>
        /// Plain recognized speech text
        /// </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public int Length
        {
            get { return _text.Length; }
        }

        /// <summary>
        /// Convert a position in the Range to a position in the whole Document (basically setting the local position to the actual cursor position)
        /// </summary>
        /// <param name="rangePosition"></param>
        /// <returns></returns>
        public int PositionToSection(int rangePosition)
        {
            // Valid positions run from 0 to Length inclusive, so the offset just past the last
            // character is accepted.
            if ((rangePosition < 0) || (rangePosition > this.Text.Length))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("## Invalid position in range: Position is {0} for range with length {1} ##", rangePosition, this.Text.Length));
                throw new ArgumentException("invalid range position");
            }

            if (_parentSection == null)
            {
                // no known section
                return -1;
            }

            // Sums the lengths of the ranges before this one. For ranges of length 5 and 7 ahead
            // of this one, position 3 maps to 5 + 7 + 3 = 15. The match is by reference, and -1 is
            // returned if this range isn't in the list.
            int offSet = 0;
            foreach (Range range in _parentSection.Ranges)
            {
                if (range == this)
                {
                    // range found
                    return offSet + rangePosition;
                }

                offSet += range.Length;
            }

            return -1;
        }

        public TextPositionWithSection Position2Document(int rangePosition)
        {
            if ((rangePosition < 0) || (rangePosition > this.Text.Length))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("## Invalid position in range: Position is {0} for range with length {1} ##", rangePosition, this.Text.Length));
                throw new ArgumentException("invalid range position");
            }

            // The section receives -1 when this range isn't found in its Ranges.
            return this._parentSection.Position2Document(this.PositionToSection(rangePosition));

        }

        /// <summary>
        /// Split the ranges in two at the given position
        /// </summary>
        /// <param name="rangePosition"></param>
        public virtual List<Range> Split(int rangePosition)
        {
            if ((rangePosition < 0) || (rangePosition > this.Text.Length))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("## Invalid split position in range: Position is {0} for range with length {1} ##", rangePosition, this.Text.Length));
                throw new ArgumentException("invalid range position");
            }

            List<Range> RangeList = new List<Range>();

            // At either end no split is needed, so this same instance is returned alone in the
            // list rather than a copy.
            if ((rangePosition == 0) || (rangePosition == _text.Length))
            {
                RangeList.Add(this);
                return RangeList;
            }

            // Splitting "hello world" at 5 yields "hello" and " world". Both keep the parent, and
            // this range is left unchanged.
            RangeList.Add(new Range(_text.Substring(0, rangePosition), this._parentSection));
            RangeList.Add(new Range(_text.Substring(rangePosition), this._parentSection));

            return RangeList;
        }

        /// <summary>
        /// Append a range to this range
        /// </summary>
        /// <param name="range"></param>
        public virtual Range Append(Range range)
        {
            // Returns a new base Range. Neither this range nor the argument is modified.
            string text = this._text + range.Text;

            return new Range(text, this._parentSection);
        }

        /// <summary>
        /// Insert a string to this range
        /// </summary>
        /// <param name="position"></param>
        /// <param name="text"></param>
        public virtual void InsertText(int position, string text)
        {
            // Insert text at cursor pos
            if ((position < 0) || (position > this.Text.Length))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("## Invalid insert position in range: Position is {0} for range with length {1} ##", position, this.Text.Length));
                throw new ArgumentException("invalid range position");
            }

            // Changes this instance's text in place. Position equal to Length appends at the end.
            _text = _text.Insert(position, text);
        }
        
        /// <summary>
        /// Delete a region from this range
        /// </summary>
        /// <param name="position"></param>
        /// <param name="length"></param>
        public virtual PELVOVAN.Internal.Core.DataTransferObjects.AudioRange Delete(int position, int length, bool shrink)
        {
            // Position may equal Length, in which case only a zero length passes the next check
            // and nothing is removed.
            if ((position < 0) || (position > this.Text.Length))
            {
                throw new System.ArgumentOutOfRangeException("Position not inside text!");
            }

            if (position + (length) > this.Text.Length)
            {
                throw new System.ArgumentOutOfRangeException("Length goes beyond end of text!");
            }

            _text = _text.Remove(position, length);
            // This base version always returns AudioRange(-1, 0) after removing the text.
            return new PELVOVAN.Internal.Core.DataTransferObjects.AudioRange(-1, 0);
        }
        /// <summary>
        /// Remove blanks from the end if exists.
        /// </summary>
        public virtual int RemoveTrailingBlank()
        {
            int orig_length = _text.Length;
            // Only space characters are trimmed, not tabs or newlines. The return value is the
            // number removed: "ok  " returns 2.
            _text = _text.TrimEnd(' ');
            return orig_length - _text.Length;
        }

    }
}
