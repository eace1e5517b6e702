using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting
{
    using Range = PELVOVAN.Internal.Core.Range; // the document's text range, not PELVOVAN.Range (Options.cs)

    /// <summary>
    /// Provides functionality for the speech document anonymizer
    /// </summary>
    internal static class SpeechDocumentAnonymizer
    {
        /// <summary>
        /// Anonymizes a speech document.
        /// </summary>
        /// <param name="document"> The document to be anonymized</param>
        /// <param name="rulesFilePath"> The path to the file containing the anonymization rules.</param>
        /// <returns>
        /// A collection of anonymization results <see cref="AnonymizationResult"/>,
        /// converted to an XML string.
        /// </returns>
        public static string Anonymize(this SpeechDocument document, string rulesFilePath)
        {
            // The anonymization works in place on the internal document, so the caller's document
            // is changed as well as the XML report being returned.
            SpeechDocumentCore documentToAnonymize = document.GetInternalSpeechDocument();

            // Documents carrying a training session are rejected before anything is modified, so a
            // failure here leaves the document untouched.
            if (documentToAnonymize.Header.ModificationHistory.GetLastTrainingSession() != null)
            {
                throw new Exception("SpeechDocumentAnonymizer_Anonymize_TrainingNotSupported");
            }

            documentToAnonymize.Header.ModificationHistory.Current.ApplicationLog = null;

            // The recognized text is gathered before any masking, so every result reports the
            // original recognized character count in RcgCharCount.
            StringBuilder brutalRecognizedText = new StringBuilder();
            foreach (SubDocument subDocument in documentToAnonymize.SubDocuments)
            {
                brutalRecognizedText.Append(subDocument.GetRecognizedContinuousText());
            }

            foreach (SpeechDocumentEditInfo speechDocumentItem in documentToAnonymize.Header.ModificationHistory)
            {
                speechDocumentItem.ApplicationLog = null;
                speechDocumentItem.ApplicationDebugLog = null;
                // Author names are replaced by the lowercase hex MD5 of their UTF-8 bytes, always
                // 32 characters, so equal names still map to equal values.
                speechDocumentItem.AuthorName = CalculateChecksum(speechDocumentItem.AuthorName);
            }

            int correctedTextLength = 0;
            int recognizedTextLength = 0;
            SRLanguage anonymizedLanguage = SRLanguage.Unknown;
            List<AnonymizationResult> anonymizationResults = new List<AnonymizationResult>();
            TextTypes textTypeResult = 0;
            long soundLengthBefore = documentToAnonymize.Audio.Length;

            SpeechDocumentEditInfo recognitionEditInfo = documentToAnonymize.Header.ModificationHistory.GetLastRecognitionSession();
            // Without a recognition session no rules are read and nothing is masked, but the
            // history cleanup above has already happened and an edit entry is still added with an
            // unknown language.
            if (null != recognitionEditInfo)
            {
                anonymizedLanguage = recognitionEditInfo.Language;
                Dictionary<string, string> rules = ParseRules(rulesFilePath, anonymizedLanguage);

                // An empty rule set for the recognized language is treated as an error rather than
                // as a document with nothing to mask.
                if (rules.Count == 0)
                {
                    throw new Exception(string.Format("SpeechDocumentAnonymizer_Anonymize_NoApplicableRules", anonymizedLanguage, rulesFilePath));
                }

                // all texts of the subdocument are anonymized
                foreach (SubDocument subDoc in documentToAnonymize.SubDocuments)
                {
                    // after the document has been anonymized there's no way (or at least no practical way) to restore the correction state,
                    // thus, the correction state is removed
                    subDoc.FormattedData = null;
                    // Both correction data fields are cleared for every subdocument, even one
                    // where no rule matches.
                    subDoc.AnchorData = new byte[0];

                    // Ranges are collected across all rules and masked only afterwards, so every
                    // rule matches against unmasked text; the Contains check keeps a range hit by
                    // several rules from being masked twice.
                    List<Range> rangesToDeleteCompleteText = new List<Range>();
                    // first anonymization of corrected text
                    foreach (KeyValuePair<string, string> ruleItem in rules)
                    {
                        MatchCollection matches = Regex.Matches(subDoc.Text, ruleItem.Value);
                        foreach (Match match in matches)
                        {
                            // Each rule must have exactly one capture group; only group 1 is
                            // masked and reported, and the rest of the match is context.
                            if (match.Groups.Count != 2)
                            {
                                throw new Exception(string.Format("SpeechDocumentAnonymizer_Anonymize_RuleHasNotTwoMatches", ruleItem.Value, match.Groups.Count));
                            }

                            // The result below takes the first range's position, so a match of
                            // group 1 is expected to cover at least one range.
                            List<Range> rangesToDeleteFirstMatch = subDoc.GetRangesOfTextRange(match.Groups[1].Index, match.Groups[1].Length);
                            AnonymizationResult anonymizationResult = new AnonymizationResult
                            {
                                Match = EscapeStringForXml(match.Groups[1].ToString()),
                                MatchLength = match.Groups[1].Length,
                                MatchPosition = match.Groups[1].Index,
                                RcgCharCount = brutalRecognizedText.Length,
                                Rule = ruleItem.Key,
                                SpeechDocumentId = documentToAnonymize.Header.DocumentID,
                                TextType = rangesToDeleteFirstMatch.Exists(r => r is SpeechRange) ? TextTypes.CorrectedRecognized : TextTypes.TypedCorrected,
                                RemovedPosition = rangesToDeleteFirstMatch.First().Position2Document(0).Position,
                                RemovedLength = rangesToDeleteFirstMatch.Sum(r => r.Length),
                                RemovedText = EscapeStringForXml(string.Join(string.Empty, rangesToDeleteFirstMatch.Select(r => r.Text)))
                            };
                            anonymizationResults.Add(anonymizationResult);
                            // Text types are OR-combined into flags for the edit entry.
                            textTypeResult |= anonymizationResult.TextType;

                            foreach (Range rangeToDelete in rangesToDeleteFirstMatch)
                            {
                                if (!rangesToDeleteCompleteText.Contains(rangeToDelete))
                                {
                                    rangesToDeleteCompleteText.Add(rangeToDelete);
                                }
                            }
                        }

                        // the following structure is required for handling words that extend over separate ranges (e.g. corrections)
                        List<List<SpeechRange>> rangeGroupsOfConsecutiveSpeechRanges = new List<List<SpeechRange>>();
                        // A trailing run of speech ranges after the last non-speech range is
                        // added as a final group after the loop, so it is searched as well.
                        List<SpeechRange> consecutiveSpeechRanges = new List<SpeechRange>();

                        // ranges are processed in groups of consecutive rcg ranges
                        // a group only ends with a correction range or a start/stop range
                        foreach (Range range in subDoc.GetRangeIterator())
                        {
                            if ((range is SpeechRange))
                            {
                                consecutiveSpeechRanges.Add(range as SpeechRange);
                            }
                            else
                            {
                                // Each non-speech range closes the current group, even an empty
                                // one; empty groups give empty text with no matches.
                                rangeGroupsOfConsecutiveSpeechRanges.Add(consecutiveSpeechRanges);
                                consecutiveSpeechRanges = new List<SpeechRange>();
                            }
                        }

                        if (consecutiveSpeechRanges.Count > 0)
                        {
                            rangeGroupsOfConsecutiveSpeechRanges.Add(consecutiveSpeechRanges);
                        }

                        // now the anonymization is applied to the concatenated rcg texts of each group separately
                        foreach (List<SpeechRange> speechRangeGroup in rangeGroupsOfConsecutiveSpeechRanges)
                        {
                            Tuple<string, Dictionary<SpeechRange, int>> concatenatedRcgTextItem = subDoc.GetRecognizedContinuousText(speechRangeGroup);
                            // Matching on the concatenated recognized text of a group finds words
                            // that are split across several speech ranges.
                            MatchCollection concatenatedRcgMatches = Regex.Matches(concatenatedRcgTextItem.Item1, ruleItem.Value);

                            foreach (Match match in concatenatedRcgMatches)
                            {
                                if (match.Groups.Count != 2)
                                {
                                    throw new Exception(string.Format("SpeechDocumentAnonymizer_Anonymize_RuleHasNotTwoMatches", ruleItem.Value, match.Groups.Count));
                                }

                                List<SpeechRange> rangesToDeleteSecondMatch = new List<SpeechRange>();

                                // The start range is the last one whose offset is not past the
                                // match start. For example, with offsets 0, 5 and 12, a match at
                                // index 7 starts in the range at offset 5.
                                KeyValuePair<SpeechRange, int> positionPair = concatenatedRcgTextItem.Item2.Last(p => p.Value <= match.Groups[1].Index);
                                for (int i = speechRangeGroup.IndexOf(positionPair.Key); i < speechRangeGroup.Count; i++)
                                {
                                    // Ranges are taken until one starts after the match end, so
                                    // the range that starts exactly at the end is still included.
                                    if (concatenatedRcgTextItem.Item2[speechRangeGroup[i]] > match.Groups[1].Index + match.Groups[1].Length)
                                    {
                                        break;
                                    }
                                    rangesToDeleteSecondMatch.Add(speechRangeGroup[i]);
                                }

                                string removedText = subDoc.GetRecognizedContinuousText(rangesToDeleteSecondMatch).Item1;

                                AnonymizationResult anonymizationResult = new AnonymizationResult
                                {
                                    Match = EscapeStringForXml(match.Groups[1].ToString()),
                                    MatchLength = match.Groups[1].Length,
                                    // positioning of matches in rcg ranges is marked by using a special value
                                    MatchPosition = -1,
                                    RcgCharCount = brutalRecognizedText.Length,
                                    Rule = ruleItem.Key,
                                    SpeechDocumentId = documentToAnonymize.Header.DocumentID,
                                    TextType = TextTypes.Recognized,
                                    RemovedPosition = rangesToDeleteSecondMatch.First().Position2Document(0).Position,
                                    RemovedLength = removedText.Length,
                                    RemovedText = EscapeStringForXml(removedText)
                                };
                                anonymizationResults.Add(anonymizationResult);
                                textTypeResult |= anonymizationResult.TextType;

                                foreach (SpeechRange rangeToDelete in rangesToDeleteSecondMatch)
                                {
                                    if (!rangesToDeleteCompleteText.Contains(rangeToDelete))
                                    {
                                        rangesToDeleteCompleteText.Add(rangeToDelete);
                                    }
                                }
                            }
                        }
                    }

                    // the anonymization is performed in reverse document order
                    List<SpeechRange> sortedRangesToDeleteCompleteText = rangesToDeleteCompleteText.FindAll(r => r is SpeechRange).Select(r => r as SpeechRange).ToList();
                    // Sorting by descending audio offset masks later ranges first, so positions
                    // still to be used stay valid. The difference is cast to int, so offsets that
                    // differ by more than the int range would sort wrongly.
                    sortedRangesToDeleteCompleteText.Sort((r1, r2) => (int)(r2.AudioOffset - r1.AudioOffset));

                    // the anonymization is performed from the end of the document to the beginning, since it effects the document positioning
                    foreach (SpeechRange range in sortedRangesToDeleteCompleteText)
                    {
                        DocumentSection section = range.Parent;
                        int rangeSectionPosition = range.PositionToSection(0);
                        section.Delete(range);
                        // The masked speech range is replaced by a text block at the same section
                        // position, so the audio-backed range goes away.
                        section.InsertTextBlock(rangeSectionPosition, "***");
                        // Masked speech ranges are removed from the list here, so the next loop
                        // only replaces non-speech ranges, in place and by text.
                        rangesToDeleteCompleteText.Remove(range);
                    }

                    // now the remaining ranges are handled
                    foreach (Range rangeToDelete in rangesToDeleteCompleteText)
                    {
                        // for ranges of other types than speech ranges, this deletion only means deletion of the text (e.g. deletion of corrected text)
                        // the text is replaced by "***"
                        DocumentSection parentSection = rangeToDelete.Parent;
                        // The range is swapped at its index in the section, so the section keeps
                        // its order and length.
                        parentSection.Ranges[parentSection.Ranges.IndexOf(rangeToDelete)] = new Range("***", parentSection);
                    }

                    // The lengths are measured after masking, so they describe the anonymized
                    // text.
                    correctedTextLength += subDoc.GetCorrectedContinuousText().Length;
                    recognizedTextLength += subDoc.GetRecognizedContinuousText().Length;
                }
            }

            SpeechDocumentEditInfo anonymizationEditInfo = new SpeechDocumentEditInfo
            {
                AuthorId = Guid.Parse("66c36530-5677-11da-9835-c292e10a69b2"),
                EditReason = SpeechDocumentEditReason.General,
                StartDate = DateTime.UtcNow,
                EndDate = DateTime.UtcNow,
                Language = anonymizedLanguage,
                CorrectedTextLength = correctedTextLength,
                RecognizedTextLength = recognizedTextLength,
                TextChanged = textTypeResult,
                AudioChanged = documentToAnonymize.Audio.Length == soundLengthBefore ? false : true,
                AudioLength = (long)documentToAnonymize.Audio.SoundLength.TotalMilliseconds
            };
            documentToAnonymize.Header.ModificationHistory.Add(anonymizationEditInfo);

            string xmlAnonymizationResults = SerializeAnonymizationResults(anonymizationResults);
            return xmlAnonymizationResults;
        }

        /// <summary>
        /// Retrieves the anonymization rules from a language specific section of a text file,
        /// all rules replace any character with the star character.
        /// How and which parts of the characters are replaced depends on the regular expression format.
        /// </summary>
        /// <param name="rulesFilePath"> The path to the file containing the anonymization rules.</param>
        /// <param name="language"> The language specific section that is retrieved from the file.</param>
        /// <returns> Rules for anonymization in a dictionary where the key contains a description of the rule
        /// and the value shows a regular expression rule.</returns>
        private static Dictionary<string, string> ParseRules(string rulesFilePath, SRLanguage language)
        {
            bool languageFound = false;
            Dictionary<string, string> rules = new Dictionary<string, string>();
            List<string> rulesFileContent = new List<string>(File.ReadAllLines(rulesFilePath));
            foreach (string contentLine in rulesFileContent)
            {
                // ignore empty lines
                if (contentLine.Trim().Length == 0)
                {
                    continue;
                }

                // A bracketed line starts a section, and only sections whose name equals the enum
                // name of the language are read. A non-matching section turns reading off until
                // the next one.
                Match languageMatch = Regex.Match(contentLine, "\\[(.*)\\]");
                if (languageMatch.Success)
                {
                    languageFound = language.ToString() == languageMatch.Groups[1].Value;
                    continue;
                }

                if (languageFound && !contentLine.Trim().StartsWith("#"))
                {
                    // A rule line has the form 'description' ... 'regex'; a single quote inside
                    // the regex would split the line wrongly. A repeated description throws from
                    // Dictionary.Add.
                    string[] splittedLine = contentLine.Split('\'');
                    if (splittedLine.Length < 4)
                    {
                        throw new Exception("SpeechDocumentAnonymizer_ParseRules_RuleHasNotAtLeastTwoMatches");
                    }

                    rules.Add(splittedLine[1], splittedLine[3]);
                }
            }

            return rules;
        }

        private static string CalculateChecksum(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(input);
                byte[] hashData = md5Hash.ComputeHash(data);

                StringBuilder builder = new StringBuilder();
                foreach (byte item in hashData)
                {
                    builder.Append(item.ToString("x2"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Replaces characters, which can have special meanings within XML elements with there escaped representation.
        /// </summary>
        /// <param name="text"> The text string that is being escaped.</param>
        /// <returns> The escaped text string.</returns>
        private static string EscapeStringForXml(string text)
        {
            // The manual replacements run before the XML escaping below, so '&' ends up doubly
            // escaped, for example "a&b" becomes "a&amp;amp;b".
            string escapedText = text.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("<", "&lt;");

            // The escaped string is embedded in an empty XML element to be assured that the all
            // special characters are escaped in the same way,
            // otherwise '<' would be escape to '&lt;' or to '&#60;'
            // depending on the framework that first escapes the input.
            XmlDocument doc = new XmlDocument();
            // Setting InnerText and reading back InnerXml makes the XmlDocument rules decide the
            // final escaped form.
            XmlNode element = doc.CreateElement("t");
            element.InnerText = escapedText;

            return element.InnerXml;
        }

        /// <summary>
        /// Serializes the anonymization results to a format having an XML wrapping element containing multiple
        /// XML results corresponding to the matches found during anonymization.
        /// </summary>
        /// <param name="anonymizationResults"> List of anonymization results</param>
        /// <returns> The given anonymization results embedded into an XML document.</returns>
        private static string SerializeAnonymizationResults(List<AnonymizationResult> anonymizationResults)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<AnonymizationResult>));
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = null;
            try
            {
                stringWriter = new StringWriter(stringBuilder);
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    // Once the XmlWriter owns the StringWriter, the reference is set to null so
                    // the finally block does not dispose it a second time.
                    stringWriter = null;
                    xmlSerializer.Serialize(xmlWriter, anonymizationResults);
                }
            }
            finally
            {
                if (stringWriter != null)
                {
                    stringWriter.Dispose();
                    stringWriter = null;
                }
            }

            return stringBuilder.ToString();
        }
    }
}
