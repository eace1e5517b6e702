/*
 * Turns a speech document into an XML tree, reads values back out of that tree, and compares two
 * such trees into a text or HTML-style difference report. The constructors deserialize or take a
 * SpeechDocumentCore and build the tree in a fixed order. SpeechDocPublicInfoToXmlDocument first
 * creates the root with History and Header. AddCorrectionDetails then inserts the descriptive and
 * per-section containers ahead of History and appends the interference summary, and the
 * constructor appends the word list last. The read-only properties and DocumentSections find nodes
 * with GetElementsByTagName(...).Item(0), so they depend on that document order. PrintDifferences
 * and PrintCorrections use DocumentSections and IsSearchDifferent to write reports and return
 * difference flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.Exceptions;

namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// Wraps a single XmlDocument. Every property re-queries that document on each access rather
    /// than caching values, so a later Load is reflected immediately in all getters.
    /// </summary>
    internal class XmlSpeechDoc
    {
        /// <summary>
        /// Stays null after the parameterless constructor until Load is called. Save checks for
        /// that null, but the getters do not, so Load must come first.
        /// </summary>
        private XmlDocument xmlContent;

        /// <summary>
        /// Leaves the tree empty. Intended to be followed by Load(filePath) before any property,
        /// report or Save call.
        /// </summary>
        public XmlSpeechDoc()
        {
        }

        /// <summary>
        /// Adopts the given document as is, with no copy and no shape checks. Lookups by tag name
        /// then depend on whatever element order that document has.
        /// </summary>
        public XmlSpeechDoc(XmlDocument doc)
        {
            xmlContent = doc;
        }

        /// <summary>
        /// Builds the whole tree from serialized bytes. The data is deserialized first, the header,
        /// history and sections are converted, and only then is the ResultWordList element added as
        /// the last child of the root.
        /// </summary>
        public XmlSpeechDoc(byte[] speechDocumentData, string pathSource)
        {
            var speechDocument = new SpeechDocumentCore();
            speechDocument.Deserialize(speechDocumentData);
            xmlContent = SpeechDocToXmlDoc(speechDocument, pathSource);
            var xmlWordList = ConvertSpeechResultWordListToChildXmlElement(speechDocument.WordListWithTimeStamps, xmlContent);
            // DocumentElement is the SpeechRecognitionInformation root created in
            // SpeechDocPublicInfoToXmlDocument, so the word list ends up after the History, Header
            // and XmlInterferenceInformation children.
            if (xmlContent.DocumentElement != null)
            {
                xmlContent.DocumentElement.AppendChild(xmlWordList);
            }
        }

        /// <summary>
        /// Same build as the byte-array constructor but from an already deserialized document.
        /// ChildNodes[0] is the root here because SpeechDocPublicInfoToXmlDocument appends that
        /// element as the document's only child.
        /// </summary>
        public XmlSpeechDoc(SpeechDocumentCore speechDocument, string pathSource)
        {
            xmlContent = SpeechDocToXmlDoc(speechDocument, pathSource);
            var xmlWordList = ConvertSpeechResultWordListToChildXmlElement(speechDocument.WordListWithTimeStamps, xmlContent);
            xmlContent.ChildNodes[0].AppendChild(xmlWordList);
        }

        /// <summary>
        /// Gives the audio length in milliseconds and returns -1 when the element is missing or
        /// empty. PrintDifferences relies on that -1 to skip the sound length check for the
        /// isolated document.
        /// </summary>
        public int SoundLength
        {
            get
            {
                // AddCorrectionDetails writes exactly one top-level SoundLength element, and
                // History holds no element of that name, so the first match is the document-level
                // value.
                XmlNodeList soundLengths = xmlContent.GetElementsByTagName("SoundLength");
                if (soundLengths.Count > 0)
                {
                    XmlNode firstNode = soundLengths.Item(0);
                    if (firstNode != null)
                    {
                        string soundLengthString = firstNode.InnerText;
                        if (!string.IsNullOrEmpty(soundLengthString))
                        {
                            // The value is written using TotalMilliseconds with the invariant
                            // culture. A fractional value is truncated to whole milliseconds.
                            return (int)double.Parse(soundLengthString, CultureInfo.InvariantCulture);
                        }
                    }
                }

                // For example, a document loaded from a file without SoundLength, or with an empty
                // one, gives -1 rather than 0.
                return -1;
            }
        }

        /// <summary>
        /// Returns the EditDistance of the history entry with the latest StartDate, or -1 when
        /// there is no History element or no dated entry.
        /// </summary>
        public int EditDistance
        {
            get
            {
                int editDistance = -1;
                // SelectNodes below is relative to this node, so only direct
                // ModificationHistoryEditInfo children of the first History element are examined.
                XmlNode history = xmlContent.GetElementsByTagName("History").Item(0);
                if (history != null)
                {
                    // ConvertModificationHistoryToXmlElement writes EditDistance as a text child
                    // of each ModificationHistoryEditInfo entry.
                    XmlNodeList cdataContainers = history.SelectNodes("ModificationHistoryEditInfo/EditDistance");
                    if (cdataContainers != null)
                    {
                        // Starts at the minimum date so the first parsable StartDate always wins
                        // the first comparison.
                        DateTime maxTotalTime = DateTime.MinValue;
                        foreach (XmlNode cdataNode in cdataContainers)
                        {
                            XmlNode parentNode = cdataNode.ParentNode;
                            if (parentNode != null && parentNode.Attributes != null)
                            {
                                // StartDate is written with the "u" format in
                                // ConvertModificationHistoryToXmlElement. Entries without the
                                // attribute are ignored, not treated as errors.
                                XmlAttribute lastModDateAttribute = parentNode.Attributes["StartDate"];
                                if (lastModDateAttribute != null)
                                {
                                    DateTime ltt;
                                    try
                                    {
                                        // Parsing is tried with the current culture first. If that
                                        // throws, it is tried again with the nl-BE culture.
                                        ltt = DateTime.Parse(lastModDateAttribute.Value);
                                    }
                                    catch (Exception)
                                    {
                                        try
                                        {
                                            ltt = DateTime.Parse(lastModDateAttribute.Value, new CultureInfo("nl-BE", false));
                                        }
                                        catch (Exception)
                                        {
                                            // A date that neither culture can parse aborts the
                                            // whole search and returns -1, even if an earlier
                                            // entry already produced a value.
                                            return -1;
                                        }
                                    }

                                    // The comparison is strict, so among entries with equal
                                    // StartDate the first in document order keeps its value. For
                                    // example, with StartDates T1 < T2 and EditDistance 3 then 7,
                                    // the result is 7.
                                    if (ltt > maxTotalTime)
                                    {
                                        maxTotalTime = ltt;
                                        editDistance = int.Parse(cdataNode.InnerText);
                                    }
                                }
                            }
                        }
                    }
                }

                return editDistance;
            }
        }

        /// <summary>
        /// Reads the top-level Author element, which holds the current history entry's author.
        /// History entries use AuthorName, so the name does not collide.
        /// </summary>
        public string AuthorName
        {
            get
            {
                XmlNode author = xmlContent.GetElementsByTagName("Author").Item(0);
                if (author == null)
                {
                    return string.Empty;
                }

                return author.InnerText;
            }
        }

        public string DocumentName
        {
            get
            {
                XmlNode name = xmlContent.GetElementsByTagName("DocumentName").Item(0);
                if (name == null)
                {
                    return string.Empty;
                }

                return name.InnerText;
            }
        }

        /// <summary>
        /// A DocumentId element whose text is not a valid Guid makes the Guid constructor throw
        /// FormatException. Only a missing element yields Guid.Empty.
        /// </summary>
        public Guid DocumentId
        {
            get
            {
                XmlNode id = xmlContent.GetElementsByTagName("DocumentId").Item(0);
                if (id != null)
                {
                    string sid = id.InnerText;
                    return new Guid(sid);
                }

                return Guid.Empty;
            }
        }

        /// <summary>
        /// The top-level Topic element comes before History in document order, so Item(0) finds it
        /// before any Topic inside a ModificationHistoryEditInfo entry.
        /// </summary>
        public string TopicName
        {
            get
            {
                XmlNode topic = xmlContent.GetElementsByTagName("Topic").Item(0);
                if (topic == null)
                {
                    return string.Empty;
                }

                return topic.InnerText;
            }
        }

        public string Version
        {
            get
            {
                XmlNode version = xmlContent.GetElementsByTagName("Version").Item(0);
                if (version != null)
                {
                    return version.InnerText;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first History element or null. Callers get the live node, so changes to it
        /// alter xmlContent.
        /// </summary>
        public XmlNode History => xmlContent.GetElementsByTagName("History").Item(0);

        public XmlNode WordList => xmlContent.GetElementsByTagName("ResultWordList").Item(0);

        /// <summary>
        /// Rebuilds a fresh list on every access, one item per child of SubDocuments. For each
        /// child, it gathers same-named data from Headers, Recognized and SubdocumentActions. A
        /// section missing from those containers gets empty lists and null recognized text.
        /// </summary>
        public List<XmlSpeechDocSection> DocumentSections
        {
            get
            {
                var sections = new List<XmlSpeechDocSection>();
                XmlNodeList headers = xmlContent.GetElementsByTagName("Headers");
                var headersElement = headers.Item(0) as XmlElement;
                // Recognized is also used for children of TextRange under SubdocumentActions. The
                // top-level container is inserted earlier in the document, so Item(0) returns the
                // container, not a TextRange child.
                XmlNodeList recognized = xmlContent.GetElementsByTagName("Recognized");
                var recognizedElement = recognized.Item(0) as XmlElement;
                XmlNodeList originalSectionContent = xmlContent.GetElementsByTagName("SubDocuments");
                var originalSectionContentElement = originalSectionContent.Item(0) as XmlElement;
                XmlNodeList subdocumentActions = xmlContent.GetElementsByTagName("SubdocumentActions");
                var subdocumentActionsElement = subdocumentActions.Item(0) as XmlElement;

                // Without a SubDocuments element the result is an empty list, which makes
                // PrintDifferences and PrintCorrections write only their report headers.
                if (originalSectionContentElement != null)
                {
                    foreach (XmlNode section in originalSectionContentElement)
                    {
                        var substitutionSteps = new List<string>();
                        var dropSteps = new List<string>();

                        if (subdocumentActionsElement != null)
                        {
                            // Sections are matched to their action entries by element name. This
                            // works because AddCorrectionDetails uses subdocument.Name as the
                            // element name in every container.
                            XmlNodeList substitution = subdocumentActionsElement.GetElementsByTagName(section.Name);
                            var substitutionElement = substitution.Item(0) as XmlElement;
                            if (substitutionElement != null)
                            {
                                // Collects the Corrected text of each TextRange in document order.
                                // These become the corrected text elements compared pairwise when
                                // edit-info details are requested.
                                XmlNodeList substitutionStepsXml = substitutionElement.GetElementsByTagName("Corrected");

                                if (substitutionStepsXml.Count > 0)
                                {
                                    foreach (XmlNode step in substitutionStepsXml)
                                    {
                                        substitutionSteps.Add(step.InnerText);
                                    }
                                }

                                // Collects the text of every non-speech range, which
                                // AddCorrectionDetails writes as Substitution elements, in
                                // document order.
                                XmlNodeList dropStepsXml = substitutionElement.GetElementsByTagName("Substitution");

                                if (dropStepsXml.Count > 0)
                                {
                                    foreach (XmlNode step in dropStepsXml)
                                    {
                                        dropSteps.Add(step.InnerText);
                                    }
                                }
                            }
                        }

                        var recognizedElements = new List<string>();

                        if (headersElement != null)
                        {
                            // Each child of the matching Headers entry is a ResultAlternate, so
                            // recognizedElements holds one recognized text per speech result.
                            XmlNodeList headerElements = headersElement.GetElementsByTagName(section.Name);
                            if (headerElements.Count > 0)
                            {
                                foreach (XmlNode headerSlice in headerElements[0].ChildNodes)
                                {
                                    recognizedElements.Add(headerSlice.InnerText);
                                }
                            }
                        }

                        // Stays null when there is no Recognized container or no element for this
                        // section name. PrintDifferences throws on that null for the isolated
                        // document.
                        string recognizedContinuousText = null;

                        if (recognizedElement != null)
                        {
                            XmlNodeList recognizedText = recognizedElement.GetElementsByTagName(section.Name);
                            XmlNode recognizedField = recognizedText.Item(0);

                            if (recognizedField != null)
                            {
                                recognizedContinuousText = recognizedField.InnerText;
                            }
                        }

                        // This is the subdocument text as written by AddCorrectionDetails, already
                        // passed through ReplaceSpecialChar.
                        string originalContinuousText = section.InnerText;

                        var sectionItem = new XmlSpeechDocSection(section.Name, originalContinuousText, recognizedContinuousText, recognizedElements, substitutionSteps, dropSteps);
                        sections.Add(sectionItem);
                    }
                }

                return sections;
            }
        }

        public XmlDocument XmlContent => xmlContent;

        /// <summary>
        /// Creates a new document whose root carries the subdocument count. History is appended
        /// before Header, so History becomes the first child that AddCorrectionDetails inserts in
        /// front of.
        /// </summary>
        public static XmlDocument SpeechDocPublicInfoToXmlDocument(SpeechDocumentCore document)
        {
            var xdoc = new XmlDocument();
            XmlElement xmlDoc = xdoc.CreateElement("SpeechRecognitionInformation");
            xmlDoc.AppendAttribute("NumberOfSubDocuments", document.SubDocuments.Count);
            xdoc.AppendChild(xmlDoc);
            XmlElement xmlHeader = ConvertSpeechDocumentHeaderToXmlElement(document.Header, xdoc);
            XmlElement xmlHistory = ConvertModificationHistoryToXmlElement(document.Header.ModificationHistory, xdoc);
           
            xmlDoc.AppendChild(xmlHistory);
            xmlDoc.AppendChild(xmlHeader);
            return xdoc;
        }
       
       
        /// <summary>
        /// Creates one SubDocument element per subdocument, each with an OriginalText child. The
        /// elements belong to a local XmlDocument and are not attached to it, so another document
        /// must import them before appending.
        /// </summary>
        public static List<XmlElement> SpeechDocSubdocumentsInfoToXmlDocument(SpeechDocumentCore speechDocument)
        {
            List<XmlElement> xmlSubdocumentList = new List<XmlElement>();
            XmlDocument doc = new XmlDocument();
            foreach (var el in speechDocument.SubDocuments)
            {
                XmlElement xmlSubdocument = doc.CreateElement("SubDocument");
                xmlSubdocument.AppendTextElement("OriginalText", el.Text);
                xmlSubdocumentList.Add(xmlSubdocument);
            }
            return xmlSubdocumentList;
        }
        
        /// <summary>
        /// Replaces the current tree entirely. XmlDocument.Load throws on a missing file or
        /// malformed XML, in which case xmlContent holds the new empty document.
        /// </summary>
        public void Load(string filePath)
        {
            xmlContent = new XmlDocument();
            xmlContent.Load(filePath);
        }

        /// <summary>
        /// Does nothing when no tree has been built or loaded. Otherwise it logs the target path
        /// and overwrites the file.
        /// </summary>
        public void Save(string filePath)
        {
            if (xmlContent == null)
            {
                return;
            }

            PELVOVANContainer.CurrentLog.Info("Saving Speech Document into " + filePath);
            xmlContent.Save(filePath);
        }

        /// <summary>
        /// Compares the isolated document against this one, taken as the baseline, and writes a
        /// report to reportOutputPath. It returns the OR of flags for each kind of difference that
        /// exceeded its limit and updates the comparison metrics and failureReason through the ref
        /// parameters. With hasEditInfoDetails it compares element by element, otherwise whole
        /// continuous texts.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "No way to break it down into smaller routines incrementing the same value")]
        public XmlSpeechDocElements PrintDifferences(XmlSpeechDoc isolatedSpeechDoc, string reportOutputPath, ref SpeechDocComparison comparison, ref string failureReason, bool hasEditInfoDetails = false)
        {
            // Flags are OR-ed in as checks fail. For example, a sound length and a recognition
            // failure together give SoundLength | Recognition = 0x0001 | 0x0004 = 0x0005.
            var differences = XmlSpeechDocElements.None;

            // StreamWriter creates or overwrites the file. The using block flushes and closes it
            // even when one of the count-mismatch exceptions below is thrown.
            using (var reportTextWriter = new StreamWriter(reportOutputPath))
            {
                reportTextWriter.WriteLine("Speech Documents Differences Report");
                reportTextWriter.WriteLine("===================================");
                reportTextWriter.WriteLine("None");

                reportTextWriter.WriteLine($"Comparison between {DocumentName} and {isolatedSpeechDoc.DocumentName}");

                // Computed even when one length is -1. For example, 10500 and 10000 give 500,
                // which with an allowance of 300 sets the SoundLength flag.
                comparison.SoundLengthDifference = Math.Abs(isolatedSpeechDoc.SoundLength - SoundLength);

                // A missing sound length in the isolated document (-1) disables this check. The
                // failure reason is assigned here, replacing any previous text, while later checks
                // append to it.
                if (isolatedSpeechDoc.SoundLength >= 0 && comparison.SoundLengthDifference > comparison.AllowedSoundLengthDifference)
                {
                    string soundLengthDifferenceMessage = $"The allowed sound lenght difference ({comparison.AllowedSoundLengthDifference} ms.) is bigger then the actual difference: current {isolatedSpeechDoc.SoundLength} ms. - baseline {SoundLength} ms. = {comparison.SoundLengthDifference} ms.";
                    reportTextWriter.WriteLine(soundLengthDifferenceMessage);
                    failureReason = string.Format("Sound length difference ({0} ms.) is higher than allowed.", comparison.SoundLengthDifference);
                    differences |= XmlSpeechDocElements.SoundLength;
                }

                // Loop through all sections
                foreach (XmlSpeechDocSection xmlContentSection in isolatedSpeechDoc.DocumentSections)
                {
                    XmlSpeechDocSection compareSection = null;

                    // With several sections in the isolated document, sections are paired by name.
                    // With exactly one, it is paired with this document's first section whatever
                    // its name, so single-section documents compare even after a rename.
                    if (isolatedSpeechDoc.DocumentSections.Count > 1)
                    {
                        compareSection = DocumentSections.Find(x => x.Name == xmlContentSection.Name);
                    }
                    else if (DocumentSections.Count > 0)
                    {
                        compareSection = DocumentSections[0];
                    }

                    // An unmatched section sets the SubdocumentName flag and overwrites
                    // failureReason. No text comparison is done for it.
                    if (compareSection == null)
                    {
                        failureReason = string.Format("Section with title '{0}' could not be found during subdocument comparison.", xmlContentSection.Name);
                        reportTextWriter.WriteLine("Subdocument with name '{0}' could not be found in the second document.", xmlContentSection.Name);
                        differences |= XmlSpeechDocElements.SubdocumentName;
                    }
                    else if (hasEditInfoDetails)
                    {
                        var details = string.Empty;
                        var xmlOriginal = xmlContentSection.GetCorrectedTextElements();
                        var xmlCompare = compareSection.GetCorrectedTextElements();

                        // Pairwise comparison needs equal counts. A mismatch throws instead of
                        // flagging, which aborts the whole comparison.
                        if (xmlOriginal.Count != xmlCompare.Count)
                        {
                            throw new PELVOVANSpeechDocumentInternalException("While executing corrections analysis, it was found that the keyword count of the current speech document and baseline are not equal.");
                        }

                        //// Calculating the corrected edit distance.
                        comparison.CorrEditDistance = 0;
                        comparison.CharacterErrorRate = 0;

                        // Sums the lengths of this document's corrected elements, but only for
                        // pairs that differ. That sum is the reference length handed to
                        // CharacterErrorRate.
                        int refCount = 0;
                        for (int n = 0; n < xmlCompare.Count; n++)
                        {
                            string refElement = xmlCompare[n];
                            string autElement = xmlOriginal[n];
                            // Identical pairs are skipped without adding to the distance.
                            // IsSearchDifferent still writes every real difference to the report
                            // before any threshold test.
                            if (!IsSearchDifferent(reportTextWriter, xmlContentSection, autElement, refElement, "Corrected", ref details))
                            {
                                continue;
                            }

                            comparison.CorrEditDistance += RcgErrorCalculation.Levenshtein(autElement, refElement);
                            refCount += refElement.Length;
                            // The limit applies to the running total across the section's
                            // elements. For example, with an allowance of 2, pair distances 1 then
                            // 2 reach 3 on the second pair and set the Corrections flag.
                            if (comparison.CorrEditDistance > comparison.AllowedEditDistance)
                            {
                                differences |= XmlSpeechDocElements.Corrections;
                                failureReason = failureReason + details;
                            }
                        }

                        comparison.CorrectionCharacterErrorRate = RcgErrorCalculation.CharacterErrorRate(comparison.CorrEditDistance, refCount);

                        //// Calculating the recognized edit distance.
                        var recognizedElementsModel = compareSection.GetRecognizedTextElements();
                        var recognizedElements = xmlContentSection.GetRecognizedTextElements();

                        // The recognized texts come from the ResultAlternate children under
                        // Headers, so the count check compares the numbers of speech results in
                        // the two sections.
                        if (recognizedElements.Count != recognizedElementsModel.Count)
                        {
                            throw new PELVOVANSpeechDocumentInternalException("While executing recognition analysis, it was found that the keyword count of the current speech document and the baseline are not equal.");
                        }

                        details = string.Empty;

                        comparison.RcgEditDistance = 0;
                        comparison.CharacterErrorRate = 0;

                        // Here the lengths come from this document's elements
                        // (recognizedElementsModel), matching the Corrected pass where the
                        // reference also came from this document.
                        int referenceLength = 0;
                        for (int n = 0; n < recognizedElements.Count; n++)
                        {
                            string refElement = recognizedElements[n];
                            string autElement = recognizedElementsModel[n];
                            if (!IsSearchDifferent(reportTextWriter, xmlContentSection, refElement, autElement, "Recognized", ref details))
                            {
                                continue;
                            }

                            comparison.RcgEditDistance += RcgErrorCalculation.Levenshtein(refElement, autElement);
                            referenceLength += autElement.Length;
                            if (comparison.RcgEditDistance > comparison.AllowedEditDistance)
                            {
                                differences |= XmlSpeechDocElements.Recognition;
                                failureReason = failureReason + details;
                            }
                        }

                        comparison.CharacterErrorRate = RcgErrorCalculation.CharacterErrorRate(comparison.RcgEditDistance, referenceLength);

                        //// Calculating the text ranges offset edit distance.
                        details = string.Empty;
                        // Text ranges have no allowance. Any pair with a Levenshtein distance
                        // above zero sets the TextRange flag.
                        var referenceOffsets = xmlContentSection.GetTextRangeElements();
                        var recognizedOffsets = compareSection.GetTextRangeElements();

                        if (referenceOffsets.Count != recognizedOffsets.Count)
                        {
                            throw new PELVOVANSpeechDocumentInternalException("While executing text offset analysis, it was found that the keyword count of the current speech document and the baseline are not equal.");
                        }

                        for (int n = 0; n < recognizedOffsets.Count; n++)
                        {
                            string refElement = referenceOffsets[n];
                            string autElement = recognizedOffsets[n];
                            if (IsSearchDifferent(reportTextWriter, xmlContentSection, refElement, autElement, "Text Range", ref details))
                            {
                                int editDistanceValue = RcgErrorCalculation.Levenshtein(refElement, autElement);
                                if (editDistanceValue > 0)
                                {
                                    differences |= XmlSpeechDocElements.TextRange;
                                    failureReason = failureReason + details;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Calculating the corrected edit distance.
                        var details = string.Empty;
                        // Without edit-info details, each section is compared as one continuous
                        // corrected text and one recognized text. The distance is assigned, not
                        // summed, so the last compared section's value remains in comparison.
                        string referenceContinuousText = xmlContentSection.GetCorrectedContinuousText();
                        string recognizedContinuousText = compareSection.GetCorrectedContinuousText();

                        // CorrEditDistance and CorrectionCharacterErrorRate are updated only when
                        // the texts differ. Identical texts leave whatever values comparison
                        // already held.
                        if (IsSearchDifferent(reportTextWriter, xmlContentSection, referenceContinuousText, recognizedContinuousText, "Corrected", ref details))
                        {
                            comparison.CorrEditDistance = RcgErrorCalculation.Levenshtein(referenceContinuousText, recognizedContinuousText);
                            comparison.CorrectionCharacterErrorRate = RcgErrorCalculation.CharacterErrorRate(comparison.CorrEditDistance, recognizedContinuousText);
                            if (comparison.CorrEditDistance > comparison.AllowedEditDistance)
                            {
                                differences |= XmlSpeechDocElements.Corrections;
                                failureReason = failureReason + details;
                            }
                        }

                        var sectionRecognizedText = xmlContentSection.GetRecognizedContinuousText();
                        // A null recognized text means the isolated section had no Recognized
                        // entry, which is reported by throwing rather than as a flag.
                        if (sectionRecognizedText == null)
                        {
                            throw new PELVOVANSpeechDocumentInternalException("Current speech document is empty.");
                        }

                        var compareSectionRecognizedText = compareSection.GetRecognizedContinuousText();

                        details = string.Empty;
                        if (IsSearchDifferent(reportTextWriter, xmlContentSection, sectionRecognizedText, compareSectionRecognizedText, "Recognized", ref details))
                        {
                            comparison.RcgEditDistance = RcgErrorCalculation.Levenshtein(sectionRecognizedText, compareSectionRecognizedText);
                            comparison.CharacterErrorRate = RcgErrorCalculation.CharacterErrorRate(comparison.RcgEditDistance, compareSectionRecognizedText);
                            if (comparison.RcgEditDistance > comparison.AllowedEditDistance)
                            {
                                differences |= XmlSpeechDocElements.Recognition;
                                failureReason = failureReason + details;
                            }
                        }
                    }
                }

                // The closing line is written only when no flag was set. Differences that stayed
                // within their allowances still appear in the report body.
                if (differences == XmlSpeechDocElements.None)
                {
                    reportTextWriter.WriteLine("No differences found.");
                }
            }

            return differences;
        }

        /// <summary>
        /// Writes a report with one block per section. Each block holds the corrected text of this
        /// document, with word-level differences from the recognized text marked using &lt;b&gt;
        /// for deletions and &lt;i&gt; for inserted words, followed by a &lt;br /&gt; line break.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Could not refactor code into smaller routines.")]
        public void PrintCorrections(string correctionsPath)
        {
            using (var differenceReportTextWriter = new StreamWriter(correctionsPath))
            {
                differenceReportTextWriter.WriteLine("Speech Documents Differences Report");
                differenceReportTextWriter.WriteLine("===================================");
                differenceReportTextWriter.WriteLine("None");

                foreach (XmlSpeechDocSection xmlContentSection in DocumentSections)
                {
                    // A missing recognized text is treated as empty, so every corrected word shows
                    // up as a difference instead of the diff failing on null.
                    string originalText = xmlContentSection.GetRecognizedContinuousText() ?? string.Empty;
                    string modifiedtext = xmlContentSection.GetCorrectedContinuousText();

                    // To prevent problems while comparing strings, replacing non-breaking spaces with spaces.
                    originalText = originalText.Replace('\u00a0', ' ');
                    modifiedtext = modifiedtext.Replace('\u00a0', ' ');
                    // The corrected text is the first argument to the word diff, and each item's
                    // Position is used as an index into that same text in the builder below.
                    List<EditListItem> details = Diff.TextDiffWordBased2(modifiedtext, originalText);

                    // Markup is inserted into a copy of the corrected text. The items are applied
                    // in the order the diff returns them, each at its own recorded position.
                    StringBuilder modifiedStringBuilder = new StringBuilder(modifiedtext);

                    // Adding the differences between the current document and the baseline (treating non-breaking spaces as spaces here).
                    foreach (var item in details)
                    {
                        int insertionPositionDeleted = item.Position;
                        string deletedWord = item.EditedElement as string;
                        int wordLength = deletedWord != null ? deletedWord.Length : 0;

                        int insertionPositionAdded = item.Position + wordLength;

                        // The closing tag is inserted first, at the end of the word, so that
                        // inserting the opening tag afterwards at the start does not shift the end
                        // position.
                        if (item.EditType == EditListItem.EditTypes.Deletion)
                        {
                            modifiedStringBuilder.Insert(insertionPositionAdded, "</b>");
                            modifiedStringBuilder.Insert(insertionPositionDeleted, "<b>");
                        }
                        else if (item.EditType == EditListItem.EditTypes.Insertion)
                        {
                            // Inserted words are written into the text in italics at the recorded
                            // position, because they are not present in the corrected text.
                            modifiedStringBuilder.Insert(insertionPositionDeleted, $"<i>{deletedWord}</i>");
                        }
                    }

                    differenceReportTextWriter.WriteLine("Subdocument {0}", xmlContentSection.Name);
                    differenceReportTextWriter.Write(modifiedStringBuilder);
                    differenceReportTextWriter.WriteLine("<br />");
                }
            }
        }

        /// <summary>
        /// Runs a word-based diff of srcSearch against dstSearch and returns true only if it
        /// produced at least one edit item. In that case it appends a one-line summary to details
        /// and writes a heading plus the marked-up source text to the report. The caller's details
        /// text is extended, not replaced.
        /// </summary>
        private static bool IsSearchDifferent(StreamWriter reportTextWriter, XmlSpeechDocSection section, string srcSearch, string dstSearch, string searchDifferenceDescription, ref string details)
        {
            bool hasDifferences = false;

            string detailsLocal = string.Empty;

            // Some characters have issues when being serialized in XML.
            srcSearch = ReplaceSpecialChar(srcSearch);
            // Null characters become '|' in both strings after the special-character replacement,
            // so both sides are normalized the same way before diffing.
            srcSearch = srcSearch.Replace('\0', '|');

            dstSearch = ReplaceSpecialChar(dstSearch);
            dstSearch = dstSearch.Replace('\0', '|');

            // A null result from the diff counts as no difference, the same as an empty list.
            List<EditListItem> splitResultBase = Diff.TextDiffWordBased2(srcSearch, dstSearch);
            if (splitResultBase != null && splitResultBase.Count > 0)
            {
                StringBuilder modifiedStringBuilder = new StringBuilder(srcSearch);
                hasDifferences = true;

                // Each call adds a new line naming the search type and the section, so repeated
                // calls with the same details variable build up a multi-line reason.
                details = string.Format("{0}\nDetected {1} differences in section '{2}'.", details, searchDifferenceDescription, section.Name);

                reportTextWriter.WriteLine("Detected differences while analyzing the '{0}' element for section '{1}':", searchDifferenceDescription, section.Name);

                // Compose the baseline string with the differences found when comparing it to the speech document that is being analyzed (PER).
                foreach (EditListItem item in splitResultBase)
                {
                    int initialPosition = item.Position;
                    string editedElement = item.EditedElement as string;

                    if (editedElement == null)
                    {
                        throw new Exception("The intended elements to be analyzed for differences must be strings in order to be compared.");
                    }

                    int editedElementLength = editedElement.Length;

                    // The element length gives the end of the marked span. For example, a deleted
                    // word "foo" at position 10 gets its closing tag at index 13.
                    int finalPos = item.Position + editedElementLength;

                    // As in PrintCorrections, the end tag goes in before the start tag so the
                    // start index stays valid.
                    if (item.EditType == EditListItem.EditTypes.Deletion)
                    {
                        // Deleted text that has visible characters gets a background-colored span.
                        // Whitespace-only deletions get a styled bold tag, so they remain visible
                        // in the report.
                        if (!string.IsNullOrEmpty(editedElement.Trim()))
                        {
                            modifiedStringBuilder.Insert(finalPos, "</span>");
                            modifiedStringBuilder.Insert(initialPosition, "<span style=\"background-color: #999\">");
                        }
                        else
                        {
                            modifiedStringBuilder.Insert(finalPos, "</b>");
                            modifiedStringBuilder.Insert(initialPosition, "<b style=\"color:#F00\">");
                        }
                    }
                    else if (item.EditType == EditListItem.EditTypes.Insertion)
                    {
                        // Inserted whitespace uses a styled italic tag, while inserted words use
                        // plain italics.
                        modifiedStringBuilder.Insert(initialPosition, string.IsNullOrEmpty(editedElement.Trim()) ? $"<i style=\"color:#F00\">{editedElement}</i>" : $"<i>{editedElement}</i>");
                    }

                    detailsLocal = string.Format("{0};{1}", item.EditedElement, detailsLocal);
                }

                reportTextWriter.Write(modifiedStringBuilder);
            }

            return hasDifferences;
        }

        #region Speech Document To Xml Document Conversion Methods
     
        /// <summary>
        /// Builds the header and history skeleton first and then fills in the descriptive and
        /// per-section elements. The order matters because AddCorrectionDetails inserts in front of
        /// the skeleton's first child.
        /// </summary>
        private static XmlDocument SpeechDocToXmlDoc(SpeechDocumentCore document, string pathSource)
        {
            XmlDocument xdoc = SpeechDocPublicInfoToXmlDocument(document);
         
            AddCorrectionDetails(document, pathSource, ref xdoc);
            return xdoc;
        }
       
        /// <summary>
        /// Inserts the top-level descriptive elements and the four per-section containers in front
        /// of the root's first child, then fills them. Afterwards it appends the interference
        /// summary as the root's last child. If the root is missing, nothing is added and the same
        /// document is returned.
        /// </summary>
        private static XmlDocument AddCorrectionDetails(SpeechDocumentCore speechDocument, string pathSource, ref XmlDocument doc)
        {
            XmlNode root = doc.DocumentElement;
            if (root != null)
            {
                // firstChild is History here, so every InsertBefore places the new element just
                // ahead of History. The result is the order DocumentName, Version, DocumentId,
                // SoundLength, Author, Topic, Headers, Recognized, SubDocuments,
                // SubdocumentActions, History, Header.
                XmlNode firstChild = root.FirstChild;

                XmlElement xmlDocumentName = doc.CreateElement("DocumentName");
                root.InsertBefore(xmlDocumentName, firstChild);
                XmlElement xmlVersion = doc.CreateElement("Version");
                root.InsertBefore(xmlVersion, firstChild);
                XmlElement xmlId = doc.CreateElement("DocumentId");
                root.InsertBefore(xmlId, firstChild);

                // Adding the sound length
                XmlElement xmlSoundLength = doc.CreateElement("SoundLength");
                root.InsertBefore(xmlSoundLength, firstChild);

                XmlElement xmlAuthor = doc.CreateElement("Author");
                root.InsertBefore(xmlAuthor, firstChild);
                XmlElement xmlTopic = doc.CreateElement("Topic");
                root.InsertBefore(xmlTopic, firstChild);

                XmlElement xmlSectionCorrected = doc.CreateElement("Headers");
                root.InsertBefore(xmlSectionCorrected, firstChild);

                XmlElement xmlFileOriginal = doc.CreateElement("Recognized");
                root.InsertBefore(xmlFileOriginal, firstChild);

                XmlElement xmlFileCorrected = doc.CreateElement("SubDocuments");
                root.InsertBefore(xmlFileCorrected, firstChild);

                XmlElement xmlSectionDifferences = doc.CreateElement("SubdocumentActions");
                root.InsertBefore(xmlSectionDifferences, firstChild);

                // Values are filled only after all containers are in place. The author and topic
                // come from the current history entry, and the sound length is written as
                // invariant-culture milliseconds, which the SoundLength getter parses back.
                xmlDocumentName.AppendChild(doc.CreateTextNode(pathSource));
                xmlId.AppendChild(doc.CreateTextNode(speechDocument.Header.DocumentID.ToString()));
                xmlSoundLength.AppendChild(doc.CreateTextNode(speechDocument.Audio.SoundLength.TotalMilliseconds.ToString(CultureInfo.InvariantCulture)));
                xmlAuthor.AppendChild(doc.CreateTextNode(speechDocument.Header.ModificationHistory.Current.AuthorName));
                xmlTopic.AppendChild(doc.CreateTextNode(speechDocument.Header.ModificationHistory.Current.TopicName));
                xmlVersion.AppendChild(doc.CreateTextNode(speechDocument.Header.SpeechDocumentVersion));

                // Adding the sections into the corresponding XML nodes.
                foreach (var subdocument in speechDocument.SubDocuments)
                {
                    // original
                    XmlElement subNode = doc.CreateElement(subdocument.Name);

                    // Section text is stored after ReplaceSpecialChar, so line breaks appear as
                    // "<br />" text. XmlDocument escapes the angle brackets when the file is
                    // saved.
                    string textToAppend = ReplaceSpecialChar(subdocument.Text);
                    subNode.AppendChild(doc.CreateTextNode(textToAppend));
                    xmlFileCorrected.AppendChild(subNode);

                    // recognized
                    XmlElement xmlFileOItem = doc.CreateElement(subdocument.Name);
                    string novText = ReplaceSpecialChar(subdocument.GetRecognizedContinuousText());
                    xmlFileOItem.AppendChild(doc.CreateTextNode(novText));
                    xmlFileOriginal.AppendChild(xmlFileOItem);

                    // header
                    XmlElement xmlSectionCItem = doc.CreateElement(subdocument.Name);
                    // One element of the section's name is created for Headers and another for
                    // SubdocumentActions. Both names must equal the SubDocuments child name for
                    // DocumentSections to pair them.
                    XmlElement xmlSectionDifferenceItem = doc.CreateElement(subdocument.Name);
                    // Adds one ResultAlternate per speech result. These become the recognized
                    // elements compared pairwise in PrintDifferences.
                    foreach (SpeechRange alternate in subdocument.GetSpeechResultIterator())
                    {
                        XmlElement alternateXml = doc.CreateElement("ResultAlternate");
                        string alternateRecognized = ReplaceSpecialChar(alternate.RcgResult.RecognizedText);
                        alternateXml.AppendChild(doc.CreateTextNode(alternateRecognized));
                        xmlSectionCItem.AppendChild(alternateXml);
                    }

                    // Speech ranges become TextRange elements with audio attributes plus
                    // Recognized and Corrected children. Any other range becomes a Substitution
                    // element with only its text.
                    foreach (Range range in subdocument.GetRangeIterator())
                    {
                        if (range is SpeechRange)
                        {
                            var sentence = (SpeechRange)range;
                            XmlElement textRangeXml = doc.CreateElement("TextRange");
                            XmlElement recognizedXml = doc.CreateElement("Recognized");
                            XmlElement correctedXml = doc.CreateElement("Corrected");
                            textRangeXml.AppendAttribute("AudioLength", sentence.AudioLength);
                            textRangeXml.AppendAttribute("AudioOffset", sentence.AudioOffset);
                            textRangeXml.AppendAttribute("DisplayAttributes", sentence.RcgResult.TextDisplayAttributes);

                            string recognizedText = ReplaceSpecialChar(sentence.RcgResult.RecognizedText);
                            string correctedText = ReplaceSpecialChar(sentence.Text);
                            correctedXml.AppendChild(doc.CreateTextNode(correctedText));

                            recognizedXml.AppendChild(doc.CreateTextNode(recognizedText));

                            textRangeXml.AppendChild(recognizedXml);
                            textRangeXml.AppendChild(correctedXml);
                            xmlSectionDifferenceItem.AppendChild(textRangeXml);
                        }
                        else
                        {
                            XmlElement substitutionXml = doc.CreateElement("Substitution");
                            string substitutionText = ReplaceSpecialChar(range.Text);
                            substitutionXml.AppendChild(doc.CreateTextNode(substitutionText));
                            xmlSectionDifferenceItem.AppendChild(substitutionXml);
                        }
                    }

                    xmlSectionCorrected.AppendChild(xmlSectionCItem);
                    xmlSectionDifferences.AppendChild(xmlSectionDifferenceItem);
                }
            }

            // Added after the per-section work and outside the root check for creation, so the
            // element is built even when there is no root but only appended when there is one.
            XmlElement xmlHistory = ConvertInterferenceInformationToXmlElement(speechDocument.Header.ModificationHistory, doc);
            if (root != null)
            {
                root.AppendChild(xmlHistory);
            }

            return doc;
        }

        /// <summary>
        /// Holds only the document id, as an attribute. The readable DocumentId element used by the
        /// DocumentId property is created separately in AddCorrectionDetails.
        /// </summary>
        private static XmlElement ConvertSpeechDocumentHeaderToXmlElement(SpeechDocumentHeader speechDocumentHeader, XmlDocument xmlDocument)
        {
            XmlElement xmlSpeechDocumentHeader = xmlDocument.CreateElement("Header");
            xmlSpeechDocumentHeader.AppendAttribute("DocumentId", speechDocumentHeader.DocumentID);
            return xmlSpeechDocumentHeader;
        }

        /// <summary>
        /// Creates one ModificationHistoryEditInfo element per history item, in enumeration order.
        /// The attributes and children recorded for each item include edit reason, dates, author,
        /// topic, statistics, environment, interference counts and audio properties.
        /// </summary>
        private static XmlElement ConvertModificationHistoryToXmlElement(SpeechDocumentHistory modificationHistory, XmlDocument xmlDocument)
        {
            XmlElement xmlModificationHistory = xmlDocument.CreateElement("History");
            // Gives each entry a 1-based key. For example, three history items get keys "1", "2"
            // and "3".
            int editCount = 1;

            foreach (var item in modificationHistory)
            {
                var xmlModificationHistoryEditInfo = xmlModificationHistory.AppendChild("ModificationHistoryEditInfo");
                xmlModificationHistoryEditInfo.AppendAttribute("key", (editCount++).ToString(CultureInfo.InvariantCulture));
                xmlModificationHistoryEditInfo.AppendAttribute("SpeechDocumentEditReason", item.EditReason);

                // Reference comparisons mark the current entry as Active and the last recognition
                // session as ActiveRecognitionSession. One entry can carry both attributes.
                if (item == modificationHistory.Current)
                {
                    xmlModificationHistoryEditInfo.AppendAttribute("Active", true);
                }

                if (item == modificationHistory.GetLastRecognitionSession())
                {
                    xmlModificationHistoryEditInfo.AppendAttribute("ActiveRecognitionSession", true);
                }

                if (item.EditReason == SpeechDocumentEditReason.ImportSound)
                {
                    xmlModificationHistoryEditInfo.AppendAttribute("WaveFilePath", item.WaveFilePath);
                    xmlModificationHistoryEditInfo.AppendAttribute("AudioFormat", item.AudioFormat);
                }

                // The "u" format gives a culture-independent sortable date string. The
                // EditDistance getter compares these dates after parsing them back.
                xmlModificationHistoryEditInfo.AppendAttribute("StartDate", item.StartDate.ToString("u"));
                xmlModificationHistoryEditInfo.AppendAttribute("EndDate", item.EndDate.ToString("u"));
                xmlModificationHistoryEditInfo.AppendAttribute("AcousticAdaptationMaterialSeconds", item.AcousticAdaptationMaterialSeconds);

                var xmlAuthorName = xmlModificationHistoryEditInfo.AppendTextElement("AuthorName", item.AuthorName);
                xmlAuthorName.AppendAttribute("DocumentId", item.AuthorId);
                xmlAuthorName.AppendAttribute("AuthorGender", item.AuthorGender);
                xmlAuthorName.AppendAttribute("DocumentName", item.AuthorName);

                var xmlReportingGroup = xmlModificationHistoryEditInfo.AppendTextElement("ReportingGroup", item.ReportingGroupName);
                xmlReportingGroup.AppendAttribute("DocumentId", item.ReportingGroupId);
                xmlReportingGroup.AppendAttribute("UnhandledUnknownWordCount", item.UnhandledUnknownWordCount);
                xmlReportingGroup.AppendAttribute("MaterialUsedForAdaptation", item.MaterialUsedForAdaptation);
                xmlReportingGroup.AppendAttribute("AdaptedUnknownWordCount", item.AdaptedUnknownWordCount);

                var xmlSpeechEnginePackage = xmlModificationHistoryEditInfo.AppendChild("SRPackage");
                xmlSpeechEnginePackage.AppendAttribute("Version", item.SRPackageVersion);

                var xmlTopic = xmlModificationHistoryEditInfo.AppendTextElement("Topic", item.TopicName);
                xmlTopic.AppendAttribute("Version", item.TopicVersion);

                xmlModificationHistoryEditInfo.AppendTextElement("Language", item.Language);
                xmlModificationHistoryEditInfo.AppendTextElement("CorrectedTextLength", item.CorrectedTextLength);
                xmlModificationHistoryEditInfo.AppendTextElement("RecognizedTextLength", item.RecognizedTextLength);
                xmlModificationHistoryEditInfo.AppendTextElement("EditDistance", item.EditDistance);
                xmlModificationHistoryEditInfo.AppendTextElement("EditRate", string.Format(CultureInfo.InvariantCulture, "{0}%", item.EditRate));
                xmlModificationHistoryEditInfo.AppendTextElement("AudioLength", item.AudioLength);
                xmlModificationHistoryEditInfo.AppendTextElement("AudioInputDeviceType", item.AudioInputDeviceType);
                xmlModificationHistoryEditInfo.AppendTextElement("TextChanged", item.TextChanged);
                xmlModificationHistoryEditInfo.AppendTextElement("AudioChanged", item.AudioChanged);
                var xmlModule = xmlModificationHistoryEditInfo.AppendTextElement("Module", GetDisplayName(item.ModuleName));
                xmlModule.AppendAttribute("Location", GetDisplayName(item.FullyQualifiedPath));
                var xmlExecutionEnvironment = xmlModificationHistoryEditInfo.AppendChild("ExecutionEnvironment");
                xmlExecutionEnvironment.AppendTextElement("Machine", item.MachineName);
                xmlExecutionEnvironment.AppendTextElement("WTSClient", item.WTSClientName);
                xmlExecutionEnvironment.AppendTextElement("UserDomain", item.UserDomainName);
                xmlExecutionEnvironment.AppendTextElement("MachineId", item.MachineSecurityIdentifier);
                xmlExecutionEnvironment.AppendTextElement("OperatingSystem", GetDisplayName(item.OperatingSystemVersion));
                xmlExecutionEnvironment.AppendTextElement("WTSClientOperatingSystem", GetDisplayName(item.WTSClientOperatingSystemVersion));
                xmlExecutionEnvironment.AppendTextElement("CLR", GetDisplayName(item.ClrVersion));
                xmlExecutionEnvironment.AppendTextElement("PELVOVAN", GetDisplayName(item.PelvovanVersion));
                var xmlHardwareAffectingQuality = xmlModificationHistoryEditInfo.AppendChild("HardwareAffectingQuality");
                // With a non-null event list, one element is written for every value of
                // SpeechInterferenceType, including zero counts. With a null list, no per-type
                // elements are written.
                if (item.InterferenceEventsCount != null)
                {
                    foreach (SpeechInterferenceType interferenceType in Enum.GetValues(typeof(SpeechInterferenceType)))
                    {
                        int interferenceCount = item.InterferenceEventsCount.Count(x => x == interferenceType);
                        xmlHardwareAffectingQuality.AppendTextElement(interferenceType.ToString(), interferenceCount);
                    }
                }

                // Negative counts are written as zero. For example, -1 becomes 0.
                xmlHardwareAffectingQuality.AppendTextElement("FalseRecognition", item.FalseRecognitionEventsCount < 0 ? 0 : item.FalseRecognitionEventsCount);

                if (item.OverDictationList != null)
                {
                    xmlModificationHistoryEditInfo.AppendTextElement("OverDictationInfo", string.Join(Environment.NewLine, item.OverDictationList.Cast<OverDictation>().Select(d => $"{d.ReplacedText} -> {d.ReplacementText}")));
                }

                if (item.OverlappingResultAudioIncidents != null && item.OverlappingResultAudioIncidents.Count > 0)
                {
                    xmlModificationHistoryEditInfo.AppendTextElement("OverlappingResultAudioIncidents", string.Join(Environment.NewLine, item.OverlappingResultAudioIncidents));
                }

                var xmlAudioProperties = xmlModificationHistoryEditInfo.AppendChild("AudioProperties");
                xmlAudioProperties.AppendTextElement("ActiveSessionVolume", item.ActiveSessionVolume);
                xmlAudioProperties.AppendTextElement("ActiveSessionSNR", item.ActiveSessionSNR);
                xmlAudioProperties.AppendTextElement("RecordingDevice", item.ActiveRecordingDeviceName);
                xmlAudioProperties.AppendTextElement("PlaybackDevice", item.ActivePlaybackDeviceName);
                xmlAudioProperties.AppendTextElement("RecordingAudioEndpointVolume", item.RecordingAudioEndpointVolumeInfo);
                xmlAudioProperties.AppendTextElement("PlaybackAudioEndpointVolume", item.PlaybackAudioEndpointVolumeInfo);

                if (item.RegisteredAudioRecorderEvents != null)
                {
                    var xmlRecordingDevice = xmlAudioProperties.AppendChild("AudioRecorderEvents");
                    foreach (AudioRecorderEventDisplay ae in item.RegisteredAudioRecorderEvents)
                    {
                        var xmlAe = xmlRecordingDevice.AppendTextElement(ae.WarningOrError ? "Warning" : "Error", ae.Description);
                        xmlAe.AppendAttribute("Occurrences", string.Join(";", ae.Occurrences));
                    }
                }

                // A value of -1 leaves the element out entirely rather than writing -1.
                if (item.UnknownWordsFoundInSD != -1)
                {
                    xmlModificationHistoryEditInfo.AppendTextElement("UnknownWordsFoundInSD", item.UnknownWordsFoundInSD);
                }

                if (item.UnknownWords != null)
                {
                    xmlModificationHistoryEditInfo.AppendTextElement("UnknownWords", string.Join(Environment.NewLine, item.UnknownWords.Cast<UnknownWordInfoForSpeechDocumentEditInfo>().Select(x => $"'{x.Grapheme}' (oov)={x.IsEligible}")));
                }
            }

            return xmlModificationHistory;
        }

        /// <summary>
        /// Null becomes the literal text "Not Available", so the module, location, version and
        /// operating-system fields are never empty because of a null value.
        /// </summary>
        private static string GetDisplayName(string displayName)
        {
            return displayName ?? @"Not Available";
        }

        /// <summary>
        /// As some special chars are not supported by XML as pure data, we convert them into HTML encoding.
        /// </summary>
        /// <param name="value">The string to be encoded.</param>
        /// <returns>The encoded string.</returns>
        private static string ReplaceSpecialChar(string value)
        {
            // Newlines become "<br />", vertical tabs become "<hr />", and one further character
            // becomes a space. For example, "a\nb" becomes "a<br />b". A second pass over
            // already-replaced text finds no newlines or vertical tabs left.
            StringBuilder newText = new StringBuilder(value);
            newText.Replace(char.ToString('\n'), "<br />");
            newText.Replace(char.ToString('\v'), "<hr />");
            newText.Replace("\u007d", "\u0020");
            return newText.ToString();
        }

        /// <summary>
        /// Totals interference events and false recognitions over all history items into two
        /// attributes on one element. Per type, the counts of matching events are summed across
        /// items.
        /// </summary>
        private static XmlElement ConvertInterferenceInformationToXmlElement(IEnumerable<SpeechDocumentEditInfo> speechDocumentEditInfos, XmlDocument xmlDocument)
        {
            var xmlXmlInterferenceInfoInformation = xmlDocument.CreateElement("XmlInterferenceInformation");

            // Every enum value is seeded with zero inside the loop over items, so each type
            // appears in the attribute once at least one item exists. With an empty history the
            // dictionary stays empty and the attribute value is an empty string.
            var interferenceEventsCount = new Dictionary<SpeechInterferenceType, int>();
            int sumFalseRecognition = 0;
            foreach (var item in speechDocumentEditInfos)
            {
                foreach (SpeechInterferenceType interferenceType in Enum.GetValues(typeof(SpeechInterferenceType)))
                {
                    if (!interferenceEventsCount.ContainsKey(interferenceType))
                    {
                        interferenceEventsCount.Add(interferenceType, 0);
                    }

                    if (item.InterferenceEventsCount != null)
                    {
                        interferenceEventsCount[interferenceType] += item.InterferenceEventsCount.Count(x => x == interferenceType);
                    }
                }

                sumFalseRecognition += item.FalseRecognitionEventsCount;
            }

            var xmlInterferenceEventsCountJoinedAttribute = xmlDocument.CreateAttribute("InterferenceEventsCount");
            // Each pair is written as Key_Value and the pairs are joined with ";". For example,
            // two items with two and one events of one type give that type the value 3.
            xmlInterferenceEventsCountJoinedAttribute.Value = string.Join(";", interferenceEventsCount.Select(ie => $"{ie.Key}_{ie.Value}"));

            xmlXmlInterferenceInfoInformation.Attributes.Append(xmlInterferenceEventsCountJoinedAttribute);

            var xmlFalseRecognitionEventsCount = xmlDocument.CreateAttribute("FalseRecognitionEventsCount");
            xmlFalseRecognitionEventsCount.Value = sumFalseRecognition.ToString(CultureInfo.InvariantCulture);
            xmlXmlInterferenceInfoInformation.Attributes.Append(xmlFalseRecognitionEventsCount);
            return xmlXmlInterferenceInfoInformation;
        }

        /// <summary>
        /// Writes one ResultWord per word. Its text is the grapheme, and its AudioOffset and
        /// AudioLength attributes are written in invariant culture.
        /// </summary>
        private static XmlElement ConvertSpeechResultWordListToChildXmlElement(IEnumerable<SpeechResultWord> words, XmlDocument xdoc)
        {
            var xmlSpeechResultWordList = xdoc.CreateElement("ResultWordList");
            foreach (var item in words)
            {
                var xmlWord = xdoc.CreateElement("ResultWord");
                xmlWord.InnerText = item.Grapheme;

                var xmlWordOffset = xdoc.CreateAttribute("AudioOffset");
                // The absolute audio offset is used, not a section-relative one, so word offsets
                // can be placed directly on the document's audio timeline.
                long offset = item.AbsoluteAudioOffset;
                xmlWordOffset.Value = offset.ToString(CultureInfo.InvariantCulture);
                xmlWord.Attributes.Append(xmlWordOffset);

                var xmlWordLength = xdoc.CreateAttribute("AudioLength");
                xmlWordLength.Value = item.AudioLength.ToString(CultureInfo.InvariantCulture);
                xmlWord.Attributes.Append(xmlWordLength);

                xmlSpeechResultWordList.AppendChild(xmlWord);
            }

            return xmlSpeechResultWordList;
        }

        #endregion

        /// <summary>
        /// Bit flags that PrintDifferences combines with OR to report which kinds of difference
        /// exceeded their limits. None (0) means no failure.
        /// </summary>
        public enum XmlSpeechDocElements
        {
            None = 0x0000,
            SoundLength = 0x0001,
            SubdocumentSize = 0x0002,
            Recognition = 0x0004,
            Corrections = 0x0008,
            SubdocumentName = 0x0010,
            TextRange = 0x0020,
            DecodeStatus = 0x0040,
            /// <summary>
            /// All is the OR of the seven single-bit values: 0x01+0x02+0x04+0x08+0x10+0x20+0x40 =
            /// 0x7F.
            /// </summary>
            All = 0x007F
        }
    }
}
