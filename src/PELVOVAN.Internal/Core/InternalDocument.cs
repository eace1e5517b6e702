namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Web.Script.Serialization;
    using System.Xml.Serialization;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Core.Interfaces;
    using IFormatter = System.Runtime.Serialization.IFormatter;

    /// <summary>
    /// Class representing the internal document model of PELVOVAN
    /// </summary>
    [Serializable()]
    internal sealed class InternalDocument
    {
        /// <summary>
        /// List containing DocumentSections. Basically this class is a specialized list of DocumentSections with extra methods.
        /// </summary>
        private List<DocumentSection> _sections = new List<DocumentSection>();

        /// <summary>
        /// Subdocument that belongs to this InternalDocument(null if none)
        /// </summary>
        [NonSerialized]
        private SubDocument _subDoc;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalDocument" /> class.
        /// </summary>
        public InternalDocument()
        {
            // Every document starts with one empty section, so position 0 always resolves to a
            // section even before any text is inserted.
            this._sections.Add(new DocumentSection(null));
            this._subDoc = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalDocument" /> class.
        /// </summary>
        /// <param name="doc">SubDocument Reference</param>
        public InternalDocument(SubDocument doc)
        {
            // Initial section
            this._subDoc = doc;
            // The section gets the same parent as the document, keeping section.Parent equal to
            // _subDoc from the start.
            this._sections.Add(new DocumentSection(this._subDoc));
        }
        
        /// <summary>
        /// Property containing the complete Text of the document.
        /// </summary>
        public string Text
        {
            // Concatenates section texts in list order; every global position used below is an
            // index into this string.
            get
            {
                StringBuilder builder = new StringBuilder();

                foreach (DocumentSection section in this._sections)
                {
                    builder.Append(section.Text);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Gets the length of the audio.
        /// </summary>
        public long AudioLength
        {
            get
            {
                // Sum of all section audio lengths; an empty section list yields 0.
                long audioLength = this._sections.Cast<DocumentSection>()
                    .Select(section => section.AudioLength)
                    .Sum();

                return audioLength;
            }
        }

        /// <summary>
        /// Gets the audio offset.
        /// </summary>
        public long AudioOffset
        {
            get
            {
                // Without a parent sub-document the document's audio starts at offset 0.
                if (this._subDoc != null)
                {
                    return this._subDoc.AudioOffset;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets a list with document sections.
        /// </summary>
        [XmlArray("DocumentSections"), XmlArrayItem("DocumentSection")]
        public List<DocumentSection> Sections
        {
            get { return this._sections; }
            set 
            {
                // Assigned sections are re-parented to the current sub-document so deserialized or
                // replaced lists keep the same parent as the document.
                this._sections = value;

                foreach (DocumentSection section in this._sections)
                {
                    section.Parent = this._subDoc;
                }
            }
        }

        /// <summary>
        /// Gets or sets the sub doc parent.
        /// </summary>
        [ScriptIgnore]
        internal SubDocument Parent
        {
            get
            {
                return this._subDoc;
            }
            set
            {
                // Setting the parent propagates to every section, so the document and its sections
                // always share one parent.
                this._subDoc = value;

                foreach (DocumentSection section in this._sections)
                {
                    section.Parent = this._subDoc;
                }
            }
        }

        /// <summary>
        /// Returns a continuous string of the complete document without separated new lines.
        /// </summary>
        /// <returns>
        /// A string containing the complete document text.
        /// </returns>
        public string GetCorrectedContinuousText()
        {
            StringBuilder sb = new StringBuilder();

            foreach (DocumentSection section in this._sections)
            {
                sb.Append(section.GetCorrectedContinuousText());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a list with all lines in the section as strings. This means it returns a list with all items (lines/paragraphs) that was previsouly seperated by newlines.
        /// This will eliminate the newlines by joining all the text part before the breaks of newlines. It will only return one new line at the end.
        /// This way a <see cref="DocumentSection"/> can be set in ContentControl without empty lines between after each recognition.
        /// </summary>
        /// <returns>
        /// Returns a list with all lines in the section as strings. This means it returns a list with all items (lines/paragraphs) that was previsouly seperated by newlines.
        /// </returns>
        public List<string> GetCorrectedTextElements()
        {
            List<string> textList = new List<string>();

            foreach (DocumentSection section in this._sections)
            {
                textList.AddRange(section.GetCorrectedTextElements());
            }

            return textList;

        }

        /// <summary>
        /// Get enumerator for the document.
        /// </summary>
        /// <returns>Enumerator over the texts of the document sections.</returns>
        public IEnumerator GetEnumerator()
        {
            foreach (DocumentSection section in _sections)
            {
                yield return section.Text;
            }
        }

        /// <summary>
        /// Range based Document section iterator.
        /// </summary>
        /// <returns>
        /// returns range.
        /// </returns>
        public IEnumerable RangeIterator()
        {
            foreach (DocumentSection section in _sections)
            {
                foreach (Range range in section.Ranges)
                {
                    yield return range;
                }
            }
        }

        /// <summary>
        /// SpeechResultBased Document section iterator.
        /// </summary>
        /// <param name="pos">
        /// Text textbox cursor position
        /// </param>
        /// <returns>
        /// returns range.
        /// </returns>
        public IEnumerable SpeechResultIterator(int pos)
        {
            // Running total of text lengths; a speech range is yielded only once the total passes
            // pos, i.e. the range ending after pos. For ranges of lengths 3 and 4 and pos 3, only
            // the second qualifies.
            int length = 0;
            foreach (DocumentSection section in _sections)
            {
                foreach (Range range in section.Ranges)
                {
                    length = length + range.Text.Length;

                    if (length > pos && range is SpeechRange)
                    {
                        yield return (range as SpeechRange);
                    }
                }
            }
        }

        /// <summary>
        /// SpeechResultBased Document section iterator.
        /// </summary>
        /// <returns>
        /// returns range.
        /// </returns>
        public IEnumerable SpeechResultIterator()
        {
            foreach (DocumentSection section in _sections)
            {
                foreach (Range range in section.Ranges)
                {
                    if (range is SpeechRange)
                    {
                        yield return (range as SpeechRange);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the audio offset at specified text position.
        /// </summary>
        /// <param name="pos">text position</param>
        /// <param name="positionMatchingMode">Type of the position matching mode.</param>
        /// <returns> return AudioOffset based on the text box position</returns>
        public long GetAudioOffsetAtTextPosition(int pos, PositionMatchingModes positionMatchingMode)
        {
            // tempPos becomes the position relative to the current range as range lengths are
            // subtracted.
            int tempPos = pos;
            long resultAudioOffset = this.AudioOffset;

            // Position 0 maps to the document's own audio offset without walking any range.
            if (pos == 0)
            {
                return resultAudioOffset;
            }

            // Goto the section which contains the specified position
            foreach (DocumentSection section in _sections)
            {
                foreach (Range range in section.Ranges)
                {
                    // Match speech result text length with position
                    if (tempPos < range.Text.Length)
                    {
                        // Speech ranges resolve to a word; plain text ranges carry no audio and
                        // return the offset accumulated so far.
                        if (range is SpeechRange)
                        {
                            /* Obtain the speechRangeWord rathar than whole speechRange*/
                            SpeechResultWord word = (range as SpeechRange).GetWordAtPosition(tempPos);

                            if (word.CharacterPositionOffset == tempPos)
                            {
                                return word.AbsoluteAudioOffset;
                            }

                            // If the cursor is in the middle then 
                            // when Forward, return end of the word(right offset of grapheme). 
                            // when Backward, return beginning(left offset of grapheme)
                            // The grapheme can be changed according to inverse text normalization!
                            // Therefore we can't split the grapheme into followed/preceded by half of the cursor position
                            bool useLeftOffset = positionMatchingMode == PositionMatchingModes.Backward;
                            // Ambiguous picks the nearer end of the word. For a 6-character
                            // grapheme, offsets 1 to 3 take the word start and 4 to 5 take the
                            // word end.
                            if (positionMatchingMode == PositionMatchingModes.Ambiguous)
                            {
                                int offsetInWord = tempPos - word.CharacterPositionOffset;
                                useLeftOffset = offsetInWord <= word.Grapheme.Length / 2;
                            }

                            return useLeftOffset ? word.AbsoluteAudioOffset : word.AbsoluteAudioOffset + word.AudioLength;
                        }

                        return resultAudioOffset;
                    }

                    // The position lies past this range, so its text and, for speech ranges, its
                    // audio are skipped.
                    tempPos = tempPos - range.Text.Length;

                    if (range is SpeechRange)
                    {
                        resultAudioOffset = resultAudioOffset + (range as SpeechRange).AudioLength;
                    }

                    // A position exactly at a range end returns the offset after that range rather
                    // than entering the next one.
                    if (tempPos == 0)
                    {
                        return resultAudioOffset;
                    }
                }
            }

            // Reached only when pos exceeds the total text length.
            throw new ArgumentException("The position is outside the document bounds.");
        }

        /// <summary>
        /// Return Speech range with specified Id.
        /// </summary>
        /// <param name="id">
        /// Speech range id.
        /// </param>
        /// <returns>
        /// returns SpeechRange with specified Id.
        /// </returns>
        public SpeechRange GetSpeechRangeWithId(Guid id)
        {
            SpeechRange speRange = null;
            foreach (DocumentSection section in _sections)
            {
                speRange = section.GetSpeechRangeWithId(id);

                if (speRange != null)
                {
                    return speRange;
                }
            }

            // Null when no section holds a range with this id.
            return speRange;
        }
 
        /// <summary>
        /// Gets the section audio offset.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <returns>Byte offset of the given section in the document</returns>
        public long GetSectionAudioOffset(DocumentSection section)
        {
            // Offset of a section is the document offset plus the audio of all sections before it;
            // a section not in the list gets the offset after all sections.
            long offset = this.AudioOffset;

            foreach (DocumentSection sec in this._sections)
            {
                if (sec == section)
                {
                    break;
                }
                else
                {
                    offset += sec.AudioLength;
                }
            }

            return offset;
        }

        /// <summary>
        /// Delete text
        /// </summary>
        /// <param name="pos">Current position</param>
        /// <param name="size">How much should be deleted</param>
        /// <param name="overwrite">Delete overwrite</param>
        /// <returns>Audio offset/size pair</returns>
        public Tuple<long, long> Delete(int pos, int size, bool overwrite)
        {
            // -1 marks that no deleted part carried audio; the first section reporting audio sets
            // the start offset and later sections only add to the size.
            long audioOffset = -1;
            long overAllSize = 0;

            SectionBasedPosition inSectionPosition = GetSectionBasedPosition(pos);

            if (inSectionPosition == null)
            {
                PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork3);
                throw new ArgumentOutOfRangeException("pos");
            }

            DocumentSection currentSection = inSectionPosition.Section;
            int currentPos = inSectionPosition.Position;

            int sizeToDelete = size;

            // A deletion may span sections: each pass deletes to the end of the current section,
            // then continues at position 0 of the next one.
            while (sizeToDelete > 0)
            {
                if (currentSection == null)
                {
                    PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork4);
                    // Thrown when size reaches beyond the end of the document; sections before
                    // that point are already changed.
                    throw new Exception("Capacity out of document size");
                }

                // Limits this pass to what remains in the section. For a 10-character section,
                // currentPos 7 and size 5, 3 are deleted here and 2 in the next section.
                int sizeInSection = Math.Min(currentSection.Text.Length - currentPos, sizeToDelete);

                Tuple<long, long> sectionDeleteResult = currentSection.Delete(currentPos, sizeInSection, overwrite);

                sizeToDelete -= sizeInSection;

                if (sectionDeleteResult.Item1 >= 0)
                {
                    overAllSize = overAllSize + sectionDeleteResult.Item2;
                    if (audioOffset == -1)
                    {
                        audioOffset = sectionDeleteResult.Item1;
                    }
                }

                int nextSectionIndex = _sections.IndexOf(currentSection) + 1;

                currentSection = nextSectionIndex >= _sections.Count ? null : _sections[nextSectionIndex];

                currentPos = 0;
            }

            return new Tuple<long, long>(audioOffset, overAllSize);
        }

        /// <summary>
        /// Inserts a text at the specified position.
        /// </summary>
        /// <param name="pos">Position inside the document</param>
        /// <param name="text">Text to insert or replace</param>
        public void InsertText(int pos, string text)
        {
            // Positions equal to the text length are allowed and mean the end of the document.
            if (pos > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(PELVOVANLocalize.PELVOVANCork1, pos, this.Text.Length));
                throw new ArgumentOutOfRangeException("pos", PELVOVANLocalize.PELVOVAN5131);
            }

            SectionBasedPosition inSectionPosition = GetSectionBasedPosition(pos);

            if (inSectionPosition == null)
            {
                PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork2);
                throw new Exception("Case not handled.");
            }

            inSectionPosition.Section.InsertText(inSectionPosition.Position, text);
        }

        /// <summary>
        /// Replace a text at the specified position.
        /// </summary>
        /// <param name="pos">
        /// Position inside the document
        /// </param>
        /// <param name="size">
        /// Size level.
        /// </param>
        /// <param name="text">
        /// Text to insert or replace.
        /// </param>
        /// <param name="continuous">
        /// Continuous replacements.
        /// </param>
        public void ReplaceText(int pos, int size, string text, bool continuous)
        {
            if (pos > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(PELVOVANLocalize.PELVOVANCork1, pos, this.Text.Length));
                throw new ArgumentOutOfRangeException("pos", PELVOVANLocalize.PELVOVAN5131);
            }

            SectionBasedPosition inSectionPosition = GetSectionBasedPosition(pos);

            if (inSectionPosition == null)
            {
                PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork5);
                throw new Exception("Case not handled.");
            }

            inSectionPosition.Section.ReplaceText(inSectionPosition.Position, size, text, continuous);
        }

        /// <summary>
        /// Inserts a text at the specified position.
        /// </summary>
        /// <param name="pos">Position inside the document</param>
        /// <param name="text">Text to insert</param>
        public void InsertTextBlock(int pos, string text)
        {
            if (pos > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork5);
                throw new ArgumentOutOfRangeException("pos");
            }

            SectionBasedPosition inSectionPosition = GetSectionBasedPosition(pos);

            if (inSectionPosition == null)
            {
                PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork2);
                throw new Exception("Case not handled.");
            }

            inSectionPosition.Section.InsertTextBlock(inSectionPosition.Position, text);
        }
        
        /// <summary>
        /// Inserts speech result into internal document model
        /// </summary>
        /// <param name="pos">
        /// pos where range should be inserted at in the Internal Document Model (Current Caret position)
        /// </param>
        /// <param name="result">
        /// result to be inserted
        /// </param>
        /// <param name="grammarPath">
        /// Grammer path.
        /// </param>
        /// <param name="appliedCommands">
        /// Expand the macros in the range and return the macros which have been inserted.
        /// When this value is less then 0, the majority of commands will NOT be applied.
        /// The commands will be gathered into the appliedCommands list, to be applied by
        /// the calling method.
        /// </param>
        /// <returns>
        /// How much audio has been inserted
        /// </returns>
        public long InsertRecognitionResult(int pos, PELVOVANRecognitionResult result, string grammarPath, out int appliedCommands)
        {
            if (pos > this.Text.Length)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(PELVOVANLocalize.PELVOVANCork7, pos, this.Text.Length));
                throw new ArgumentOutOfRangeException("pos", PELVOVANLocalize.PELVOVAN5131);
            }

            SectionBasedPosition inSectionPosition = GetSectionBasedPosition(pos);

            if (inSectionPosition == null)
            {
                PELVOVANContainer.CurrentLog.Error(PELVOVANLocalize.PELVOVANCork2);
                throw new Exception("Case not handled.");
            }

            return inSectionPosition.Section.InsertRecognitionResult(inSectionPosition.Position, result, grammarPath, out appliedCommands);
        }

        /// <summary>
        /// Clears this document's sections.
        /// </summary>
        public void Clear()
        {
            // Leaves no sections at all, so later position lookups return null until sections are
            // added again.
            this._sections.Clear();
        }

        /// <summary>
        /// Serializes the specified formatter.
        /// </summary>
        /// <param name="formatter">The formatter.</param>
        /// <param name="stream">The stream.</param>
        public void Serialize(IFormatter formatter, Stream stream)
        {
            // Only the section list is written; the sub-document reference is not serialized and
            // must be restored through Parent.
            formatter.Serialize(stream, this._sections);
        }

        /// <summary>
        /// Deserializes the specified formatter.
        /// </summary>
        /// <param name="formatter">The formatter.</param>
        /// <param name="stream">The stream.</param>
        public void Deserialize(IFormatter formatter, Stream stream)
        {
            this._sections.Clear();

            // Replaces the list wholesale, then rebuilds the parent links that are not stored:
            // section to sub-document and range to section.
            this._sections = (List<DocumentSection>)formatter.Deserialize(stream);

            foreach (DocumentSection section in this._sections)
            {
                section.Parent = this._subDoc;
                foreach (Range range in section.Ranges)
                {
                    range.Parent = section;
                    if (range is SpeechRange)
                    {
                        // Fix older legacy speech ranges
                        ((SpeechRange)range).RcgResult.ProcessLegacyResult();
                        ((SpeechRange)range).RcgResult.WordList = ((SpeechRange)range).RcgResult.WordList.Select(w => new SpeechResultWord(w, ((SpeechRange)range).RcgResult)).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// A section of the document together with a position inside that section.
        /// </summary>
        protected class SectionBasedPosition
        {
            /// <summary>
            /// Gets or sets the section.
            /// </summary>
            public DocumentSection Section { get; set; }

            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            public int Position { get; set; }
        }

        /// <summary>
        /// Pos inside the document.
        /// </summary>
        /// <param name="pos">Global position inside the document.</param>
        /// <returns>Instance containing the section and local position inside the section that addresses the given position indirectly.</returns>
        private SectionBasedPosition GetSectionBasedPosition(int pos)
        {
            // i is the end position of the sections seen so far.
            int i = 0;

            foreach (DocumentSection section in this._sections)
            {
                i += section.Text.Length;

                // The first section whose end is at or after pos wins, so a boundary position
                // resolves to the end of the earlier section, not the start of the next. With
                // sections of lengths 5 and 5, pos 5 maps to section one position 5 and pos 7 to
                // section two position 2.
                if (i >= pos)
                {
                    int j = section.Text.Length - (i - pos);
                    return new SectionBasedPosition() { Section = section, Position = j };
                }
            }

            // Null only when pos is beyond the document text or no sections exist.
            return null;
        }
    }
}
