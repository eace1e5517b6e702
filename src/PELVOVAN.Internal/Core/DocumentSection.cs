/*
 * Models one section of a sub-document as an ordered list of ranges: SpeechRange entries carry
 * recognized audio, and other ranges hold plain text. The section's text is the range texts joined
 * in order, and its audio length is the sum of its speech ranges' lengths. ToRangeBasedPosition
 * maps a character position to a range and an index inside it; the insert, replace and
 * position-based delete methods all rely on it. Audio offsets come from the parent sub-document's
 * offset for this section plus the lengths of earlier speech ranges.
 */
namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using PELVOVAN.Internal.Core.Exceptions;
    using PELVOVAN.Internal.Core.DataTransferObjects;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.Common;

    /// <summary>
    /// Serializable without its parent, so a deserialized section has a null Parent until one is
    /// assigned; until then Position2Document throws and AudioOffset is 0.
    /// </summary>
    [Serializable]
    internal sealed class DocumentSection
    {
        [NonSerialized]
        private SubDocument parent;

        /// <summary>
        /// Ranges in document order. Every text position and audio offset in this class is found by
        /// walking this list from the front, so its order is what all the computations depend on.
        /// </summary>
        private List<Range> _ranges;

        public DocumentSection()
        {
            this._ranges = new List<Range>();
            this.parent = null;
        }

        public DocumentSection(SubDocument parentSubDocument)
        {
            this._ranges = new List<Range>();
            this.parent = parentSubDocument;
        }

        /// <summary>
        /// Returns the live list, so a caller's changes affect text and audio results directly; the
        /// setter swaps the whole list.
        /// </summary>
        public List<Range> Ranges
        {
            get
            {
                return this._ranges;
            }

            set
            {
                this._ranges = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read by joining all range texts, so each read costs time proportional
        /// to the section's size.
        /// </summary>
        public string Text
        {
            get
            {
                return this.GetText();
            }
        }

        public long AudioLength
        {
            get
            {
                return this.GetAudioLength();
            }
        }

        public long AudioOffset
        {
            get
            {
                return this.GetAudioOffset();
            }
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        [XmlIgnore]
        internal SubDocument Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                this.parent = value;
            }
        }

        /// <summary>
        /// Result of resolving a section-level character position: the range the position falls in
        /// and the character index inside that range's text.
        /// </summary>
        protected class RangeBasedPosition
        {
            public RangeBasedPosition()
            {
            }

            public Range Range
            {
                get
                {
                    return _Range;
                }

                set
                {
                    _Range = value;
                }
            }

            public int Position
            {
                get
                {
                    return _Position;
                }

                set
                {
                    _Position = value;
                }
            }

            private Range _Range;

            private int _Position;
        }

        /// <summary>
        /// Joins only the ranges that are SpeechRange and skips all others. For example, speech
        /// "Hello", typed " note", speech " world" give "Hello world".
        /// </summary>
        public string GetCorrectedContinuousText()
        {
            StringBuilder builder = new StringBuilder();

            foreach (Range range in this._ranges)
            {
                if (range is SpeechRange)
                {
                    builder.Append(range.Text);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Uses the same filter as GetCorrectedContinuousText but returns one entry per speech
        /// range instead of one joined string.
        /// </summary>
        public List<string> GetCorrectedTextElements()
        {
            List<string> list = new List<string>();

            foreach (Range range in this._ranges)
            {
                if (range is SpeechRange)
                {
                    list.Add(range.Text);
                }
            }

            return list;
        }

        /// <summary>
        /// Turns a position in this section into one in the parent sub-document by adding the text
        /// lengths of all sections before this one. With earlier sections of 10 and 5 characters,
        /// position 3 becomes 18. Returns null if this section is not found among the parent's
        /// sections.
        /// </summary>
        public TextPositionWithSection Position2Document(int position)
        {
            if (this.Parent == null)
            {
                throw new PELVOVANSpeechDocumentInternalException("Parent is null ... cannot do Offsetting");
            }

            int lengthSoFar = 0;

            foreach (DocumentSection ds in this.Parent.Sections)
            {
                if (ds == this)
                {
                    return new TextPositionWithSection(this.Parent.Name, lengthSoFar + position);
                }
                lengthSoFar += ds.Text.Length;
            }

            return null;
        }

        /// <summary>
        /// Returns the first SpeechRange whose recognition result Id matches, or null if there is
        /// none.
        /// </summary>
        public SpeechRange GetSpeechRangeWithId(Guid id)
        {
            Range speechRange = this._ranges.Find(r => r is SpeechRange && (r as SpeechRange).RcgResult.Id == id);
            return speechRange as SpeechRange;
        }

        /// <summary>
        /// Starts from the section's audio offset and adds the audio length of each earlier
        /// SpeechRange until the given range is reached. With a section offset of 5000 and earlier
        /// speech ranges of 1200 and 800, the result is 7000. A range not in the list gets the
        /// offset of the section's end.
        /// </summary>
        public long GetRangeAudioOffset(Range range)
        {
            long GetAudioOffsetCopy = this.GetAudioOffset();
            foreach (Range textRange in this._ranges)
            {
                if (textRange == range)
                {
                    break;
                }

                if (textRange is SpeechRange)
                {
                    GetAudioOffsetCopy += (textRange as SpeechRange).AudioLength;
                }
            }

            return GetAudioOffsetCopy;
        }

        /// <summary>
        /// Deletes length characters from startingPosition, possibly across several consecutive
        /// ranges. Returns the stream offset of the first audio removed and the total audio length
        /// removed, or (-1, 0) when no audio was touched.
        /// </summary>
        public Tuple<long, long> Delete(int startingPosition, int length, bool isRecognitionText)
        {
            if (startingPosition < 0 || startingPosition > this.Text.Length)
            {
                throw new ArgumentOutOfRangeException(
                    "Cannot delete on an anchor's bounds, sorry for the inconvenience, please let us know if you have this scenario");
            }

            if (startingPosition + length > this.Text.Length)
            {
                throw new ArgumentOutOfRangeException(
                    "startingPosition+length cannot be greater than the text length. Please use document.delete() if deleting across sections ");
            }

            if (length == 0)
            {
                return new Tuple<long, long>(-1, 0);
            }

            // delete the Ranges that the selection encompasses
            List<Range> removeRanges = new List<Range>();

            long deletedAudioOffset = -1;

            long deletedAudioLength = 0;

            RangeBasedPosition positionRTO = this.ToRangeBasedPosition(startingPosition);

            if (positionRTO == null)
            {
                PELVOVANContainer.CurrentLog.Error("Could not resolve the startign position");
                throw new ArgumentOutOfRangeException(
                    "Cannot delete on an anchor's bounds, sorry for the inconvenience, please let us know if you have this scenario");
            }

            Range currentRange = positionRTO.Range;
            int currentPositionIndex = positionRTO.Position;

            // for residual op
            int characterToBeDeleted = length;

            Exception saveLater = null;
            // Each pass deletes from currentPositionIndex up to the current range's end, then
            // moves to the next range at index 0. Deleting 6 characters from index 3 with ranges
            // "abcde" and "fghij" takes 2 from the first range and 4 from the second.
            while (characterToBeDeleted > 0)
            {
                try
                {
                    if (currentRange == null)
                    {
                        PELVOVANContainer.CurrentLog.Error("cannot resolve currentrange during Delete");
                        throw new Exception("Target position cannot be deleted.");
                    }
                    int toRemove = Math.Min(currentRange.Text.Length - currentPositionIndex, characterToBeDeleted);

                    AudioRange audioToBeDeleted = currentRange.Delete(currentPositionIndex, toRemove, isRecognitionText);
                    characterToBeDeleted -= toRemove;

                    if (audioToBeDeleted.Length > 0)
                    {
                        deletedAudioLength += audioToBeDeleted.Length;
                        // Only the first range that yields audio sets the offset: the range's
                        // offset in the stream plus the offset of the deleted part inside that
                        // range.
                        if (deletedAudioOffset == -1)
                        {
                            deletedAudioOffset = this.GetRangeAudioOffset(currentRange) + audioToBeDeleted.Offset; // since ranges are changing, the offset of current range from beginning of stream doesn't have to have changed.
                        }
                    }

                    // Emptied non-speech ranges are only queued here, because the loop still finds
                    // the next range with IndexOf on the unchanged list.
                    if (!(currentRange is SpeechRange) && string.IsNullOrEmpty(currentRange.Text))
                    {
                        PELVOVANContainer.CurrentLog.Debug("deleting a textrange");
                        removeRanges.Add(currentRange);
                    }

                    // When a speech range's recognized text is empty, it is queued for removal if
                    // its displayed text is also empty. Otherwise it is replaced in place by a
                    // plain Range with that text, and currentRange must then point at the new
                    // object for the IndexOf below to work.
                    if (currentRange is SpeechRange && string.IsNullOrEmpty((currentRange as SpeechRange).RcgResult.RecognizedText))
                    {
                        if (string.IsNullOrEmpty(currentRange.Text))
                        {
                            PELVOVANContainer.CurrentLog.Debug("deleting a speechrange");
                            removeRanges.Add(currentRange);
                        }
                        else
                        {
                            string textRangeText = currentRange.Text;
                            int index = this._ranges.IndexOf(currentRange);
                            this._ranges[index] = new Range(textRangeText, this);
                            currentRange = this._ranges[index];
                        }
                    }

                    int nextIndex = this._ranges.IndexOf(currentRange) + 1;

                    currentRange = nextIndex < this._ranges.Count ? this._ranges[nextIndex] : null;
                    currentPositionIndex = 0;
                }
                catch (Exception e)
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("Solid Exception in Section.delete With params startingPosition {0}, length {1}, current range {2}", startingPosition, length, currentRange != null ? currentRange.Text : "<null>"), e);
                    // The failure is kept so that the queued ranges are still removed before it is
                    // rethrown; deletions already made stay in place.
                    saveLater = e;

                    // for return purposes
                    break;
                }
            }

            foreach (Range r in removeRanges)
            {
                this._ranges.Remove(r);
            }

            if (saveLater != null)
            {
                throw saveLater;
            }

            return new Tuple<long, long>(deletedAudioOffset, deletedAudioLength);
        }

        /// <summary>
        /// Removes a whole range. If it is a SpeechRange with positive audio length, the same span
        /// is cut from the parent document's audio, which requires Parent to be set; other ranges
        /// use -1 and leave the audio untouched.
        /// </summary>
        public void Delete(Range rangeToDelete)
        {
            if (!this._ranges.Contains(rangeToDelete))
            {
                throw new ArgumentException("Range to be deleted must exist in this Section.");
            }

            int deletedLength;

            int deletedOffset;

            if (rangeToDelete is SpeechRange)
            {
                deletedOffset = (int)((SpeechRange)rangeToDelete).AudioOffset;
                deletedLength = (int)((SpeechRange)rangeToDelete).AudioLength;
            }
            else
            {
                deletedOffset = -1;
                deletedLength = -1;
            }

            this._ranges.Remove(rangeToDelete);

            if (deletedLength > 0)
            {
                this.Parent.ParentSpeechDoc.Audio.Remove(deletedOffset, deletedLength);
            }
        }

        /// <summary>
        /// An empty section receives the characters as a single plain Range; otherwise they go into
        /// the range that the position resolves to.
        /// </summary>
        public void InsertText(int position, string characters)
        {
            if (position > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Position Error ... requested position : {0}, length : {1}", position, this.Text.Length));
                throw new ArgumentOutOfRangeException("position", "Cannot insert outside section.");
            }

            if (this._ranges.Count == 0)
            {
                this._ranges.Add(new Range(characters, this));

                return;
            }

            RangeBasedPosition positionRTO = this.ToRangeBasedPosition(position);
            if (positionRTO == null)
            {
                PELVOVANContainer.CurrentLog.Error("could not resolve the range for the userspecified text position for Insert text");
                throw new Exception("Target range not found");
            }

            positionRTO.Range.InsertText(positionRTO.Position, characters);
        }

        /// <summary>
        /// Resolves the end of the replaced span rather than its start. If the span fits inside
        /// that one range, the delete and insert happen there: position 4 with repLength 3,
        /// resolving to index 5 in a range, gives an in-range start of 2. Otherwise the
        /// section-wide Delete is used, which can cross ranges, and the position is resolved again
        /// for the insert.
        /// </summary>
        public void ReplaceText(int position, int repLength, string characters, bool isRecognitionText)
        {
            if (position > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Position Error ... requested position : {0}, length : {1}", position, this.Text.Length));
                throw new ArgumentOutOfRangeException("position", "Cannot insert outside section.");
            }

            if (this._ranges.Count == 0)
            {
                this._ranges.Add(new Range(characters, this));

                return;
            }

            RangeBasedPosition positionRTO = this.ToRangeBasedPosition(position + repLength);
            if (positionRTO == null)
            {
                PELVOVANContainer.CurrentLog.Error("could not resolve the range for the userspecified text position for Replace Text");
                throw new Exception("Target range not found");
            }

            if ((positionRTO.Position - repLength) >= 0)
            {
                positionRTO.Position = positionRTO.Position - repLength;

                positionRTO.Range.Delete(positionRTO.Position, repLength, isRecognitionText);
                positionRTO.Range.InsertText(positionRTO.Position, characters);
            }
            else
            {
                this.Delete(position, repLength, isRecognitionText);
                // The fallback delete may have removed every range, so an empty section is
                // refilled with a plain Range holding the new text.
                if (this._ranges.Count == 0)
                {
                    this._ranges.Add(new Range(characters, this));

                    return;
                }

                positionRTO = this.ToRangeBasedPosition(position);
                positionRTO.Range.InsertText(positionRTO.Position, characters);
            }
        }

        /// <summary>
        /// Inserts a TextBlockRange as a range of its own: before the resolved range if the
        /// position is at its start, after it if at its end, and otherwise after the first piece of
        /// that range once it is split. For example, position 2 inside a 4-character range at list
        /// index 3 replaces that range with its split pieces and inserts at index 4.
        /// </summary>
        public void InsertTextBlock(int position, string text)
        {
            if (position > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Position Error ... requested position : {0}, length : {1}", position, this.Text.Length));
                throw new ArgumentOutOfRangeException("position", "Cannot insert outside of section.");
            }

            int inserPosition = 0;

            if (this._ranges.Count > 0)
            {
                RangeBasedPosition positionRTO = this.ToRangeBasedPosition(position);
                if (positionRTO.Position == 0)
                {
                    inserPosition = this._ranges.IndexOf(positionRTO.Range);
                }
                else if (positionRTO.Position == positionRTO.Range.Text.Length)
                {
                    inserPosition = this._ranges.IndexOf(positionRTO.Range) + 1;
                }
                else
                {
                    List<Range> splits = positionRTO.Range.Split(positionRTO.Position);
                    int currentIndex = this._ranges.IndexOf(positionRTO.Range);
                    this._ranges.Remove(positionRTO.Range);
                    this._ranges.InsertRange(currentIndex, splits);
                    inserPosition = currentIndex + 1;
                }
            }

            this._ranges.Insert(inserPosition, new TextBlockRange(text, this));
        }

        /// <summary>
        /// Places a new SpeechRange using the same boundary rules as InsertTextBlock and returns
        /// its audio start within the section. exploded receives the value RemoveTrailingBlank
        /// returns for the preceding range when leading spaces are to be consumed, and 0 otherwise.
        /// </summary>
        public long InsertRecognitionResult(int position, PELVOVANRecognitionResult rcgResult, string userRawData, out int exploded)
        {
            exploded = 0;

            if (position > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Position Error ... requested position : {0}, length : {1}", position, this.Text.Length));
                throw new ArgumentOutOfRangeException("position", "Cannot insert outside of section.");
            }

            int inserPosition = 0;

            if (this._ranges.Count > 0)
            {
                RangeBasedPosition positionRTO = this.ToRangeBasedPosition(position);

                if (positionRTO.Position == 0)
                {
                    inserPosition = this._ranges.IndexOf(positionRTO.Range);
                }
                else if (positionRTO.Position == positionRTO.Range.Text.Length)
                {
                    inserPosition = this._ranges.IndexOf(positionRTO.Range) + 1;
                }
                else
                {
                    List<Range> splits = positionRTO.Range.Split(positionRTO.Position);

                    int currentIndex = this._ranges.IndexOf(positionRTO.Range);

                    this._ranges.Remove(positionRTO.Range);
                    this._ranges.InsertRange(currentIndex, splits);
                    inserPosition = currentIndex + 1;
                }
            }

            // ConsumeLeadingSpaces is tested as a single flag bit, so other display attributes can
            // be set alongside it.
            bool consumeSpaceBefore = ((rcgResult.TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces) ==
                                       DisplayAttributes.ConsumeLeadingSpaces);

            if (consumeSpaceBefore)
            {
                // At list index 0 there is no previous range to trim.
                exploded = inserPosition > 0 ? this._ranges[inserPosition - 1].RemoveTrailingBlank() : 0;
            }

            this._ranges.Insert(inserPosition, new SpeechRange(rcgResult, this, userRawData));

            // Called after the insert, so the new range sits at inserPosition and only the ranges
            // before it are counted; speech ranges of 1500 and 700 before it give 2200.
            return this.ToAudioStatingPosition(inserPosition);
        }

        /// <summary>
        /// Returns two new sections with this section's parent: the first holds the text before
        /// location and the second the rest, with the range that straddles location split in two.
        /// This section's own list is left unchanged, and unsplit ranges end up in both it and the
        /// results. If location is past the end of the text, both results are empty.
        /// </summary>
        public List<DocumentSection> Split(int location)
        {
            List<DocumentSection> sections = new List<DocumentSection>();

            DocumentSection section1 = new DocumentSection(this.parent);
            DocumentSection section2 = new DocumentSection(this.parent);

            int characterCountSoFar = 0;

            foreach (Range range in this._ranges)
            {
                int relativeLocationInThisRange = Math.Max(0, location - characterCountSoFar);

                characterCountSoFar += range.Text.Length;

                // easy case don't have to split anything but instead put them in the two sections so just find where to split
                if (characterCountSoFar >= location)
                {
                    int splitIndex = this._ranges.IndexOf(range);

                    if (characterCountSoFar > location) // then I have to split the range at the appropriate position
                    {
                        // The split point is the location relative to this range. Location 7 with
                        // ranges of 4 and 6 characters reaches a count of 10 at the second range
                        // and splits it at 6 - (10 - 7) = 3.
                        List<Range> splittedRangeList = range.Split(range.Text.Length - (characterCountSoFar - location));

                        // accommodate the portion in the previous section
                        section1.Ranges.AddRange(this._ranges.GetRange(0, splitIndex));
                        section1.Ranges.Add(splittedRangeList[0]);

                        section2.Ranges.Add(splittedRangeList[1]);

                        section2.Ranges.AddRange(this._ranges.GetRange(splitIndex + 1, this._ranges.Count - splitIndex - 1));
                    }

                    // At an exact range boundary, that range closes the first section and nothing
                    // is split.
                    if (characterCountSoFar == location)
                    {
                        section1.Ranges.AddRange(this._ranges.GetRange(0, splitIndex + 1));
                        section2.Ranges.AddRange(this._ranges.GetRange(splitIndex + 1, this._ranges.Count - splitIndex - 1));
                    }

                    break;
                }
            }

            sections.Add(section1);
            sections.Add(section2);

            return sections;
        }

        /// <summary>
        /// Adds up range text lengths and returns the first range whose end reaches position, with
        /// the index inside it. A position past the end resolves to the last range with an index
        /// beyond its text, and an empty list returns null.
        /// </summary>
        private RangeBasedPosition ToRangeBasedPosition(int position)
        {
            int lengthCoveredInRange = 0;

            for (int i = 0; i < this._ranges.Count; i++)
            {
                RangeBasedPosition rangeBasedPosition = new RangeBasedPosition();

                lengthCoveredInRange += this._ranges[i].Text.Length;

                // At the boundary between a non-speech range and a following SpeechRange, the
                // position goes to the speech range at index 0. With "ab" typed and "cd" spoken,
                // position 2 resolves to "cd", index 0.
                if (lengthCoveredInRange == position && i < this._ranges.Count - 1 && !(this._ranges[i] is SpeechRange) && (this._ranges[i + 1] is SpeechRange))
                {
                    i++;

                    lengthCoveredInRange += this._ranges[i].Text.Length;
                    int withinRangeLocation = this._ranges[i].Text.Length - (lengthCoveredInRange - position);

                    rangeBasedPosition.Range = this._ranges[i];
                    rangeBasedPosition.Position = withinRangeLocation;

                    return rangeBasedPosition;
                }

                if (lengthCoveredInRange >= position || i == this._ranges.Count - 1)
                {
                    // easy case
                    int withinRangeLocation = this._ranges[i].Text.Length - (lengthCoveredInRange - position);

                    rangeBasedPosition.Range = this._ranges[i];
                    rangeBasedPosition.Position = withinRangeLocation;

                    return rangeBasedPosition;
                }
            }

            return null;
        }

        private string GetText()
        {
            StringBuilder builder = new StringBuilder();
            foreach (Range textRange in this._ranges)
            {
                builder.Append(textRange.Text);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Non-speech ranges add no audio.
        /// </summary>
        private long GetAudioLength()
        {
            long length = 0;
            foreach (Range range in this._ranges)
            {
                SpeechRange speechRange = range as SpeechRange;
                if (speechRange != null)
                {
                    length += (speechRange).AudioLength;
                }
            }

            return length;
        }

        /// <summary>
        /// Asks the parent for this section's offset; a section without a parent counts as starting
        /// at 0.
        /// </summary>
        private long GetAudioOffset()
        {
            if (this.parent != null)
            {
                return this.parent.GetSectionAudioOffset(this);
            }

            return 0;
        }

        /// <summary>
        /// Adds up the audio lengths of speech ranges at list indexes below position; position must
        /// be an existing index in the list.
        /// </summary>
        private long ToAudioStatingPosition(int position)
        {
            if (position >= this._ranges.Count)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("position informaiton is more than the range value : value : {0}, range value : {1}", position, this._ranges.Count));
                throw new ArgumentOutOfRangeException("position");
            }

            long audioStartingPosition = 0;

            for (int i = 0; i < position; i++)
            {
                SpeechRange speechRange = this._ranges[i] as SpeechRange;

                if (speechRange != null)
                {
                    audioStartingPosition += speechRange.AudioLength;
                }
            }

            return audioStartingPosition;
        }
    }
}
