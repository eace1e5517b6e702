/*
 * Turns a speech engine's result XML into a recognition result and edits it in place. A result
 * holds words with graphemes, audio offsets and lengths relative to the result start, character
 * offsets into the result text, and display-attribute flags that control spacing. Deserialize
 * reads raw words, replacements and confidence, then CreateResult snaps word audio to block
 * boundaries and merges replacement runs into single words. Split and Delete rebase character and
 * audio offsets so the first word stays at character 0. RecognizedText is always rebuilt from the
 * words, while _rcgText holds either the raw XML or plain text, told apart by a "<?xml " prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Interfaces;
using RangeBase = PELVOVAN.Internal.Common.RangeBase;

namespace PELVOVAN.Internal.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Data-contract serialization persists only the [DataMember] properties; AudioLength is
    /// derived from the words and is not stored.
    /// </summary>
    [DataContract(Namespace = "http://speech-vendor.example/persistence/2013-09-06/v1")]
    [Serializable]
    public class PELVOVANRecognitionResult
    {
        #region Private members

        /// <summary>
        /// Element and attribute names matched in the result XML; every comparison uses
        /// string.Equals, so case must match exactly.
        /// </summary>
        private const string XmlPelvovanRecognitionResultTag = "PELVOVANRecognitionResult";
        private const string XmlResultTextTag = "Text";
        private const string XmlResultWordListTag = "WordList";
        private const string XmlResultWordTag = "Word";
        private const string XmlResultReplacementsTag = "Replacements";
        private const string XmlResultReplacementTag = "Replacement";
        private const string XmlWordGraphemeAttribute = "Grapheme";
        private const string XmlWordOffsetAttribute = "AudioOffset";
        private const string XmlWordLengthAttribute = "AudioLength";
        private const string XmlReplacementTextAttribute = "Text";
        private const string XmlReplacementFirstAttribute = "First";
        private const string XmlReplacementCountAttribute = "Count";
        private const string XmlDisplayAttributeAttribute = "DisplayAttributes";
        private const string XmlResultTypeAttribute = "Type";
        private const string XmlResultRuleTag = "Rule";

        /// <summary>
        /// Holds the raw result XML after CreateResult, or plain text after Split, Delete or the
        /// RecognizedText setter; the RecognizedText getter never reads it.
        /// </summary>
        private string _rcgText;
        private Guid _id;
        /// <summary>
        /// Ordered words; character offsets count from the start of this result's text, and audio
        /// offsets count from this result's AudioOffset.
        /// </summary>
        private List<SpeechResultWord> _wordList;
        private float _confidence;
        private long _audioOffset;
        /// <summary>
        /// Set by any call to the AudioOffset setter, including data-contract deserialization of
        /// that member; ProcessLegacyResult treats false as stored data that carried no
        /// AudioOffset.
        /// </summary>
        private bool _isAudioOffsetValid;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves _wordList null, so WordList, RecognizedText and AudioLength throw until a word
        /// list is assigned, for example by deserialization.
        /// </summary>
        public PELVOVANRecognitionResult() {}


        /// <summary>
        /// Each passed word becomes a new SpeechResultWord built with this result as the second
        /// argument, so the caller's list object is not kept. The wordList argument must not be
        /// null, because Select throws on null.
        /// </summary>
        public PELVOVANRecognitionResult(Guid id, string resultXml, List<SpeechResultWord> wordList, DisplayAttributes attributes, float confidence)
        {
            _id = id;
            _wordList = wordList.Select(w => new SpeechResultWord(w, this)).ToList();
            // CreateResult passes the original XML here and Split passes plain text; later code
            // tells the two apart by the "<?xml " prefix.
            _rcgText = resultXml;
            this.TextDisplayAttributes = attributes;
            _confidence = confidence;
            this.IsTrailingBlankSuppressed = false;
        }

        #endregion

        #region Public functions

        [DataMember]
        public DisplayAttributes TextDisplayAttributes { get; set; }

        [DataMember]
        public string RecognizedText
        {
            // The getter rebuilds the text from the word list, so it reflects every Split or
            // Delete edit without relying on _rcgText.
            get
            {
                // Without trailing spaces.
                return RecognizedTextFromWordList(this._wordList).TrimEnd(' ');
            }
            set
            {
                // Only _rcgText changes, so a value set here is not returned by the getter; it is
                // read by RestoreWordListAttributes and GetOriginalXmlAndResetField.
                _rcgText = value;
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Serialization functionality needs the setter")]
        public List<SpeechResultWord> WordList
        {
            // Returns the live list, so callers that change it change this result.
            get
            {
                // A word with no Parent, such as one assigned through the setter or restored by
                // deserialization, causes every word to be rebuilt bound to this result before the
                // list is returned.
                if (this._wordList.Exists(w => w.Parent == null))
                {
                    this._wordList = this._wordList.Select(w => new SpeechResultWord(w, this)).ToList();
                }
                return this._wordList;
            }
            set
            {
                this._wordList = value;
            }

        }

        [DataMember]
        public Guid Id { get { return this._id; } set { this._id = value; } }

        [DataMember]
        public float Confidence { get { return this._confidence; } set { this._confidence = value; } }

        /// <summary>
        /// Start of the result, in audio samples.
        /// </summary>
        [DataMember]
        public long AudioOffset { get { return this._audioOffset; } set { this._isAudioOffsetValid = true; this._audioOffset = value; } }

        /// <summary>
        /// Length (in audio samples) of the whole result.
        /// If the result contains no words (whitespace only etc.), this returns zero.
        /// </summary>
        public long AudioLength
        {
            // The end of the last word relative to the result start, so any silence before the
            // first word is included; a last word at offset 3200 with length 800 gives 4000.
            get
            {
                if (this._wordList.Count > 0)
                {
                    SpeechResultWord lastWord = this._wordList[this._wordList.Count - 1];
                    return lastWord.AudioOffset + lastWord.AudioLength;
                }
                return 0;
            }
        }

        [DataMember]
        public bool IsTrailingBlankSuppressed { get; set; }

        /// <summary>
        /// Deserializes an xml string to a PELVOVANRecognitionResult
        /// </summary>
        /// <param name="resultXml">The result to deserialize</param>
        /// <param name="blockAlign">Block align for result words</param>
        public static PELVOVANRecognitionResult Deserialize(string resultXml, int blockAlign)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(resultXml);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(@"Failed to load result XML: {0}", resultXml), ex);
                throw;
            }

            string recResultText = string.Empty;
            byte displayAttributes = 0;
            List<SpeechResultWord> speechResultWordList = new List<SpeechResultWord>();
            List<Replacement> replacementList = new List<Replacement>();
            Guid id = Guid.Empty;
            float confidence = 0;
            bool error = false;

            foreach (XmlNode recognitionResultTag in document.ChildNodes)
            {
                // document.ChildNodes also contains the XML declaration and comments; only the
                // root element with the exact expected name is processed.
                if (recognitionResultTag.Name.Equals(XmlPelvovanRecognitionResultTag))
                {
                    if (recognitionResultTag.Attributes != null)
                    {
                        // If the root has no Type attribute, the indexer returns null and the
                        // result is not treated as partial.
                        string typeAttribute = recognitionResultTag.Attributes[XmlResultTypeAttribute]?.Value;
                        // A partial result gets a new random Id on every parse; any other type
                        // keeps Guid.Empty.
                        if (string.Equals(typeAttribute, @"partial", StringComparison.OrdinalIgnoreCase))
                        {
                            id = Guid.NewGuid();
                        }
                    }

                    foreach (XmlNode xmlNode in recognitionResultTag.ChildNodes)
                    {
                        if (xmlNode.Name.Equals(XmlResultTextTag))
                        {
                            // Recognized text comes straight from the Text element here, unlike
                            // the formatter overload, which builds it from the words.
                            recResultText = xmlNode.InnerText;
                            // The result-level flags are a hexadecimal byte, so "1A" parses to 26.
                            // If the element has other attributes but no DisplayAttributes, the
                            // null indexer result makes .Value throw, and that is caught here and
                            // logged.
                            if (xmlNode.Attributes != null && xmlNode.Attributes.Count > 0)
                            {
                                // parse the DisplayAttributes from the PELVOVANResultText element
                                try
                                {
                                    displayAttributes = byte.Parse(xmlNode.Attributes[XmlDisplayAttributeAttribute].Value,
                                        System.Globalization.NumberStyles.HexNumber);
                                }
                                catch (Exception e)
                                {
                                    PELVOVANContainer.CurrentLog.Error(string.Format(@"Failed to parse DisplayAttribute: {0}", xmlNode.Attributes[XmlDisplayAttributeAttribute]?.Value), e);
                                    error = true;
                                }
                            }
                        }
                        else if (xmlNode.Name.Equals(XmlResultWordListTag))
                        {
                            foreach (XmlNode wordElement in xmlNode.ChildNodes)
                            {
                                if (!wordElement.Name.Equals(XmlResultWordTag))
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Unexpected tag found");
                                    error = true;
                                    continue;
                                }

                                // A word needs all four attributes. If any is missing or fails to
                                // parse, the word is dropped and the error flagged, and the
                                // remaining words are still read.
                                if (wordElement.Attributes != null && wordElement.Attributes.Count > 0)
                                {
                                    try
                                    {
                                        long offset = long.Parse(wordElement.Attributes[XmlWordOffsetAttribute].Value);
                                        long length = long.Parse(wordElement.Attributes[XmlWordLengthAttribute].Value);
                                        string grapheme = wordElement.Attributes[XmlWordGraphemeAttribute].Value;
                                        DisplayAttributes wordDisplayAttributes =
                                            (DisplayAttributes)byte.Parse(
                                                wordElement.Attributes[XmlDisplayAttributeAttribute].Value,
                                                System.Globalization.NumberStyles.HexNumber);

                                        // The section name starts empty and is filled later by
                                        // SetResultDocumentSection.
                                        var resultWord = new SpeechResultWord
                                        {
                                            Grapheme = grapheme,
                                            AudioOffset = offset,
                                            AudioLength = length,
                                            DocumentSectionName = string.Empty,
                                            TextDisplayAttributes = wordDisplayAttributes
                                        };

                                        speechResultWordList.Add(resultWord);
                                    }
                                    catch (Exception ex)
                                    {
                                        PELVOVANContainer.CurrentLog.Error(@"Could not understand word", ex);
                                        error = true;
                                    }
                                }
                                else
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Unexpected tag found");
                                    error = true;
                                }
                            }
                        }
                        else if (xmlNode.Name.Equals(XmlResultReplacementsTag))
                        {
                            foreach (XmlNode replacementElement in xmlNode.ChildNodes)
                            {
                                if (!replacementElement.Name.Equals(XmlResultReplacementTag))
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Unexpected tag found");
                                    error = true;
                                    continue;
                                }
                                if (replacementElement.Attributes != null && replacementElement.Attributes.Count > 0)
                                {
                                    try
                                    {
                                        // First is the index of the first covered word in the
                                        // parsed word list, Count is how many words it covers, and
                                        // Text replaces them. CreateResult reads these values.
                                        var replacement = new Replacement
                                        {
                                            ReplacementText = replacementElement.Attributes[XmlReplacementTextAttribute].Value,
                                            CountOfElements = uint.Parse(replacementElement.Attributes[XmlReplacementCountAttribute].Value),
                                            FirstElement = uint.Parse(replacementElement.Attributes[XmlReplacementFirstAttribute].Value),
                                            TextDisplayAttributes = (DisplayAttributes)byte.Parse(replacementElement.Attributes[XmlDisplayAttributeAttribute].Value, System.Globalization.NumberStyles.HexNumber),
                                        };

                                        replacementList.Add(replacement);
                                    }
                                    catch (Exception ex)
                                    {
                                        PELVOVANContainer.CurrentLog.Error(@"Could not understand word", ex);
                                        error = true;
                                    }
                                }
                                else
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Unexpected tag found");
                                    error = true;
                                }
                            }
                        }
                        else if (xmlNode.Name.Equals(XmlResultRuleTag))
                        {
                            // If several Rule elements appear, the confidence of the last one
                            // wins.
                            PELVOVANSpeechPhraseRule rule = PELVOVANSpeechPhraseRule.ParseRule(xmlNode);
                            confidence = rule.SREngineConfidence;
                        }
                    }
                }
            }

            // Errors never stop the parse; they only add an info log with the whole XML.
            if (error)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(@"Incorrect XML document: {0}", resultXml));
            }

            return CreateResult(speechResultWordList, blockAlign, replacementList, recResultText, id, displayAttributes, confidence, resultXml);
        }

        /// <summary>
        /// Deserializes an xml string to a PELVOVANRecognitionResult
        /// </summary>
        /// <param name="resultXml">The result to deserialize</param>
        /// <param name="blockAlign">Block align for result words</param>
        public static PELVOVANRecognitionResult Deserialize(string resultXml, int blockAlign, Interfaces.IFormatter textFormatter)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(resultXml);
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(@"Failed to load result XML: {0}", resultXml), ex);
                throw;
            }

            string recResultText = string.Empty;
            byte displayAttributes = 0;
            List<SpeechResultWord> speechResultWordList = new List<SpeechResultWord>();
            List<Replacement> replacementList = new List<Replacement>();
            Guid id = Guid.Empty;
            float confidence = 0;
            bool error = false;

            foreach (XmlNode recognitionResultTag in document.ChildNodes)
            {
                if (recognitionResultTag.Name.Equals(XmlPelvovanRecognitionResultTag))
                {
                    if (recognitionResultTag.Attributes != null)
                    {
                        string typeAttribute = recognitionResultTag.Attributes[XmlResultTypeAttribute]?.Value;
                        if (string.Equals(typeAttribute, @"partial", StringComparison.OrdinalIgnoreCase))
                        {
                            id = Guid.NewGuid();
                        }
                    }

                    foreach (XmlNode xmlNode in recognitionResultTag.ChildNodes)
                    {
                        if (xmlNode.Name.Equals(XmlResultTextTag))
                        {
                            if (xmlNode.Attributes != null && xmlNode.Attributes.Count > 0)
                            {
                                // parse the DisplayAttributes from the PELVOVANResultText element
                                try
                                {
                                    displayAttributes = byte.Parse(xmlNode.Attributes[XmlDisplayAttributeAttribute].Value,
                                        System.Globalization.NumberStyles.HexNumber);
                                }
                                catch (Exception e)
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Failed to parse DisplayAttribute", e);
                                    error = true;
                                }
                            }
                        }
                        else if (xmlNode.Name.Equals(XmlResultWordListTag))
                        {
                            // One token per parsed word, in word order, handed to the formatter
                            // once the WordList element ends.
                            var words = new List<string>();

                            foreach (XmlNode wordElement in xmlNode.ChildNodes)
                            {
                                if (!wordElement.Name.Equals(XmlResultWordTag))
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Unexpected tag found");
                                    error = true;
                                    continue;
                                }

                                if (wordElement.Attributes != null && wordElement.Attributes.Count > 0)
                                {
                                    try
                                    {
                                        long offset = long.Parse(wordElement.Attributes[XmlWordOffsetAttribute].Value);
                                        long length = long.Parse(wordElement.Attributes[XmlWordLengthAttribute].Value);
                                        string grapheme = wordElement.Attributes[XmlWordGraphemeAttribute].Value;
                                        DisplayAttributes wordDisplayAttributes =
                                            (DisplayAttributes)byte.Parse(
                                                wordElement.Attributes[XmlDisplayAttributeAttribute].Value,
                                                System.Globalization.NumberStyles.HexNumber);

                                        var resultWord = new SpeechResultWord
                                        {
                                            Grapheme = grapheme,
                                            AudioOffset = offset,
                                            AudioLength = length,
                                            DocumentSectionName = string.Empty,
                                            TextDisplayAttributes = wordDisplayAttributes
                                        };

                                        // The word is added to the list before its Text attribute
                                        // is read, so an exception on that read still leaves the
                                        // word in speechResultWordList.
                                        speechResultWordList.Add(resultWord);

                                        string text = wordElement.Attributes[XmlReplacementTextAttribute].Value;
                                        if (!string.Equals(text, grapheme, StringComparison.Ordinal))
                                        {
                                            // A spoken form that differs from the display text is
                                            // passed to the formatter as a combined token;
                                            // grapheme "two" with Text "2" gives "two.-.2".
                                            text = grapheme + ".-." + text;
                                        }
                                        words.Add(text);
                                    }
                                    catch (Exception ex)
                                    {
                                        PELVOVANContainer.CurrentLog.Error(@"Could not understand word", ex);
                                        error = true;
                                    }
                                }
                                else
                                {
                                    PELVOVANContainer.CurrentLog.Error(@"Unexpected tag found");
                                    error = true;
                                }
                            }

                            // The formatter returns the replacement list and sets recResultText.
                            // If no WordList element exists, both stay empty, and CreateResult
                            // then has an empty text to search.
                            replacementList = textFormatter.Format(words, out recResultText);
                        }
                        else if (xmlNode.Name.Equals(XmlResultReplacementsTag))
                        {
                            // no need to parse replacements since replacement text will be handled in splicer
                        }
                        else if (xmlNode.Name.Equals(XmlResultRuleTag))
                        {
                            PELVOVANSpeechPhraseRule rule = PELVOVANSpeechPhraseRule.ParseRule(xmlNode);
                            confidence = rule.SREngineConfidence;
                        }
                    }
                }
            }

            if (error)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(@"Incorrect XML document: {0}", resultXml));
            }

            return CreateResult(speechResultWordList, blockAlign, replacementList, recResultText, id, displayAttributes, confidence, resultXml);
        }

        /// <summary>
        /// Split the result into two sub results at the given character position.
        /// </summary>
        /// <param name="recognizedTextPosition">Split position.</param>
        /// <returns>Tuple of left and right halves of the split result.</returns>
        public Tuple<PELVOVANRecognitionResult, PELVOVANRecognitionResult> Split(RecognizedTextPosition recognizedTextPosition)
        {
            if (this._wordList == null || this._wordList.Count == 0)
            {
                PELVOVANContainer.CurrentLog.Error("Empty word list.");
                throw new Exception("Empty Word List");
            }

            // Position may equal the text length, which means splitting at the very end.
            if (recognizedTextPosition.Position < 0 || recognizedTextPosition.Position > this.RecognizedText.Length)
            {
                throw new ArgumentOutOfRangeException("Split position is out of bounds.");
            }

            int splitWordIndex = 0;
            // The loop stops at the first word whose end reaches the position; if none does, the
            // index runs past the last word.
            while (splitWordIndex < this._wordList.Count)
            {
                if ((this._wordList[splitWordIndex].CharacterPositionOffset + this._wordList[splitWordIndex].Grapheme.Length) >= recognizedTextPosition.Position)
                {
                    if ((recognizedTextPosition.Position - this._wordList[splitWordIndex].CharacterPositionOffset) <= this._wordList[splitWordIndex].Grapheme.Length / 2)
                    {
                        break;
                    }

                    ++splitWordIndex;
                    break;
                }

                ++splitWordIndex;
            }

            // nothing goes with the first part
            if (splitWordIndex == 0)
            {
                // This instance itself, not a copy, is returned as the right half, with null on
                // the left.
                return new Tuple<PELVOVANRecognitionResult, PELVOVANRecognitionResult>(null, this);
            }
            // nothing goes with the second part
            if (splitWordIndex == this._wordList.Count)
            {
                // This instance itself is returned as the left half, with null on the right.
                return new Tuple<PELVOVANRecognitionResult, PELVOVANRecognitionResult>(this, null);
            }

            // GetRange returns new lists that still reference the same word objects as _wordList.
            List<SpeechResultWord> leftWordList = this._wordList.GetRange(0, splitWordIndex);
            List<SpeechResultWord> rightWordList = this._wordList.GetRange(splitWordIndex, this._wordList.Count - splitWordIndex);

            // The right half is rebased so its first word sits at character 0 and audio 0 is the
            // end of the left half's last word. If the left half ends at 1600+800, every
            // right-word audio offset drops by 2400.
            int rightPartCharOffset = rightWordList.First().CharacterPositionOffset;
            long rightPartAudioOffset = leftWordList.Last().AudioOffset + leftWordList.Last().AudioLength;
            Guid rightPartId = Guid.NewGuid();

            // These in-place changes also alter the word objects still held in this instance's own
            // list.
            foreach (SpeechResultWord word in rightWordList)
            {
                word.CharacterPositionOffset -= rightPartCharOffset;
                word.AudioOffset -= rightPartAudioOffset;
            }

            // The left half's flags come from its last word, so its trailing spacing matches that
            // word's. ConsumeLeadingSpaces is cleared because only a word's own leading behaviour
            // belongs there.
            DisplayAttributes leftAttrib = leftWordList.Last().TextDisplayAttributes;
            // remove the ConsumeLeadingSpaces attribute
            leftAttrib &= ~DisplayAttributes.ConsumeLeadingSpaces;

            // The right half keeps the whole result's flags, including its trailing spacing and
            // ConsumeLeadingSpaces.
            DisplayAttributes rightAttrib = this.TextDisplayAttributes;

            PELVOVANRecognitionResult recResultLeft = new PELVOVANRecognitionResult(this.Id, RecognizedTextFromWordList(leftWordList).TrimEnd(' '), leftWordList, leftAttrib, this.Confidence);
            recResultLeft.AudioOffset = this.AudioOffset;

            PELVOVANRecognitionResult recResultRight = new PELVOVANRecognitionResult(rightPartId, RecognizedTextFromWordList(rightWordList).TrimEnd(' '), rightWordList, rightAttrib, this.Confidence);
            // The right half starts where the left half's last word ends, matching the audio
            // rebasing above.
            recResultRight.AudioOffset = recResultLeft.AudioOffset + recResultLeft.AudioLength;

            //list of Parents of all words in both objects are not valid any more, but that's handled in the RecognitionResult get method

            try
            {
                // A half that is empty or does not start at character 0 is logged and rethrown, so
                // no bad half is returned.
                recResultLeft.SanityCheck();
            }
            catch (Exception)
            {
                PELVOVANContainer.CurrentLog.Error("Attempt to split result in invalid position?");
                throw;
            }

            try
            {
                recResultRight.SanityCheck();
            }
            catch (Exception)
            {
                PELVOVANContainer.CurrentLog.Error("Created invalid result while splitting a recognition result");
                throw;
            }

            return new Tuple<PELVOVANRecognitionResult, PELVOVANRecognitionResult>(recResultLeft, recResultRight);
        }

        /// <summary>
        /// Deletes (removes) the selection and regenerates this.RecognizedText accordingly.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns>Audio range of words in the selection that were removed.</returns>
        public AudioRange Delete(RecognizedTextPosition start, RecognizedTextPosition length)
        {
            // The selection is mapped to whole words. A partly covered first word is kept if at
            // least a quarter of it lies before the selection, and a partly covered last word is
            // kept if at most three quarters of it is covered. The removed words' audio span is
            // returned, and later words are shifted back.
            if (this._wordList == null || this._wordList.Count == 0)
            {
                PELVOVANContainer.CurrentLog.Error("Empty word list.");
                throw new Exception("Empty Word List");
            }

            int rangeEnd = start.Position + length.Position;
            // The first word is the last one starting at or before the selection start, taken from
            // GetWordAtTextPosition.
            SpeechResultWord firstWordInSelection = GetWordAtTextPosition(start);

            // Newline words add no text, so they share a character offset with the word after
            // them. If such a newline comes earlier in the list, deletion starts from it so the
            // line break is removed too.
            SpeechResultWord wordContainingRangeEnd = this._wordList.Find(
                w =>
                    w.CharacterPositionOffset == firstWordInSelection.CharacterPositionOffset &&
                    "\n".Equals(w.Grapheme));
            
            if (wordContainingRangeEnd != null &&
                this._wordList.IndexOf(wordContainingRangeEnd) < this._wordList.IndexOf(firstWordInSelection))
            {
                firstWordInSelection = wordContainingRangeEnd;
            }

            // The last word in the selection is the last one starting before the selection end,
            // falling back to the first word.
            SpeechResultWord last = this._wordList.FindLast(w => w.CharacterPositionOffset < rangeEnd) ?? this._wordList[0];

            if (last == null)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Could not find end of selection for result Id {0}, selection range (end) = {1}", this.Id, rangeEnd));
                throw new PELVOVANInternalErrorException("Internal logic error.");
            }

            var start_idx = this._wordList.IndexOf(firstWordInSelection);
            var end_idx = this._wordList.IndexOf(last);
            int delta = start.Position - firstWordInSelection.CharacterPositionOffset;

            // With "hello", a quarter is 1.25. A start 1 character into the word still deletes it,
            // but a start 2 characters in keeps it. If the first and last words are the same,
            // nothing is removed.
            if (delta > 0 && delta >= firstWordInSelection.Grapheme.Length * 0.25)
            {
                if (end_idx == start_idx)
                {
                    // nothing selected -> no deletion
                    return new AudioRange(0, 0);
                }
                else
                {
                    start_idx += 1;
                }
            }
            // Nothing is left to delete after the last word, so an empty range at the end of the
            // audio is returned.
            if (start_idx >= this._wordList.Count)
            {
                return new AudioRange(this.AudioLength, 0);
            }

            // With "hello", three quarters is 3.75. A selection ending 3 characters into the word
            // keeps it, while one ending 4 characters in deletes it.
            delta = rangeEnd - last.CharacterPositionOffset;
            if (delta <= last.Grapheme.Length * 0.75)
            {
                if (end_idx == start_idx || end_idx == 0)
                {
                    // nothing selected -> no deletion
                    return new AudioRange(this.AudioLength, 0);
                }
                else
                {
                    end_idx -= 1;
                }
            }

            // Both flags are taken before removal, because the index checks are only meaningful
            // against the original list.
            bool isLeftPartDeleted = start_idx == 0;
            bool isRightPartDeleted = (end_idx == (this._wordList.Count - 1));

            // When every word is selected, the list and text are emptied and the full audio range
            // (0, AudioLength) is returned. That range is captured before Clear resets AudioLength
            // to 0.
            if (start_idx == 0 && isRightPartDeleted)
            {
                AudioRange refAudioRange = new AudioRange(0, this.AudioLength);

                string wasText = this.RecognizedText;

                this._wordList.Clear();
                this._rcgText = string.Empty;
                this.TextDisplayAttributes = DisplayAttributes.ZeroTrailingSpaces;

                PELVOVANContainer.CurrentLog.Debug(string.Format("Result text deleted. Audio offset {0}-{1} with text \"{2}\" was removed",
                        refAudioRange.Offset, (refAudioRange.Offset + refAudioRange.Length), wasText));

                return refAudioRange;
            }

            // The removed text keeps its trailing spaces, so its length covers the exact character
            // span that later words must move back by.
            var wordsToRemove = new List<SpeechResultWord>(this._wordList.GetRange(start_idx, end_idx - start_idx + 1));
            var removedText = RecognizedTextFromWordList(wordsToRemove);
            this._wordList.RemoveRange(start_idx, end_idx - start_idx + 1);

            long startOfAudio = -1;
            long sizeOfAudio = 0;

            if (wordsToRemove.Count > 0)
            {
                // The removed audio runs from the end of the preceding word, or 0, to the end of
                // the last removed word, so the gap before the removed words goes with them. If
                // the previous word ends at 4000 and the last removed word ends at 7000, the range
                // is (4000, 3000) and later words shift back 3000.
                startOfAudio = start_idx > 0 ? this._wordList[start_idx - 1].AudioOffset + this._wordList[start_idx - 1].AudioLength : 0;
                sizeOfAudio = wordsToRemove[wordsToRemove.Count - 1].AudioOffset + wordsToRemove[wordsToRemove.Count - 1].AudioLength - startOfAudio;

                for (int i = start_idx; i < this._wordList.Count; i++)
                {
                    this._wordList[i].AudioOffset -= sizeOfAudio;
                    this._wordList[i].CharacterPositionOffset -= removedText.Length;
                }
            }

            // The new first word's ConsumeLeadingSpaces bit replaces the result's own, so the
            // result joins its neighbour the way that word would.
            if (isLeftPartDeleted)
            {
                // transfer ConsumeLeadingSpaces to left most word
                DisplayAttributes leadingBlankCount = (this._wordList[0].TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces);
                this.TextDisplayAttributes &= ~DisplayAttributes.ConsumeLeadingSpaces;
                this.TextDisplayAttributes |= leadingBlankCount;
            }
            // The new last word's trailing flags become the result's, while the result keeps its
            // own ConsumeLeadingSpaces. The list cannot be empty here, because the whole-list case
            // already returned.
            if (isRightPartDeleted)
            {
                // transfer text display attributes, except ConsumeLeadingSpaces
                var leadingBlank = (this.TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces);
                var trailingSpaceAttric = (this._wordList.Last().TextDisplayAttributes & (~DisplayAttributes.ConsumeLeadingSpaces));
                this.TextDisplayAttributes = trailingSpaceAttric | leadingBlank;
            }

            // The stored text is replaced with plain text, so any original XML held in _rcgText is
            // dropped by a partial delete.
            this._rcgText = RecognizedTextFromWordList(this._wordList).TrimEnd(' ');

            // After rebasing, the first word must start at character 0; anything else is logged
            // and thrown as an internal error.
            if (this._wordList.Count > 0 && this._wordList[0].CharacterPositionOffset > 0)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Result's 1st word does not start at position 0. Result Id = {0}, 1st word offset = {1}", this.Id, this._wordList[0].CharacterPositionOffset));
                throw new PELVOVANInternalErrorException("Internal logic error.");
            }
            PELVOVANContainer.CurrentLog.Debug(string.Format("Text selection (position {0}-{1}, audio {2}-{3}) deleted. Removed text: \"{4}\"",
                    start.Position, (start.Position + length.Position), startOfAudio, (startOfAudio + sizeOfAudio), removedText));

            // The returned range is relative to the result's audio start; it is (-1, 0) only if no
            // words were removed.
            return new AudioRange(startOfAudio, sizeOfAudio);
        }

        /// <summary>Sets SectionName for the SpeechResultWords in this instance</summary>
        /// <param name="sectionName">
        /// The sectionName set on SpeechResultWords DocumentSectionName field.
        /// </param>
        public void SetResultDocumentSection(string sectionName)
        {
            // Going through the WordList property rebinds the words' Parent first if any is
            // missing.
            foreach (SpeechResultWord word in this.WordList)
            {
                word.DocumentSectionName = sectionName;
            }
        }

        public SpeechResultWord GetWordAtTextPosition(RecognizedTextPosition position)
        {
            string errorTxt;

            // Position may equal the text length; anything outside 0..length throws
            // ArgumentException.
            if (position.Position < 0 || position.Position > this.RecognizedText.Length)
            {
                throw new ArgumentException("Given position is out of bounds.");
            }

            // The word returned is the last one starting at or before the position. A position
            // inside trailing spaces maps to the word before them, and a newline word sharing an
            // offset loses to the later real word.
            var word = this._wordList.FindLast(c => c.CharacterPositionOffset <= position.Position);

            // Null happens only if the list is empty or its first word starts after the position.
            if (word == null)
            {
                errorTxt = this._wordList.Count > 0
                    ? $"Could not find word at audio position {Id}, search position = {position.Position}, wordlist starting char offset = {this._wordList[0].CharacterPositionOffset}"
                    : $"Could not find word, word list empty (offset none means wordlist empty)";
                PELVOVANContainer.CurrentLog.Error(errorTxt);
                throw new PELVOVANInternalErrorException("Internal logic error.");
            }

            return word;
        }

        /// <summary>
        /// Restores lost PELVOVANRecognitionResult attributes which were discarded when unit profile is cleared.
        /// </summary>
        public void RestoreWordListAttributes()
        {
            if (this._rcgText == null || this._wordList == null || this._wordList.Count == 0)
            {
                return;
            }
            if (this._rcgText.StartsWith("<?xml "))
            {
                // profile cleared?
                return;

            }
            if (!this._wordList.Exists(w => !w.IsTextDisplayAttributesValid))
            {
                return;
            }

            // here we restore as much information as we can, lost information is typically lost for a reason

            this._wordList[0].TextDisplayAttributes |= this.TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces;

            int previousIdx = 0;
            foreach (var w in this._wordList)
            {
                var existingWord = w as SpeechResultWord;
                var grapheme = existingWord.Grapheme;
                // Newline words are skipped, because they contribute no characters to the text
                // being scanned.
                if (grapheme.Equals("\n"))
                {
                    continue;
                }
                // Each search starts where the previous word and its spaces ended. For "a  b c",
                // "a" ends at 1 and two spaces follow, giving TwoTrailingSpaces and a restart at
                // 3. "b" ends at 4 and one space follows, giving OneTrailingSpace and a restart at
                // 5. "c" ends at 6, the end of the text.
                var idx = this._rcgText.IndexOf(grapheme, previousIdx, StringComparison.Ordinal) + grapheme.Length;
                if (this._rcgText.Length > idx && this._rcgText[idx] == ' ')
                {
                    if (this._rcgText.Length > idx + 1 && this._rcgText[idx + 1] == ' ')
                    {
                        existingWord.TextDisplayAttributes |= DisplayAttributes.TwoTrailingSpaces;
                        previousIdx = idx + 2;
                    }
                    else
                    {
                        existingWord.TextDisplayAttributes |= DisplayAttributes.OneTrailingSpace;
                        previousIdx = idx + 1;
                    }
                }
                else {previousIdx = idx;}
            }

            var lastWord = this._wordList.Last() as SpeechResultWord;
            // The result's trailing flags are copied onto the last word, without
            // ConsumeLeadingSpaces.
            lastWord.TextDisplayAttributes |= (this.TextDisplayAttributes & ~DisplayAttributes.ConsumeLeadingSpaces);

            // The rebuilt text is compared with the stored text. A difference only in surrounding
            // spaces is logged as a warning, and any other difference as an error; neither throws.
            var t = RecognizedTextFromWordList(this._wordList).TrimEnd(' ');
            if (!this._rcgText.Equals(t))
            {
                if (this._rcgText.Trim(' ').Equals(t))
                {
                    PELVOVANContainer.CurrentLog.Warn(String.Format("SpeechResultWords concatenation does not equal SpeechResult.RecognizedText (this is OK) {0}", this._rcgText));
                }
                else { PELVOVANContainer.CurrentLog.Error("RestoreWordListAttributes: SpeechResultWords concatenation does not equal SpeechResult.RecognizedText"); }
            }
        }

        #endregion

        #region Interal methods

        /// <summary>
        /// Restores spacing flags first. If no AudioOffset was ever set, it then takes one from the
        /// first word's ResultAudioOffset.
        /// </summary>
        internal void ProcessLegacyResult()
        {

            RestoreWordListAttributes();
            if (!this._isAudioOffsetValid && this._wordList != null && this._wordList.Count > 0)
            {
                // AudioOffset may not be present in legacy XMLs, generate one from wordlist, working default (if slowly)
                this.AudioOffset = this._wordList.First().ResultAudioOffset;
            }

        }

        /// <summary>
        /// Returns the original XML only while _rcgText still holds it, then replaces it with the
        /// rebuilt text, so a second call returns null. Plain-text results also return null.
        /// </summary>
        internal string GetOriginalXmlAndResetField()
        {
            if (this._rcgText.StartsWith("<?xml "))
            {
                var xml = this._rcgText;
                this._rcgText = RecognizedText; // Overwrite XML text with correct text
                return xml;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Snaps each word's audio range to blockAlign boundaries using nearest rounding. The words
        /// must be in order and must not overlap, or this throws. An empty list is left unchanged.
        /// </summary>
        private static void BlockAlignWordList(List<SpeechResultWord> wordList, int blockAlign)
        {
            // A single word is aligned on its own, because the pairwise loop needs at least two
            // words.
            if (wordList.Count == 1)
            {
                AudioRangeBlockAligned range = new AudioRangeBlockAligned(new PositionBase(wordList[0].AudioOffset), (ulong)wordList[0].AudioLength, blockAlign, AudioRangeBlockAligned.BlockAlignmentMode.Nearest);
                wordList[0].AudioOffset = (long)range.Start.Value;
                wordList[0].AudioLength = (long)range.Length;
            }
            else for (int i = 1; i < wordList.Count; ++i)
                {
                    // The current word may already carry the start set in the previous pass, and
                    // the length from the remaining-length rule further down, so each boundary is
                    // aligned once.
                    var curWord = wordList[i - 1];
                    var nextWord = wordList[i];
                    RangeBase curRange = new RangeBase(new PositionBase(curWord.AudioOffset), (ulong)curWord.AudioLength);
                    RangeBase nextRange = new RangeBase(new PositionBase(nextWord.AudioOffset), (ulong)nextWord.AudioLength);

                    // Input words that overlap or go backwards abort the whole result.
                    if (curRange.Intersection(nextRange) != null || nextRange.Start.CompareTo(curRange.Start) < 0)
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format("Original words overlap: 1: {0} o={1} l={2}, 2: {3} o={4} l={5}", curWord.Grapheme, curRange.Start.Value, curRange.Length, nextWord.Grapheme, nextRange.Start.Value, nextRange.Length));

                        throw new Exception("Original speech result words overlap, aborting.");
                    }

                    AudioRangeBlockAligned block1 = new AudioRangeBlockAligned(curRange.Start, curRange.Length, blockAlign, AudioRangeBlockAligned.BlockAlignmentMode.Nearest);
                    AudioRangeBlockAligned block2 = new AudioRangeBlockAligned(nextRange.Start, nextRange.Length, blockAlign, AudioRangeBlockAligned.BlockAlignmentMode.Nearest);

                    RangeBase intersection = block1.Intersection(block2);
                    if (intersection != null)
                    {
                        // Rounding two adjacent ranges to the nearest block can make them share at
                        // most one block; any other overlap length throws.
                        if (!intersection.Length.Equals((ulong)blockAlign))
                        {
                            PELVOVANContainer.CurrentLog.Error("Intersected unexpected overlap length");
                            throw new Exception("Intersected unexpected overlap length");
                        }
                        // When both words round to the same single block, the current word's block
                        // is shrunk to zero length and the next word keeps the block.
                        if (((long)block1.Length == blockAlign) && ((long)block2.Length == blockAlign))
                        {
                            // rare case where we have rounded 2 block aligns in a 1. Remove one of them
                            block1.Resize(0);
                            PELVOVANContainer.CurrentLog.Warn(string.Format("We have rounded of 2 block aligns into 1, while searching they may have been rounded into one. Removed next word of align: {0} len1: {1} len2: {2}  word: {3}", blockAlign, block1.Length, block2.Length, curWord.Grapheme));
                        }
                        else
                        {
                            // Otherwise one block is taken from the longer side, by default the
                            // current word's end. If both are longer than a block and the current
                            // block's end is closer to its original end than the next block's
                            // start is to its original start, the next word's start is trimmed
                            // instead.
                            bool trimFromFirstRange = block1.Length > (ulong)blockAlign;
                            // If both are too big double check which one is closest. Block 1 may be too big due to gap between the blocks
                            if (trimFromFirstRange && block2.Length > (ulong)blockAlign && (block1.End.Distance(curRange.End) < nextRange.Start.Distance(block2.Start)))
                            {
                                trimFromFirstRange = false;
                            }

                            if (trimFromFirstRange)
                            {
                                block1.TrimEnd((ulong)blockAlign);
                            }
                            else
                            {
                                block2.TrimStart((ulong)blockAlign);
                            }
                        }
                    }

                    curWord.AudioOffset = (long)block1.Start.Value;
                    curWord.AudioLength = (long)block1.Length;

                    // The next word takes its aligned start now, so the following pass treats it
                    // as the current word from that start.
                    nextWord.AudioOffset = (long)block2.Start.Value;

                    if (i < wordList.Count - 1)
                    {
                        // A middle word gets the length from its aligned start to its original
                        // end, so the next pass aligns its end against the word after it. Only the
                        // final word keeps its aligned block length.
                        nextWord.AudioLength = nextRange.End.Distance(block2.Start);
                    }
                    else
                    {
                        nextWord.AudioLength = (long)block2.Length;
                    }
                }
        }

        /// <summary>
        /// Block-aligns the raw words, merges replacement runs into single words, and finds each
        /// word's character offset in the recognized text. It then builds the result with the raw
        /// XML as its stored text. A failed sanity check is only logged here.
        /// </summary>
        private static PELVOVANRecognitionResult CreateResult(List<SpeechResultWord> wordList, int blockAlign, List<Replacement> replacements, string recognizedText, Guid resultId, byte dispAttrib, float confidence, string resultXml)
        {
            // 1. blockalign all words
            BlockAlignWordList(wordList, blockAlign);

            // 2. Create new result based on replacements
            int replacementOffset = 0;
            List<SpeechResultWord> parsedSpeechResult = new List<SpeechResultWord>();

            for (int i = 0; i < wordList.Count; i++)
            {
                SpeechResultWord word = wordList[i];
                string grapheme = word.Grapheme;
                long length = word.AudioLength;
                DisplayAttributes displayAttrib = word.TextDisplayAttributes;

                // Replacements are matched by the index of their first covered word in the
                // block-aligned list.
                var replacement = replacements.Find(c => (ulong)c.FirstElement == (ulong)i);

                if (replacement != null)
                {
                    grapheme = replacement.ReplacementText;
                    displayAttrib = replacement.TextDisplayAttributes;
                    // A run of several words becomes one word spanning from the first word's start
                    // to the last covered word's end, and the loop skips the covered words. Words
                    // "twenty" (0, 800) and "five" (800, 600) with a 2-word replacement "25" give
                    // one word at 0 with length 1400.
                    if (replacement.CountOfElements > 1)
                    {
                        int lastIdx = (int)(i + replacement.CountOfElements - 1);
                        var lastWord = wordList[lastIdx];
                        length = lastWord.AudioOffset + lastWord.AudioLength - word.AudioOffset;
                        i = lastIdx;
                    }
                }
                // The search starts after the previous word's grapheme, so repeated words map to
                // successive occurrences in order.
                int characterOffset = recognizedText.IndexOf(grapheme, replacementOffset, StringComparison.InvariantCulture);
                if (string.Equals(grapheme, PELVOVANContainer.ParagraphReplacementText, StringComparison.InvariantCulture))
                {
                    // One character at the match is swapped for a vertical tab, and the word's
                    // grapheme becomes that tab.
                    recognizedText = recognizedText
                        .Remove(characterOffset, 1)
                        .Insert(characterOffset, char.ToString('\v'));
                    grapheme = char.ToString('\v');
                }

                if (string.Equals(grapheme, PELVOVANContainer.NewlineReplacementText, StringComparison.InvariantCulture))
                {
                    // The recognized text contains \n instead of \r\n because we don't want it stored that way but we
                    // need to have \r\n \r insterad of \n when calculating offsets and creating speech results
                    recognizedText = recognizedText
                        .Remove(characterOffset, 2)
                        .Insert(characterOffset, char.ToString('\n'));
                    grapheme = char.ToString('\n');
                }

                SpeechResultWord workWord = new SpeechResultWord()
                {
                    AudioLength = length,
                    AudioOffset = word.AudioOffset,
                    CharacterPositionOffset = characterOffset,
                    DocumentSectionName = word.DocumentSectionName,
                    Grapheme = grapheme,
                    TextDisplayAttributes = displayAttrib,
                };
                parsedSpeechResult.Add(workWord);

                // The next search starts just past this grapheme, so later words cannot match
                // inside it.
                replacementOffset = workWord.CharacterPositionOffset + grapheme.Length;
            }

            var text = RecognizedTextFromWordList(parsedSpeechResult).TrimEnd(' ');
            // A mismatch between the rebuilt text and the recognized text is only logged; the
            // result is still created.
            if (!text.Equals(recognizedText))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Recognized text does not match word list text: \"{0}\"", recognizedText));
            }

            PELVOVANRecognitionResult result = new PELVOVANRecognitionResult(resultId, resultXml, parsedSpeechResult, (DisplayAttributes)dispAttrib, confidence);

            try
            {
                result.SanityCheck();
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error("PELVOVANRecognitionresult SanityCheckFailed", ex);
            }

            return result;
        }

        /// <summary>
        /// Concatenates graphemes and skips "\n" words. ConsumeLeadingSpaces strips spaces already
        /// at the end of the builder, but never the character at index 0. OneTrailingSpace then
        /// adds one space, or else TwoTrailingSpaces adds two. For "a" with OneTrailingSpace
        /// followed by "b" with ConsumeLeadingSpaces, the result is "ab".
        /// </summary>
        private static string RecognizedTextFromWordList(IEnumerable<SpeechResultWord> wordList)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var word in wordList)
            {
                if (word.Grapheme.Equals("\n"))
                {
                    continue;
                }
                if ((word.TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces) == DisplayAttributes.ConsumeLeadingSpaces)
                {
                    if (builder.Length > 0)
                    {
                        for (int i = builder.Length - 1; i > 0 && builder[i] == ' '; i--)
                        {
                            builder.Length -= 1;
                        }
                    }
                }
                builder.Append(word.Grapheme);
                if ((word.TextDisplayAttributes & DisplayAttributes.OneTrailingSpace) == DisplayAttributes.OneTrailingSpace)
                {
                    builder.Append(' ');
                }
                else if ((word.TextDisplayAttributes & DisplayAttributes.TwoTrailingSpaces) == DisplayAttributes.TwoTrailingSpaces)
                {
                    builder.Append("  ");
                }
            }

            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Checks the two invariants that Split and CreateResult rely on: at least one word, and
        /// the first word at character 0. It reads WordList, so missing parents are rebound first.
        /// </summary>
        private void SanityCheck()
        {
            if (this.WordList.Count == 0)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Empty word list in speech result \"{0}\"", this.Id));
                throw new PELVOVANInternalErrorException("Internal logic error.");
            }
            if (this.WordList[0].CharacterPositionOffset > 0)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Result's 1st word does not start at position 0. Result Id = {0}, 1st word offset = {1}", this.Id, this.WordList[0].CharacterPositionOffset));
                throw new PELVOVANInternalErrorException("Internal logic error.");
            }
        }
    }
}
