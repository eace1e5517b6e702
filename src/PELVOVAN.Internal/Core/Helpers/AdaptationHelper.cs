using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>This class provides help methods for the adaptation process.</summary>
    internal class AdaptationHelper
    {
        /// <summary>Divides a large amount of Text into smaller pieces of text (chunks).</summary>
        /// <param name="text">The large text which will be divided.</param>
        /// <param name="adaptationContext">The adaptation context.</param>
        /// <returns>A list of strings with the same content as the text.</returns>
        public static List<string> GetExtendedLmuTextToTrigram(string text, AdaptationContext adaptationContext)
        {
            List<string> list = new List<string>(); // Liste der Strings, die an die API geschickt werden
            StringBuilder currentChunk = new StringBuilder(); //Sammelt den aktuell zu schickenden String

            // Each chunk stays under this number of characters, separators included.
            const int maxCharCount = 6999;

            // Lines are split on line feed and vertical tab; empty pieces are dropped.
            char[] pattern = new char[] { '\n', '\u000b' };

            string[] splittedText = text.Split(pattern, StringSplitOptions.RemoveEmptyEntries);
            //stelle sicher, dass alle Strings die Mindestanforderungen an Trigrammanzahl erfüllen (nicht über Maximalen LM ändern)
            for (int i = 0; i < splittedText.Length; i++)
            {
                int tgAnzahl = -1;
                bool badLine = true;

                if (splittedText[i].Length != 0 && !string.IsNullOrWhiteSpace(splittedText[i]))
                {
                    // Wenn kein adaptationContext vorhanden ist, also keine Kontrolle möglich, minimale Textvervollständigung vornehmen
                    if (adaptationContext == null)
                    {
                        // Wenn eine Zeile sowohl Wörter als auch Leerzeichen enthält, muss die nachfolgende Logik angewandt werden.
                        tgAnzahl = splittedText[i].Trim().Length == 0 ? 0 : splittedText[i].Trim().Count(Char.IsWhiteSpace) + 1;
                    }
                    else
                    {
                        try
                        {
                            // Normalize may rewrite the line in place; the rewritten line is the
                            // one added to the chunk.
                            tgAnzahl = adaptationContext.Normalize(ref splittedText[i]).Count;
                        }
                        catch (PELVOVANExceptionBase ex)
                        {
                            PELVOVANContainer.CurrentLog.Error(String.Format("Normalisierung fehlgeschlagen: {0}", splittedText[i], ex));
                            // A line that fails to normalize is left out completely, including its
                            // line break.
                            continue; // try next line
                        }
                    }

                    // If the count is 0, for example when normalization returns no words, an empty
                    // line is appended.
                    string line = String.Empty;
                    // ab zwei Wörtern ( = ein Leerzeichen) sollte die normale Verarbeitung durchgeführt werden. Siehe dazu auch TfsTask 2511.
                    if (tgAnzahl == 1)
                    {
                        // One-word and two-word lines are padded with sentence marks so the line
                        // still yields trigrams.
                        line = String.Format("{0} .", splittedText[i]);
                        badLine = false;
                    }
                    else if (tgAnzahl == 2)
                    {
                        line = String.Format("{0} <s_stop> . . <s_start>", splittedText[i]);
                        badLine = false;
                    }
                    else if (tgAnzahl >= 3)
                    {
                        line = splittedText[i];
                    }

                    // A line longer than the limit on its own still becomes a single oversized
                    // chunk; if the first line is already too long, an empty chunk is added first.
                    if (currentChunk.Length + line.Length < maxCharCount) //wenn das Einfügen des Strings nicht dazu führt, dass die maximale Länge überschritten wird, wird der String zu dem aktuellen Text hinzugefügt
                    {
                        currentChunk.Append(line);
                    }
                    else //wenn das Einfügen des Strings dazu führt, dass die maximale Länge überschritten wird, wird der aktuelle Text als String abgelegt und der neue wird angefangen
                    {
                        list.Add(currentChunk.ToString());

                        currentChunk.Clear();
                        currentChunk.Append(line);
                    }

                    if (i + 1 != splittedText.Length)
                        currentChunk.Append('\n');

                    // Despite its name, badLine is false exactly for padded lines, and those are
                    // the ones logged.
                    if (!badLine)
                        PELVOVANContainer.CurrentLog.Info(String.Format("Die Zeile \"{0}\" ist unzureichend formatiert und wurde nachträglich in \"{1}\" umgewandelt.", splittedText[i], line));
                }
            }

            // The last chunk is always added, so empty input gives one empty string.
            list.Add(currentChunk.ToString());

            return list;
        }

        /// <summary>This methods creates a list of ReportingGroupAdapationItems based on given edited lines.</summary>
        /// <param name="text">The edited text which contains all lines with corrections.</param>
        /// <param name="editList">The list of edited and ordered EditListItems.</param>
        /// <returns>A list of ReportingGroupAdapationItems.</returns>
        public static List<ReportingGroupAdaptationItem> GetCorrectedRangesWithoutAdaptationContext(string text, IEnumerable<EditListItem> editList)
        {
            return GetCorrectedRanges(text, editList, null);
        }

        /// <summary>This methods creates a list of ReportingGroupAdapationItems based on given edited lines.</summary>
        /// <param name="text">The edited text which contains all lines with corrections.</param>
        /// <param name="editList">The list of edited and ordered EditListItems.</param>
        /// <param name="adaptationContext">The used adaptation context.</param>
        /// <returns>A list of ReportingGroupAdapationItems.</returns>
        public static List<ReportingGroupAdaptationItem> GetCorrectedRanges(string text, IEnumerable<EditListItem> editList, AdaptationContext adaptationContext)
        {
            int startIndex = -1;
            int indexFirst = -1;
            int indexLast = -1;

            List<ReportingGroupAdaptationItem> recognitionItemsPool = new List<ReportingGroupAdaptationItem>();

            Text t = new Text(text);
            List<DocumentWord> words = t.Words;

            // Edits are grouped by character position and handled in text order.
            var edits = editList.GroupBy(item => item.Position).OrderBy(item => item.Key);

            DocumentWord lastWord = null;

            foreach (var allEdits in edits)
            {
                EditListItem deletionEdit = null;

                DocumentWord word = words.Find(item => item.Position == allEdits.Key);
                // An edit position that matches no word start is charged to the word of a
                // preceding no-op edit, otherwise ignored.
                if (word == null) // hat nicht geklappt. Z.B. bei Satzzeichen am Ende.
                {
                    if (lastWord != null)
                        word = lastWord;
                    else
                        continue;
                }
                else
                {
                    deletionEdit = allEdits.FirstOrDefault(on => on.EditType == EditListItem.EditTypes.Deletion);

                    var insertionEdit = allEdits.FirstOrDefault(on => on.EditType == EditListItem.EditTypes.Insertion);
                    // A deletion followed by reinsertion of the same text is no real change and is
                    // skipped.
                    if (deletionEdit != null && insertionEdit != null && deletionEdit.EditedElement.ToString().Trim().Equals(insertionEdit.EditedElement.ToString().Trim()))
                    {
                        lastWord = word;
                        continue;
                    }
                }

                lastWord = null;

                int wordIndex = words.IndexOf(word);

                if (startIndex >= 0)
                {
                    // Edits within three words of the last one extend the current range instead of
                    // starting a new one, e.g. edits at words 10 and 12 give one range.
                    if (wordIndex - startIndex <= 3)
                    {
                        indexLast += wordIndex - startIndex;
                        startIndex = wordIndex;
                        continue;
                    }

                    var item = GetReportingGroupAdaptationItem(t, indexFirst, indexLast, adaptationContext);
                    if (item != null)
                        recognitionItemsPool.Add(item);
                }

                // A new range covers two words before the edit and two after, plus the deleted
                // word; e.g. word 5 gives first 3, length 5.
                indexFirst = Math.Max(0, wordIndex - 2);
                indexLast = wordIndex - indexFirst + 2 + (deletionEdit != null ? 1 : 0);

                startIndex = wordIndex;
            }

            if (indexFirst >= 0)
            {
                var item = GetReportingGroupAdaptationItem(t, indexFirst, indexLast, adaptationContext);
                if (item != null)
                    recognitionItemsPool.Add(item);
            }

            return recognitionItemsPool;
        }

        /// <summary>Gets a single ReportingGroupAdaptationItem based on a range of words.</summary>
        /// <param name="text">The text which contains the the original words.</param>
        /// <param name="index">The words index at which the range starts.</param>
        /// <param name="range">The amount of follwing words in the range.</param>
        /// <param name="adaptationContext">The used adaptation context.</param>
        /// <returns>The created ReportingGroupAdaptationItem.</returns>
        public static ReportingGroupAdaptationItem GetReportingGroupAdaptationItem(Text text, int index, int range, AdaptationContext adaptationContext)
        {
            // The length is clipped to the number of words left, e.g. index 8, range 5, 10 words
            // gives 2.
            int rangeClipped = Math.Min(range, text.Words.Count - index);
            string chunk = text.GetRange(index, rangeClipped);
            ReportingGroupAdaptationItem item = GetReportingGroupAdaptationItem(chunk, adaptationContext);
            if (item == null)
                return null;

            if (item.UnknownWords.Count > 0)
            {
                string leftSurrounding = String.Empty;
                string rightSurrounding = String.Empty;

                int chunkPosition = text.Words[index].Position;

                // Up to 150 characters before the first unknown word; only text before the chunk
                // is used.
                int leftSurroundingPosition = Math.Max(0, chunkPosition + item.UnknownWords[0].Position - 150);
                if (leftSurroundingPosition < chunkPosition)
                {
                    try
                    {
                        leftSurrounding = text.ToString().Substring(leftSurroundingPosition, chunkPosition - leftSurroundingPosition);
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Error(SapiStrings.Error_CreateTextSurroundings, ex);
                    }
                }

                // Up to 150 characters past the last unknown word, limited by the text end; only
                // text after the chunk is used.
                int rightSurroundingPosition = Math.Min(chunkPosition + item.UnknownWords.Last().Position + item.UnknownWords.Last().Grapheme.Length + 150, text.ToString().Length);
                int textEnd = chunkPosition + chunk.Length;
                if (rightSurroundingPosition > textEnd)
                {
                    try
                    {
                        rightSurrounding = text.ToString().Substring(textEnd, rightSurroundingPosition - textEnd);
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Error(SapiStrings.Error_CreateTextSurroundings, ex);
                    }
                }

                item.Surroundings = new Tuple<string, string>(leftSurrounding, rightSurrounding);
            }

            return item;
        }

        /// <summary>Gets a single ReportingGroupAdaptationItem based on a range of words.</summary>
        /// <param name="text">The text which will be converted.</param>
        /// <param name="adaptationContext">The used adaptation context.</param>
        /// <returns>The created ReportingGroupAdaptationItem.</returns>
        public static ReportingGroupAdaptationItem GetReportingGroupAdaptationItem(string text, AdaptationContext adaptationContext)
        {
            List<UnknownWord> unknownWords = new List<UnknownWord>();
            if (adaptationContext == null)
            {
                return new ReportingGroupAdaptationItem(text, unknownWords);
            }

            List<NormalizedDocumentWord> allNormalizedWords=null;
            try
            {
                // Normalize may rewrite the text; the item is built from the rewritten text.
                allNormalizedWords = adaptationContext.Normalize(ref text);
            }
            catch (PELVOVANExceptionBase)
            {
                PELVOVANContainer.CurrentLog.Warn(SapiStrings.Warn_NormalizationFailed);
                // Returns null when normalization or word evaluation fails; callers then skip the
                // range.
                return null;
            }

            foreach (NormalizedDocumentWord normalizedDocumentWord in allNormalizedWords)
            {
                try
                {
                    adaptationContext.EvaluateWord(normalizedDocumentWord, unknownWords);
                }
                catch (PELVOVANExceptionBase ex)
                {
                    PELVOVANContainer.CurrentLog.Warn(String.Format(SapiStrings.Warn_EvaluateWordFailed, normalizedDocumentWord.Grapheme), ex);
                    return null;
                }
            }

            return new ReportingGroupAdaptationItem(text, unknownWords);
        }
    }
}
