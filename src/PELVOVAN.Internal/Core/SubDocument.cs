/*
 * Wraps an InternalDocument holding the sections and ranges of one named part of a speech
 * document, and exposes its text, audio and editing operations, with some members restricted by
 * calling assembly. Most methods delegate straight to the internal document. The recognized-text
 * builders, GetCorrections and ApplyCorrectedText combine its iterators and edit calls with
 * spacing rules and a word diff. The parent SpeechDocumentCore is not persisted and supplies the
 * audio offset. Serialize and Deserialize write and read the name, the internal document, the
 * formatted data and the anchor data in that fixed order, with each byte array behind a presence
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.AudioStreams;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using IFormatter = System.Runtime.Serialization.IFormatter;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Neither runtime serialization nor the custom Serialize stores the parent link. An instance
    /// rebuilt by a formatter therefore has no parent, and AudioOffset is 0 until ParentSpeechDoc
    /// is set.
    /// </summary>
    [Serializable]
    internal sealed class SubDocument
    {
        /// <summary>
        /// The internal document is always created with a back reference to this instance. Only the
        /// parent differs between constructors.
        /// </summary>
        public SubDocument()
        {
            _anchorData = null;
            _formattedData = null;
            _internalDocument = new InternalDocument(this);
            ParentSpeechDoc = null;
        }

        public SubDocument(SpeechDocumentCore parent)
        {
            _anchorData = null;
            _formattedData = null;
            _internalDocument = new InternalDocument(this);
            ParentSpeechDoc = parent;
        }

        public SubDocument(SpeechDocumentCore parent, string name) : this(parent)
        {
            _name = name;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public InternalDocument InternalDocument
        {
            get
            {
                // Reading the internal document is limited to assemblies whose full name contains
                // "PELVOVAN.Services.Core"; any other caller gets an exception.
                CheckAssembly(Assembly.GetCallingAssembly());
                return _internalDocument;
            }
            // Guarded by the same assembly check as the getter. The assigned document's Parent is
            // repointed to this instance so that its back reference matches the owner.
            set
            {
                CheckAssembly(Assembly.GetCallingAssembly());
                _internalDocument = value;
                _internalDocument.Parent = this;
            }
        }

        /// <summary>
        /// Read from the internal document on every access, not cached.
        /// </summary>
        public string Text => _internalDocument.Text;

        /// <summary>
        /// Anyone can read FormattedData, but writes pass through CheckExternalAssemblies, which
        /// throws for callers that are not allowed.
        /// </summary>
        public byte[] FormattedData
        {
            get => _formattedData;
            set
            {
                CheckExternalAssemblies(Assembly.GetCallingAssembly());
                _formattedData = value;
            }
        }

        public byte[] AnchorData
        {
            get => _anchorData;
            set => _anchorData = value;
        }

        public long AudioLength => _internalDocument.AudioLength;

        public List<DocumentSection> Sections
        {
            get => _internalDocument.Sections;
            set => _internalDocument.Sections = value;
        }

        /// <summary>
        /// Without a parent the offset is 0; otherwise the parent computes it for this sub
        /// document.
        /// </summary>
        public long AudioOffset => ParentSpeechDoc?.GetSubDocumentAudioOffset(this) ?? 0L;

        /// <summary>
        /// Kept out of both XML and JavaScript serialization.
        /// </summary>
        [XmlIgnore]
        [ScriptIgnore]
        public DocumentInfo FormattedDataInfo { get; set; }


        [ScriptIgnore]
        internal SpeechDocumentCore ParentSpeechDoc
        {
            get => _parentSpeechDoc;
            set => _parentSpeechDoc = value;
        }

        public long GetSectionAudioOffset(DocumentSection s)
        {
            return _internalDocument.GetSectionAudioOffset(s);
        }

        public string GetCorrectedContinuousText()
        {
            return _internalDocument.GetCorrectedContinuousText();
        }

        public List<string> GetCorrectedTextElements()
        {
            return _internalDocument.GetCorrectedTextElements();
        }


        public IEnumerable GetSpeechResultIterator()
        {
            return _internalDocument.SpeechResultIterator();
        }

        public IEnumerable GetRangeIterator()
        {
            return _internalDocument.RangeIterator();
        }

        /// <summary>
        /// Joins the recognized text of every speech range in iteration order, applying each
        /// result's display attributes. ConsumeLeadingSpaces first strips trailing ' ' characters
        /// already in the buffer. The text is then appended, followed by one space for
        /// OneTrailingSpace and the SpaceCharacter constant for TwoTrailingSpaces, unless the
        /// trailing blank is suppressed. Example: "Hello" with OneTrailingSpace, then "." with
        /// ConsumeLeadingSpaces, gives "Hello.". Every item the iterator yields is cast to
        /// SpeechRange.
        /// </summary>
        public string GetRecognizedContinuousText()
        {
            var result = new StringBuilder();

            foreach (SpeechRange range in GetSpeechResultIterator())
            {
                if (
                    (range.RcgResult.TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces) ==
                    DisplayAttributes.ConsumeLeadingSpaces)
                {
                    // Only ' ' characters are removed. A trailing tab or newline stays in place.
                    while (result.Length > 0 && result[result.Length - 1] == ' ')
                    {
                        result.Remove(result.Length - 1, 1);
                    }
                }

                result.Append(range.RcgResult.RecognizedText);

                if (
                    (range.RcgResult.TextDisplayAttributes & DisplayAttributes.OneTrailingSpace) ==
                    DisplayAttributes.OneTrailingSpace
                    && !range.RcgResult.IsTrailingBlankSuppressed)
                {
                    result.Append(' ');
                }

                if (
                    (range.RcgResult.TextDisplayAttributes & DisplayAttributes.TwoTrailingSpaces) ==
                    DisplayAttributes.TwoTrailingSpaces
                    && !range.RcgResult.IsTrailingBlankSuppressed)
                {
                    result.Append(PELVOVANStringConstant.SpaceCharacter);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Applies the same spacing rules as the parameterless overload, but over the supplied
        /// ranges, and maps each range to the buffer length recorded before that range is
        /// processed. Passing the same range twice throws from Dictionary.Add.
        /// </summary>
        public Tuple<string, Dictionary<SpeechRange, int>> GetRecognizedContinuousText(IEnumerable<SpeechRange> ranges)
        {
            var result = new StringBuilder();
            var offsets = new Dictionary<SpeechRange, int>();
            int offset;

            foreach (SpeechRange range in ranges)
            {
                offset = result.Length;
                offsets.Add(range, offset);
                if (
                    (range.RcgResult.TextDisplayAttributes & DisplayAttributes.ConsumeLeadingSpaces) ==
                    DisplayAttributes.ConsumeLeadingSpaces)
                {
                    while (result.Length > 0 && result[result.Length - 1] == ' ')
                    {
                        result.Remove(result.Length - 1, 1);
                    }
                }

                result.Append(range.RcgResult.RecognizedText);

                if (
                    (range.RcgResult.TextDisplayAttributes & DisplayAttributes.OneTrailingSpace) ==
                    DisplayAttributes.OneTrailingSpace
                    && !range.RcgResult.IsTrailingBlankSuppressed)
                {
                    result.Append(' ');
                }

                if (
                    (range.RcgResult.TextDisplayAttributes & DisplayAttributes.TwoTrailingSpaces) ==
                    DisplayAttributes.TwoTrailingSpaces
                    && !range.RcgResult.IsTrailingBlankSuppressed)
                {
                    result.Append(PELVOVANStringConstant.SpaceCharacter);
                }
            }

            return new Tuple<string, Dictionary<SpeechRange, int>>(result.ToString(), offsets);
        }


        /// <summary>
        /// Walks the ranges of all sections while adding up text lengths. It collects every range
        /// whose end lies past start and stops after the first range whose end reaches start +
        /// length. Example with range lengths 5, 5 and 5, start 7 and length 4: the cumulative end
        /// 5 is skipped, 10 is added, and 15 is added and reaches 11, so the second and third
        /// ranges are returned. A start beyond the text returns an empty list.
        /// </summary>
        public List<Range> GetRangesOfTextRange(int start, int length)
        {
            var traversalLen = 0;
            var ranges = new List<Range>();
            foreach (var section in _internalDocument.Sections)
            {
                foreach (var range in section.Ranges)
                {
                    traversalLen += range.Text.Length;
                    if (traversalLen > start)
                    {
                        ranges.Add(range);
                    }

                    if (traversalLen >= start + length)
                    {
                        return ranges;
                    }
                }
            }

            return ranges;
        }

        /// <summary>
        /// Returns one entry per speech range, holding the raw recognized text without any spacing.
        /// </summary>
        public List<string> GetRecognizedTextElements()
        {
            var rcgText = new List<string>();
            foreach (SpeechRange sr in GetSpeechResultIterator())
            {
                rcgText.Add(sr.RcgResult.RecognizedText);
            }


            return rcgText;
        }

        /// <summary>
        /// Pairs each speech range's recognized text with the corrected element at the same index
        /// and throws when the counts differ. Zip is deferred, so CorrectedRecognition.Create runs
        /// only when the result is enumerated.
        /// </summary>
        public IEnumerable<CorrectedRecognition> GetCorrections()
        {
            List<string> correctedRangeTexts = GetCorrectedTextElements();
            List<string> recognizedRangeTexts = GetRecognizedTextElements();

            if (correctedRangeTexts.Count != recognizedRangeTexts.Count)
            {
                throw new PELVOVANSpeechDocumentInternalException(
                    string.Format(
                        PELVOVANStringConstant.CorrectionZipCountMismatch,
                        correctedRangeTexts.Count,
                        recognizedRangeTexts.Count));
            }

            var result = recognizedRangeTexts.Zip(
                correctedRangeTexts,
                (recStr, origStr) => CorrectedRecognition.Create(recStr, origStr));

            return result;
        }

        /// <summary>
        /// Stamps the result with this sub document's name before inserting it. Both the return
        /// value and posInc come from the internal document.
        /// </summary>
        public long AddRecognitionResult(int pos, PELVOVANRecognitionResult rr, string precedingText, out int posInc)
        {
            rr.SetResultDocumentSection(Name);
            var result = _internalDocument.InsertRecognitionResult(pos, rr, precedingText, out posInc);

            return result;
        }

        public void AddTextBlock(int pos, string text)
        {
            _internalDocument.InsertTextBlock(pos, text);
        }

        public void AddCorrectedText(int pos, string str)
        {
            _internalDocument.InsertText(pos, str);
        }

        /// <summary>
        /// Runs a word-based diff of the current Text against corrText and applies the edits in
        /// list order. Positions are passed on as the diff produced them; no correction for earlier
        /// edits is made here. Returns true when any edit element is neither the image placeholder
        /// nor the newline constant, so an empty edit list, or one made only of those elements,
        /// returns false.
        /// </summary>
        public bool ApplyCorrectedText(string corrText)
        {
            List<EditListItem> deltaList = Diff.TextDiffWordBased2(Text, corrText);

            for (var idx = 0; idx < deltaList.Count; idx++)
            {
                int i = idx + 1;
                // A deletion and an insertion next to each other in the list at the same position
                // become one replacement, whichever of the two comes first. The length of the
                // deleted element is replaced by the inserted text.
                if (
                    i < deltaList.Count
                    && deltaList[idx].EditType != deltaList[i].EditType
                    && deltaList[idx].Position == deltaList[i].Position)
                {
                    if (deltaList[idx].EditType == EditListItem.EditTypes.Deletion)
                    {
                        ReplaceRangeText(
                            deltaList[idx].Position,
                            ((string)deltaList[idx].EditedElement).Length,
                            (string)deltaList[i].EditedElement);
                    }
                    else
                    {
                        ReplaceRangeText(
                            deltaList[i].Position,
                            ((string)deltaList[i].EditedElement).Length,
                            (string)deltaList[idx].EditedElement);
                    }

                    // The loop's own increment then moves past the partner. For example, a
                    // deletion and an insertion at position 3 held at indexes 0 and 1 produce one
                    // ReplaceRangeText call, and the next index handled is 2.
                    idx = i;
                }
                else
                {
                    EditListItem e = deltaList[idx];
                    if (e.EditType == EditListItem.EditTypes.Deletion)
                    {
                        DeleteRangeText(e.Position, ((string)e.EditedElement).Length);
                    }
                    else if (e.EditType == EditListItem.EditTypes.Insertion)
                    {
                        AddCorrectedText(e.Position, (string)e.EditedElement);
                    }
                }
            }

            var foundSubstituconst = deltaList.Exists(c =>
                c.EditedElement.ToString() != PELVOVANStringConstant.Image_Placeholder
                && c.EditedElement.ToString() != PELVOVANStringConstant.NewLine);

            return foundSubstituconst;
        }

        /// <summary>
        /// Deletes text only. The false flag, unlike DeleteRangeWithSound, asks the internal
        /// document not to handle audio.
        /// </summary>
        public void DeleteRangeText(int position, int length)
        {
            _internalDocument.Delete(position, length, false);
            foreach (object rangeobj in _internalDocument.SpeechResultIterator())
            {
                var range = (SpeechRange)rangeobj;
            }
        }

        /// <summary>
        /// Always passes false for substituteExisting.
        /// </summary>
        public void ReplaceRangeText(int position, int length, string text)
        {
            var substituteExisting = false;
            _internalDocument.ReplaceText(position, length, text, substituteExisting);
        }

        /// <summary>
        /// Same deletion as DeleteRangeText but with the flag set to true, returning the pair of
        /// values that InternalDocument.Delete produces.
        /// </summary>
        public Tuple<long, long> DeleteRangeWithSound(int position, int length)
        {
            Tuple<long, long> sounds = _internalDocument.Delete(position, length, true);

            return sounds;
        }

        /// <summary>
        /// Lists every range in iteration order together with its text. Speech ranges carry their
        /// recognition result id; all other ranges get Guid.Empty.
        /// </summary>
        public List<Tuple<Guid, string>> GetRangesWithId()
        {
            var result = new List<Tuple<Guid, string>>();
            foreach (Range r in _internalDocument.RangeIterator())
            {
                var id = r is SpeechRange s ? s.RcgResult.Id : Guid.Empty;
                var rng = new Tuple<Guid, string>(id, r.Text);
                result.Add(rng);
            }

            return result;
        }

        /// <summary>
        /// Validates that the calling assembly has access to this document's internal document.
        /// </summary>
        /// <param name="callingAssembly">The assembly to validate.</param>
        private void CheckAssembly(Assembly callingAssembly)
        {
            var callingAssemblyName = callingAssembly.FullName;
            var thisAssemblyName = Assembly.GetExecutingAssembly().FullName;
            // This is a case-sensitive substring test on the full assembly name. Unlike
            // CheckExternalAssemblies, this check gives the executing assembly itself no
            // exemption.
            var foundPelvovanService = callingAssemblyName.Contains("PELVOVAN.Services.Core");

            if (!foundPelvovanService)
            {
                var errMessage = string.Format(PELVOVANStringConstant.Assembly_Not_Allowed_Message, PELVOVANComponentConstants.CoreComponentName, callingAssemblyName, thisAssemblyName);
                PELVOVANContainer.CurrentLog.Error(errMessage);
                throw new PELVOVANInternalErrorException(errMessage);
            }
        }

        /// <summary>
        /// Accepts the executing assembly itself. It also accepts a caller whose simple name (the
        /// part before the first comma) equals, ignoring case, the name part of an
        /// InternalsVisibleTo entry on this assembly. For example, an entry "Foo.Tests,
        /// PublicKey=..." admits "Foo.Tests, Version=...". Any other caller is logged and rejected
        /// with PELVOVANInternalErrorException.
        /// </summary>
        private void CheckExternalAssemblies(Assembly callingAssembly)
        {
            var callingAssemblyName = callingAssembly.FullName;
            var thisAssemblyName = typeof(SubDocument).Assembly;
            var thisAssemblyNameFullName = Assembly.GetExecutingAssembly().FullName;
            var allowedassemblies = thisAssemblyName.GetCustomAttributes(typeof(InternalsVisibleToAttribute), false);
            var foundAssembly = false;
            if (allowedassemblies.Length > 0)
            {
                // Any calling assembly whose name contains "PELVOVAN.IVR" is accepted, but only
                // when this assembly declares at least one InternalsVisibleTo attribute.
                foundAssembly = callingAssemblyName.Contains("PELVOVAN.IVR")
                    ? true
                    : allowedassemblies.OfType<InternalsVisibleToAttribute>()
                        .Any(x => string.Equals(x.AssemblyName.Split(',')[0].Trim(), callingAssemblyName.Split(',')[0], StringComparison.OrdinalIgnoreCase));
            }

            if (callingAssembly != Assembly.GetExecutingAssembly() && !foundAssembly)
            {
                var errMessage = string.Format(PELVOVANStringConstant.Assembly_Not_Allowed_Message, PELVOVANComponentConstants.CoreComponentName, callingAssemblyName, thisAssemblyNameFullName);
                PELVOVANContainer.CurrentLog.Error(errMessage);
                throw new PELVOVANInternalErrorException(errMessage);
            }
        }

        /// <summary>
        /// Write order: name, internal document, formatted-data flag with optional array,
        /// anchor-data flag with optional array. Deserialize reads in exactly this order. Parent is
        /// reset first so that the internal document's back reference points at this instance while
        /// it writes.
        /// </summary>
        public void Serialize(IFormatter formatter, Stream stream)
        {
            formatter.Serialize(stream, _name);
            _internalDocument.Parent = this;
            _internalDocument.Serialize(formatter, stream);

            // A null array is written as a false flag with no payload, and Deserialize restores it
            // as null.
            var hasFormattedData = !(_formattedData == null);
            formatter.Serialize(stream, hasFormattedData);
            if (hasFormattedData)
            {
                formatter.Serialize(stream, _formattedData);
            }

            var hasAnchorData = !(_anchorData == null);
            formatter.Serialize(stream, hasAnchorData);
            if (hasAnchorData)
            {
                formatter.Serialize(stream, _anchorData);
            }
        }

        /// <summary>
        /// Reads into the existing internal document instead of creating a new one. The stream must
        /// have been produced by Serialize, because the values are read back by position and cast
        /// directly.
        /// </summary>
        public void Deserialize(IFormatter formatter, Stream stream)
        {
            _name = (string)formatter.Deserialize(stream);
            _internalDocument.Parent = this;
            _internalDocument.Deserialize(formatter, stream);

            var hasFormattedData = (bool)formatter.Deserialize(stream);
            if (hasFormattedData)
            {
                _formattedData = (byte[])formatter.Deserialize(stream);
            }
            else
            {
                _formattedData = null;
            }

            var hasAnchorData = (bool)formatter.Deserialize(stream);
            if (hasAnchorData)
            {
                _anchorData = (byte[])formatter.Deserialize(stream);
            }
            else
            {
                _anchorData = null;
            }
        }

        /// <summary>
        /// Only the internal document is cleared. The name, formatted data and anchor data are
        /// kept.
        /// </summary>
        public void Clear()
        {
            _internalDocument.Clear();
        }

        public long GetAudioOffsetAtTextPosition(int position, PositionMatchingModes positionMatchingMode)
        {
            var offset = _internalDocument.GetAudioOffsetAtTextPosition(position, positionMatchingMode);
            return offset;
        }

        public SpeechRange GetSpeechRangeWithId(Guid id)
        {
            return _internalDocument.GetSpeechRangeWithId(id);
        }

        /// <summary>
        /// Only tests for null; the document's contents are not checked.
        /// </summary>
        public bool InternalDocumentIsValid()
        {
            if (_internalDocument == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Optional payloads where null means absent. Serialize writes each as a presence flag
        /// followed, when present, by the array.
        /// </summary>
        private byte[] _formattedData;
        private byte[] _anchorData;
        private InternalDocument _internalDocument;
        private string _name;

        [NonSerialized]
        private SpeechDocumentCore _parentSpeechDoc;
    }
}
