using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.SapiBlobs;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using SapiWrapperClr;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Provides all adaption functions for an adaption map by using the adaption engine.
    /// </summary>
    sealed internal class AdaptationContext : System.Runtime.ConstrainedExecution.CriticalFinalizerObject, IDisposable
    {
        // Note: appLexPath could  be either a directory or a file path. AdaptOne adapts the correct one according to what kind of data was passed to it.
        readonly string m_AppLexPath;
        readonly string m_AdaptMapID;
        readonly string m_BaseLang;

        readonly string m_TleFilePath;
        private PelvovanAdaptation m_adaptation;

        /// <summary>
        /// Represents an instance of AdaptationEngine. 
        /// </summary>
        /// <param name="tleFilePath">Path to the selected text layout engined (TLE) file.</param>
        /// <param name="taLogFilePath">Path where to save adaptation logs.</param>
        /// <param name="adaptMapGuid">Project identifier.</param>
        /// <param name="appLexPath">Path to the folder or file of the custom lexicon.
        /// <para>
        /// Could be a directory or a file path. AdaptOne adapts the correct one according to what 
        /// kind of data has been passed to it.
        /// </para>
        /// </param>
        public AdaptationContext(string tleFilePath, string taLogFilePath, Guid adaptMapGuid, string appLexPath)
        {
            // If creation or initialization throws, the fields below stay unset and the partly
            // built engine is released before the failure is reported.
            try
            {
                // AdaptationEngine
                m_adaptation = new SapiWrapperClr.PelvovanAdaptation(LogBridge.GetInstance());
                m_adaptation.Initialize(tleFilePath, taLogFilePath, appLexPath);

                m_AppLexPath = appLexPath;
                m_AdaptMapID = adaptMapGuid.ToString();
                m_TleFilePath = tleFilePath;
                // The log file path is stored in m_BaseLang, and InitializeAdaptation passes it
                // back to Initialize as the second argument, so re-creating the engine reuses the
                // same log path.
                m_BaseLang = taLogFilePath;
            }
            catch (Exception e)
            {
                // Dispose also suppresses finalization, so a failed construction does not reach
                // the finalizer and is not reported as a second, not-disposed error.
                Dispose();
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, e);
            }
        }

        /// <summary>
        /// Class finalizer
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly",
            Justification = "Dispose fuse")]
        ~AdaptationContext()
        {
            // The finalizer runs only when Dispose was never called, because Dispose suppresses
            // finalization; it still releases the engine before reporting.
            Dispose();
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        /// <summary>
        /// Releases the adaptation engine.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Null all references related to unmanaged code and alert internal out-of-process wrapper.
        /// </summary>
        /// <param name="isDisposing"></param>
        void Dispose(bool isDisposing)
        {
            // Dispose can run more than once (constructor failure, explicit call, finalizer), so
            // the null check and the reset to null keep the engine from being released twice.
            if (m_adaptation != null)
            {
                m_adaptation.Dispose();
                m_adaptation = null;
            }

            // Release all unreferenced COM-objects.
            NativeMethods.CoFreeUnusedLibraries();
        }

        /// <summary>
        /// Adds text to the current adaptation context.
        /// </summary>
        /// <param name="textToAdd">Text to add to the current adaptation context</param>
        public void AdaptLanguageModel(SapiString textToAdd)
        {
            PELVOVANContainer.CurrentLog.Debug("BEGIN adaptation");

            // Empty or whitespace-only text is logged and skipped without reaching the engine.
            if (string.IsNullOrWhiteSpace(textToAdd.ToString()))
            {
                PELVOVANContainer.CurrentLog.Debug("The text was empty. Skipping it.");
                return;
            }
            // These two constants are used only in the log message below.
            const Int32 adaptSampleWeight = 1;
            const string waveFilePath = "";
            // The limit is inclusive: 7000 characters pass and 7001 throw before anything is added
            // to the engine.
            if (textToAdd.Length > 7000)
            {
                PELVOVANContainer.CurrentLog.Error(
                        $"Text to be adapted must be less than or equal to [{7000}] " +
                        $"chars in length. The text to apdapt has [{textToAdd.Length}] chars.");
                throw new ArgumentException("Text to be adapted is too long.");
            }

            Stopwatch watch = Stopwatch.StartNew();
            // Add the input data to the adaptation utility
            m_adaptation.AddText(textToAdd.ToString());

            PELVOVANContainer.CurrentLog.Debug($"Successfully adapted text [{textToAdd}] to context [{m_AppLexPath}] " +
                string.Format("using BaseLang [{0}], Weight [{1}] in [{2}], [{3}] chars in total.",
                    waveFilePath, adaptSampleWeight, watch.ElapsedMilliseconds, textToAdd.ToString().Length));
            PELVOVANContainer.CurrentLog.Debug("END Adaptation");
        }

        /// <summary>
        /// Normalizes the given text.
        /// </summary>
        /// <returns>List containing the ordered normalized words.</returns>
        public List<NormalizedDocumentWord> Normalize(ref string text)
        {
            // The text is passed by ref because chunks that cannot be normalized are removed from
            // it, and the word offsets that are returned refer to that shortened text.
            List<NormalizedDocumentWord> normalizedList = new List<NormalizedDocumentWord>();

            // processedPosition is the offset of the current chunk in the text; it assumes chunks
            // are separated by exactly one character.
            int processedPosition = 0;
            // break text into reasonable utterances <= 4k chars in length
            List<Text> list = new Text(text).SplitAtWordBorder(4000);
            foreach (Text unnormedText in list)
            {
                // This compares the first 10 characters of the chunk with the text at the expected
                // offset; a mismatch means the splitter changed the text, so the offsets after
                // this point may drift. It only warns.
                if (text.Length > processedPosition + 10 &&
                    unnormedText.ToString().Length > 10 &&
                    unnormedText.ToString().Substring(0, 10) !=
                    text.Substring(processedPosition, 10))
                {
                    PELVOVANContainer.CurrentLog.Warn("The text wasn't correctly splitted into small parts, and has thus been altered.");
                }

                // Convert all non-breaking spaces to standard spaces (yes, they exist in html) so that speed vista will give as back normal words.
                unnormedText.ConvertNonbreakingSpaces();

                List<NormalizedDocumentWord> normalizedWordList;

                // Normalize the text and get a NormalizedText instance containing the result
                try
                {
                    // A null result from Normalize, after an engine exception, passes into
                    // GetNormalizedWordList and is handled by the catch clauses below.
                    string normedText = Normalize(unnormedText.ToString());

                    normalizedWordList = GetNormalizedWordList(unnormedText, normedText);
                }
                catch (PELVOVANTextNormalizationException)
                {
                    // remove non normalizable word and the following space
                    int removeLength = unnormedText.ToString().Length;
                    // The separator after the chunk is removed along with it, but not when the
                    // chunk ends the text. Example: chunk length 20 at offset 0 in a 50-character
                    // text removes 21 characters.
                    if (processedPosition + removeLength < text.Length)
                    {
                        removeLength++;
                    }
                    // processedPosition is not advanced, because the next chunk now starts at the
                    // position the removed chunk occupied.
                    text = text.Remove(processedPosition, removeLength);
                    PELVOVANContainer.CurrentLog.Info($"Removed [{removeLength}] characters from text");
                    continue;
                }
                catch (Exception e)
                {
                    throw new PELVOVANExceptionBase("Couldn't normalize text", e, true);
                }

                // Update the offsets for each word, so that they are relative to the original text
                normalizedWordList.ForEach(n => n.ShiftPosition(processedPosition));
                // The +1 accounts for the single separator between chunks. Example: chunks of 4000
                // and 300 characters get offsets 0 and 4001.
                processedPosition += unnormedText.ToString().Length + 1; // Add offset for the splitted utterance and the space between the utterances

                normalizedList.AddRange(normalizedWordList);
            }

            return normalizedList;
        }

        /// <summary>
        /// Aligns the words of the original text with the words of the normalized text, so each
        /// entry pairs an original word with the normalized words it became.
        /// </summary>
        internal List<NormalizedDocumentWord> GetNormalizedWordList(
            Text currentTextPart,
            string normedText)
        {
            List<NormalizedDocumentWord> normalizedWordList = new List<NormalizedDocumentWord>();

            Text normedParts = new Text(normedText);
            List<DocumentWord> unnormedWords = currentTextPart.Words;  // Words of the unnormalized text
            List<DocumentWord> normalizedWords = null;
            try
            {
                normalizedWords =
                    normedParts.Words; // Words of the normalized text
            }
            catch (Exception e)
            {
                throw new PELVOVANTextNormalizationException("Couldn't parse normalized text.", e, false);
            }

            // A trailing blank word would consume a normalized word with no text to match, so it
            // is dropped.
            if (unnormedWords.Count > 0 && string.IsNullOrWhiteSpace(unnormedWords.Last().Grapheme))
            {
                unnormedWords.RemoveAt(unnormedWords.Count - 1);
            }

            int normedIndex = 0;
            for (int i = 0; i < unnormedWords.Count; i++)
            {
                // Iterate trough all words of the unnormalized text
                DocumentWord currUU = unnormedWords[i]; // Current 'unnormalized unit', can be multiple words

                // Stops early when the normalized words run out, so the remaining original words
                // get no entry.
                if (normedIndex >= normalizedWords.Count)
                {
                    PELVOVANContainer.CurrentLog.Error(
                        $"Current word index [{normedIndex}] is bigger than total words [{normalizedWords.Count}], which should never happen. We will try to fix it. Text is [{currentTextPart.ToString()}] and normed text is [{normedText}].");
                    break;
                }

                DocumentWord currNU = normalizedWords[normedIndex];
                int numberOfNormedWords = 0;

                // 1:1 correlation (standard case)
                if (currUU.Grapheme.Equals(currNU.Grapheme))
                {
                    numberOfNormedWords = 1;
                }
                else // Special case (normalization lead to the fact that more or less words exist)
                {
                    List<string> res = new List<string>();

                    // Get the interpretations
                    try
                    {
                        // Asks the engine for every normalized reading of this single word, then
                        // looks for one that matches the normalized text at normedIndex.
                        List<string> resList = m_adaptation.Normalize(currUU.Grapheme);
                        res.AddRange(resList);
                    }
                    catch (Exception e)
                    {
                        // A failure here is only logged; the word then gets no readings and falls
                        // through to the multi-word search.
                        PELVOVANContainer.CurrentLog.Debug(string.Format("Couldn't normalize the string [{0}] using the PELVOVAN normalizer.", currUU.Grapheme), e);
                    }

                    // Try to match the current sentence with one of the normalized interpretations
                    numberOfNormedWords = GetNumberOfWords(res, normedParts, normedIndex);

                    // If no match is found then try to shorten the unnormalized text by only considering the unnormalized string from 
                    // the first whitespace
                    if (numberOfNormedWords == 0)
                    {
                        // get word offset (max 10 words)
                        int startIndex = normalizedWordList.Count >= 11 ? normalizedWordList[normalizedWordList.Count - 10].Position : 0;
                        string undefinedText = currentTextPart.ToString().Substring(startIndex, currUU.Position - startIndex);

                        int undefinedWordOffset = normalizedWordList.Count >= 11 ? normalizedWordList.Count - 10 : 0;
                        // The normalized form of the same last 10 entries is later cut from the
                        // front of each reading, leaving only the part that belongs to the current
                        // words.
                        string previousNormedText = string.Join(" ", normalizedWordList.GetRange(undefinedWordOffset, normalizedWordList.Count - undefinedWordOffset).Select(ndw => ndw.NormalizedGrapheme));

                        // Combine the given new undefined text with the previously undefined text.
                        for (int j = 1; i < unnormedWords.Count - j + 1; j++)
                        {
                            string unnormedGrapheme = currentTextPart.GetRange(i, j);
                            string text2Normalize = undefinedText + unnormedGrapheme;

                            try
                            {
                                res = new List<string>(m_adaptation.Normalize(text2Normalize));
                            }
                            catch (Exception e)
                            {
                                PELVOVANContainer.CurrentLog.Warn("Couldn't normalize text: " + text2Normalize, e);
                                break;
                            }

                            numberOfNormedWords = GetNumberOfWords(res, normedParts, normedIndex, previousNormedText);

                            // To make sure that we normalize as few words as possible:
                            // First set i to the current word (the multi-word match was found),
                            // When iterating j the unnormalized grapheme is always increased by at least one word.
                            // When the match is found (j) is raised by the same amount as i was initially set to.
                            if (numberOfNormedWords > 0)
                            {
                                // Workaround: The normalizer seems to ignore some normalizations, if unknown words that can't be resolved (example fxdfsfs) are in the input.
                                // Therfore we replace such unnormalizable text by the unnormalized equivalent. Known issues are extraneous acronyms devided by " " and dots!!!.
                                // Since those might not have worked in vista, this is not a regression.
                                currUU = new DocumentWord(currUU.Position, unnormedGrapheme);
                                // Skips the extra original words that were used in the match so
                                // they are not aligned a second time.
                                i += j - 1;
                                break;
                            }
                            else if (j > 10)
                            {
                                // Workaround: Very ugly workaround for bad normalizer behavior. 
                                // Also it will only work for cases where muliple words are interpretated as a single word.
                                numberOfNormedWords = GetNumberOfNormalizedWords(res, normedParts, normedIndex);
                                if (numberOfNormedWords > 0)
                                {
                                    currUU = new DocumentWord(currUU.Position, unnormedGrapheme);
                                    i += j - 1;
                                    break;
                                }

                                PELVOVANContainer.CurrentLog.Warn(string.Format(
                                "Normalizer was trying to combine unnormalized text [{0}] and [{1}]. Interpretations [{3}] didn't match the current text [{2}].",
                                 unnormedGrapheme, undefinedText, previousNormedText, res.Join()));
                                // Normalize(ref) catches this exception type and removes the whole
                                // chunk from the text.
                                throw new PELVOVANTextNormalizationException("Found too many unmatching interpretations. Don't try normalizing more words.", null, false);
                            }
                        }
                    }
                }

                // Add NormalizedUnit
                try
                {
                    // A count of 0 adds no entry for this original word and does not advance
                    // normedIndex.
                    if (numberOfNormedWords > 0)
                    {
                        string tmp = normedParts.GetRange(normedIndex, numberOfNormedWords);
                        NormalizedDocumentWord newNdw = new NormalizedDocumentWord(currUU, tmp);

                        normalizedWordList.Add(newNdw);
                    }
                }
                catch (Exception e)
                {
                    string message = string.Format("Couldn't normalize the word [{0}]", currUU);
                    throw new PELVOVANTextNormalizationException(message, e, true);
                }

                // For each iteration there can be more than one normalized unit for a single unnormalized unit
                normedIndex += numberOfNormedWords;
            }
            return normalizedWordList;
        }

        /// <summary>
        /// Normalizes the text by calling the normalizer of the adaptation engine.
        /// </summary>
        /// <param name="text"> Input text.</param>
        /// <returns> String containing the normalized text.</returns>
        string Normalize(string text)
        {
            // Replace shifted spaces
            text = text.Replace('\xa0', ' ');
            try
            {
                List<string> tmp = m_adaptation.Normalize(text);
                string normalized = tmp.Join();

                return normalized;
            }
            catch (PELVOVANSapiException)
            {
                // Engine errors return null instead of throwing; every other error becomes a
                // normalization exception, which makes the caller drop the chunk.
                return null;
            }
            catch (Exception e)
            {
                throw new PELVOVANTextNormalizationException($"Couldn't normalize the text [{text}].", e, false);
            }
        }

        /// <summary>
        /// Gets the number of words that are matching the normalized text containing the unnormalized texts as well.
        /// </summary>
        /// <param name="normedInterpretations">A list of all normalized interpretations.</param>
        /// <param name="normedText">The normalized text containing the unnormalized text as well.</param>
        /// <param name="normedIndex">The index in the normalized text where the current iteration takes place.</param>
        /// <param name="searchText">The neighboring text to which the interpretation should match.</param>
        /// <returns>The number of words that are matching the given normalized text of an unnormalized text.</returns>
        private int GetNumberOfWords(List<string> normedInterpretations, Text normedText, int normedIndex, string searchText)
        {
            if (searchText.Length == 0)
            {
                return GetNumberOfWords(normedInterpretations, normedText, normedIndex);
            }

            Text searchResult = new Text(searchText);

            for (int i = 0; i < normedInterpretations.Count; i++)
            {
                // Find first incomplete interpretation (assumes that there is at least 50% match between the interpretations and the found pronunciations)
                int initOffset = 0;

                // Search in the table for the current interpretation of the unnormalized text
                // Find the first normalized interpretation that contains the neighboring unnormalized text 
                // (might contain additional normalized text as well)
                // eliminate words from left until search text is part of interpretation

                string searchTextTmp = searchResult.GetRange(initOffset);
                while (!normedInterpretations[i].Contains(searchTextTmp))
                {
                    // assume that at least one half of the words is alignable
                    if (initOffset >= searchResult.Words.Count / 2)
                    {
                        // Setting the reading to empty marks it for the RemoveAll below.
                        normedInterpretations[i] = String.Empty;
                        break;
                    }

                    searchTextTmp = searchResult.GetRange(++initOffset);
                }

                // if there is an interpretation left
                if (!String.IsNullOrEmpty(normedInterpretations[i]))
                {
                    // Remove the neighboring normalized text from the first normalized interpretation, including white spaces
                    int firstIndex = normedInterpretations[i].IndexOf(searchTextTmp, StringComparison.Ordinal);
                    // Everything up to and including the first match of the context is cut off,
                    // leaving only the normalized words for the current original words.
                    normedInterpretations[i] = normedInterpretations[i].Remove(0, firstIndex + searchTextTmp.Length).TrimStart();
                }
            }

            // Remove empty interpretations that didn't match the end of the given search text
            normedInterpretations.RemoveAll(String.IsNullOrEmpty);

            if (normedInterpretations.Count > 0)
            {
                return GetNumberOfWords(normedInterpretations, normedText, normedIndex);
            }

            return 0;
        }

        /// <summary>
        /// Gets the number of words that are matching the normalized text.
        /// </summary>
        /// <param name="normalizedInterpretations">A list of all normalized interpretations.</param>
        /// <param name="normedText">The normalized text containing the unnormalized text as well.</param>
        /// <param name="normedIndex">The index in the normalized text where the current iteration takes place.</param>
        /// <returns>The number of words that are matching the given normalized text.</returns>
        int GetNumberOfWords(IEnumerable<string> normalizedInterpretations, Text normedText, int normedIndex)
        {
            // Returns the word count of the first reading that equals the normalized text at
            // normedIndex. A reading with n spaces counts as n+1 words.
            foreach (var interpretation in normalizedInterpretations)
            {
                int numberOfWords = (interpretation.Count(c => c == ' ') + 1);

                // Look for a matching interpretation
                if (normedIndex + numberOfWords <= normedText.Words.Count &&
                    interpretation == normedText.GetRange(normedIndex, numberOfWords))
                {
                    return numberOfWords;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the number of words that are matching the normalized text, for cases where the normalizer
        /// produced a text that doesn't match any interpretation word by word.
        /// </summary>
        /// <param name="normalizedInterpretations">A list of all normalized interpretations.</param>
        /// <param name="normedText">The normalized text containing the unnormalized text as well.</param>
        /// <param name="normedIndex">The index in the normalized text where the current iteration takes place.</param>
        /// <returns>The number of words that are matching the given normalized text.</returns>
        int GetNumberOfNormalizedWords(IEnumerable<string> normalizedInterpretations, Text normedText, int normedIndex)
        {
            foreach (var interpretation in normalizedInterpretations)
            {
                Text interpretationMessedUp = new Text(interpretation);
                if (interpretationMessedUp.Words.Count > 6 && normedText.Words.Count > normedIndex)
                {
                    // find the text separator (the word that should split the text) and the words belonging to the text separator \
                    // in the given interpretation
                    string textSeparator = interpretationMessedUp.GetRange(interpretationMessedUp.Words.Count / 2);
                    // The window is cut at the end of the normalized text so GetRange stays in
                    // range.
                    string window = normedText.GetRange(normedIndex, Math.Min(interpretationMessedUp.Words.Count * 2, normedText.Words.Count - normedIndex));
                    int index = window.IndexOf(textSeparator, StringComparison.Ordinal);

                    // if the number of words belonging to the text separator of the given interpretation are matching
                    if (index > -1)
                    {
                        string textWindow = window.Substring(0, index + textSeparator.Length);
                        PELVOVANContainer.CurrentLog.Warn($"Non-optimally normalized [{interpretation}] to [{textWindow}].");

                        return new Text(textWindow).Words.Count;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Releases the adaptation engine, if it is loaded.
        /// </summary>
        void DisposeAdaptation()
        {
            if (m_adaptation == null)
            {
                return;
            }

            m_adaptation.Dispose();
            m_adaptation = null;
        }

        /// <summary>
        /// Loads the adaptation engine again, if it isn't loaded.
        /// </summary>
        void InitializeAdaptation()
        {
            if (m_adaptation != null)
            {
                return;
            }

            m_adaptation = new SapiWrapperClr.PelvovanAdaptation(LogBridge.GetInstance());
            m_adaptation.Initialize(m_TleFilePath, m_BaseLang, m_AppLexPath);
        }

        /// <summary>
        /// Add new words to the given app lexicon.
        /// </summary>
        /// <param name="unknownWordsList">List containing unknown words that should be added.</param>
        /// <param name="inventedPronunciationsFolder">Path to the folder holding the autoadd lex information.</param>
        public List<string> AddUnknownWordListToLexicon(List<string> unknownWordsList, string inventedPronunciationsFolder)
        {
            if (unknownWordsList.Count == 0)
            {
                return new List<string>();
            }
            List<string> newWordsList = new List<string>();
            List<string> newInventedWordList = new List<string>();

            // Split up the words into words without digits and words containing digits (y2k)
            foreach (var unknownWord in unknownWordsList)
            {
                // Words containing any digit go to the lexicon-file path; all other words are
                // added by word identification alone.
                if (unknownWord.ToCharArray().Count(Char.IsDigit) > 0)
                {
                    newInventedWordList.Add(unknownWord);
                }
                else
                {
                    newWordsList.Add(unknownWord);
                }
            }

            List<string> addedWords = new List<string>();

            PELVOVANContainer.CurrentLog.Debug("Starting to add new words to the app lexicon...");

            try
            {
                if (newWordsList.Count > 0)
                {
                    addedWords.AddRange(HandleWordIdentification(newWordsList));
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error($"Adding unknown words to lexicon failed with: [{e}]");
            }

            try
            {
                if (newInventedWordList.Count > 0)
                {
                    addedWords.AddRange(HandleAutoAddlexAddition(newInventedWordList, inventedPronunciationsFolder));
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error($"Adding unknown words to lexicon failed with: [{e}]");
            }

            return addedWords;
        }

        /// <summary>
        /// Evaluates all eligible words of the current normalized word and adds them to a list of unknown words if they are interpretable.
        /// </summary>
        /// <param name="currNUWord">The current normalized word.</param>
        /// <param name="unknownWordsList">List that keeps track of unknown words.</param>
        public void EvaluateWord(NormalizedDocumentWord currNUWord, List<UnknownWord> unknownWordsList)
        {
            string[] split = currNUWord.NormalizedGrapheme.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            int offset = 0;
            foreach (string normedUnit in split)
            {
                try
                {
                    // Check if the normalized unit is eligible
                    WordPronounceable isPronounceable = m_adaptation.IsPronounceable(normedUnit);

                    if (isPronounceable != SapiWrapperClr.WordPronounceable.Prono_Undefined)
                    {
                        UnknownWord word = new UnknownWord(currNUWord, UWEligibility.EligibleFlagNotSet);

                        // Singleton normalized units
                        if (currNUWord.Grapheme != normedUnit)
                        {
                            // The search starts after the previous match, so repeated parts map to
                            // later positions in the original word.
                            int start = currNUWord.Grapheme.IndexOf(normedUnit, offset, StringComparison.Ordinal);
                            if (start >= 0)
                            {
                                word.UnknownGrapheme = normedUnit;
                                offset = start + normedUnit.Length;
                            }
                            else
                            {
                                PELVOVANContainer.CurrentLog.Warn($"Adding [{normedUnit}] to unknown word instead of [{currNUWord.Grapheme}] since it was wrongly adapted by SAPI");
                                word.UnknownGrapheme = currNUWord.Grapheme;
                                // Once a part is not found in the original word, the whole word is
                                // recorded once and the remaining parts are skipped.
                                break;
                            }

                        }
                        else
                        {
                            word.UnknownGrapheme = currNUWord.Grapheme;
                        }

                        // check eligibility
                        word.IsEligible = WordEligibilityForAdding(word.UnknownGrapheme);

                        PELVOVANContainer.CurrentLog.Info($"Unknown Word Grapheme -  [{word.UnknownGrapheme}], Eligibility - [{word.IsEligible}]");
                        unknownWordsList.Add(word);
                    }
                }
                catch (PELVOVANSapiException e)
                {
                    string message = $"SAPI exception - determining pronounciable normalized unit [{normedUnit}])";
                    throw new PELVOVANExceptionBase(message, e, true);
                }
            }
        }

        /// <summary>
        /// Gets the phonetics of a provided text.
        /// Currently only supports single Words.
        /// </summary>
        /// <param name="graphemes">Auto Add lexicon informations.</param>
        /// <returns>List of possible phonetics for the queried graphemes.</returns>
        public List<PhoneticTranscription> GetTokenTranscriptions(string graphemes)
        {
            try
            {
                // Only single words are accepted; the exception carries the position of the first
                // space.
                if (graphemes.Contains(" "))
                {
                    int index=graphemes.IndexOf(' ');
                    throw new PELVOVANIllegalSpokenFormException(graphemes, index);
                }
                List<PhoneticTranscription> results = m_adaptation.GetEnginePhonetic(graphemes);
                return results;
            }

            catch (PelvovanEnginePhoneticTranscriptionException)
            {
                // Engine transcription errors are rethrown unchanged; any other error is wrapped.
                throw;
            }
            catch (Exception e)
            {
                throw new PELVOVANExceptionBase(
                    $"Couldn't retrieve a PRS for the text [{graphemes}].", e, true);
            }
        }

        /// <summary>
        /// Queries all phonetics of a given enlisted query. Words are encapsulated.
        /// </summary>
        /// <param name="encapsulatedWordList">List containing all words as specified by grammar/productions.</param>
        /// <param name="speechEngineType">Speech Engine Type.</param>
        /// <param name="safeAppLexPath">protected temporary AppLexPath.</param>
        /// <param name="fullLexiconWords">Lexicon information.</param>
        /// <returns>List of phonetics</returns>
        public string CreatePhoneticAppLex(List<LexiconEntry> encapsulatedWordList, UInt16 speechEngineType, string safeAppLexPath, List<LexiconEntry> fullLexiconWords)
        {
            string result = m_adaptation.CreatePhoneticAppLex(encapsulatedWordList, speechEngineType,
                safeAppLexPath, fullLexiconWords);

            return result;
        }

        /// <summary>
        /// Words shorter than 3 characters, or containing a character rejected by PhoneticsHelper,
        /// are not eligible; the length check runs first.
        /// </summary>
        public static UWEligibility WordEligibilityForAdding(string grapheme)
        {
            if (grapheme.Length < 3)
            {
                PELVOVANContainer.CurrentLog.Info($"String [{grapheme}] was shorter than min. length [{3}] - not eligible.");
                return UWEligibility.NotEligibleTooShort;
            }

            int failureCode;
            if (!PhoneticsHelper.IsValidGrapheme(grapheme, out failureCode))
            {
                PELVOVANContainer.CurrentLog.Info($"String [{grapheme}] contains unsupported Sapi-Character [{failureCode}] - not eligible.");
                return UWEligibility.NotEligibleUnsupportedSapiCharacter;
            }

            return UWEligibility.Eligible;
        }

        /// <summary>
        /// Adds words using word identification.
        /// </summary>
        /// <param name="newWordsList">List of new words that have been typed by the user.</param>
        List<string> HandleWordIdentification(List<string> newWordsList)
        {
            List<string> retList = new List<string>();
            string textToAdd4WordId = GetTextToAdd4WordId(newWordsList);
            // The text is sent twice, separated by a line break.
            string text2Adapt = GetWordIdText2Adapt(textToAdd4WordId);

            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                m_adaptation.AddText(text2Adapt);

                // All words are reported as added only after AddText succeeds; an engine error
                // returns an empty list.
                retList.AddRange(newWordsList);

                PELVOVANContainer.CurrentLog.Debug($"Words [{textToAdd4WordId}] where successfully adapted to context [{m_AppLexPath}] using option Wordidentification in [{watch.ElapsedMilliseconds}], [{text2Adapt.Length}] chars sent.");
            }

            catch (PELVOVANSapiException e)
            {
                PELVOVANContainer.CurrentLog.Error($"Words [{textToAdd4WordId}] couldn't be added to context [{m_AppLexPath}] with wordidentify adaptation, the call failed: {e}");
            }

            return retList;
        }

        /// <summary>
        /// Gets text to be adapted.
        /// </summary>
        /// <param name="textToAdd4WordId">textToAdd4WordId.</param>
        /// <returns>Text to adapt.</returns>
        string GetWordIdText2Adapt(string textToAdd4WordId)
        {
            // The words are adapted twice, separated by a line break
            StringBuilder text2Adapt = new StringBuilder();
            text2Adapt.Append(textToAdd4WordId);
            text2Adapt.Append('\n');
            text2Adapt.Append(textToAdd4WordId);
            return text2Adapt.ToString();
        }

        /// <summary>
        /// Gets the text to be adapted into word identification.
        /// </summary>
        /// <param name="newWordsList">lList of new words.</param>
        /// <returns>The text to be adapted using word identification.</returns>
        string GetTextToAdd4WordId(List<string> newWordsList)
        {
            string textToAdd4WordId = newWordsList.Join();

            return textToAdd4WordId;
        }

        /// <summary>
        /// Add unknown words to the given app lexicon using AutoAdd Lex.
        /// </summary>
        /// <param name="unknownWordsListWithoutDigits"> AutoAdd lexicon entries .</param>
        /// <param name="autoAddlexInformationPath">Path to the folder of the auto add lex information file.</param>
        /// <returns>The words that were added.</returns>
        List<string> HandleAutoAddlexAddition(List<string> unknownWordsListWithoutDigits, string autoAddlexInformationPath)
        {
            List<String> retList = new List<string>();

            // Check if a auto add lex information file is provided
            if (string.IsNullOrEmpty(autoAddlexInformationPath) || !Directory.Exists(autoAddlexInformationPath))
            {
                // A missing folder returns an empty list without any error.
                return retList;
            }

            string autoAddLexInformationFilePath = $@"{autoAddlexInformationPath}/autoaddlex_info.bin";
            string autoAddLexInformationFilePathBackup = $@"{autoAddlexInformationPath}/autoaddlex_info_backup.bin";
            string tmpBlob = $@"{autoAddlexInformationPath}/tmpaddlex_test.bin";

            try
            {
                if (File.Exists(autoAddLexInformationFilePathBackup))
                {
                    PELVOVANContainer.CurrentLog.Warn("Deleting old autoadd lex backup.");
                    File.Delete(autoAddLexInformationFilePathBackup);
                }

                // make backup in case autoadd lex fails somewhere
                File.Copy(autoAddLexInformationFilePath, autoAddLexInformationFilePathBackup);
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error($"Could not make a backup of the autoadd lexicon file, aborting in order to assure consistency of the autoaddlex module. Cause: {e}");
                // No changes are made unless a fresh backup exists.
                return retList;
            }

            string autoAddLexText = GetTextToAdd4WordId(unknownWordsListWithoutDigits);
            string unambigousAdaptationText = GetWordIdText2Adapt(autoAddLexText);
            // First apply a standard word identification to the text we added so far
            try
            {
                m_adaptation.AddText(unambigousAdaptationText);
            }
            catch (PELVOVANSapiException e)
            {
                PELVOVANContainer.CurrentLog.Error($"Words [{autoAddLexText}] couldn't be added to context [{m_AppLexPath}] with wordidentify adaptation, the call failed: {e}");
                return retList;
            }

            try
            {
                // Release the engine, so that the blob can be opened
                DisposeAdaptation();
                using (var blobStream = new FileStream(autoAddLexInformationFilePath, FileMode.Open))
                {
                    PELVOVANContainer.CurrentLog.Debug("Loading the autoadd lex blob.");
                    var blob = new TPC(blobStream);
                    PELVOVANContainer.CurrentLog.Debug("Reading the unigrams of the autoadd lex blob.");

                    // Generate a mapping from words to counts
                    var currLexiconMap = blob.GetUnigrams();
                    PELVOVANContainer.CurrentLog.Debug("Read the unigrams of the autoadd lex blob.");

                    // Make sure there aren't any shenanigans failing to load units from the original blob
                    if (currLexiconMap.Count == 0)
                    {
                        string msg = "Failed to read the original blob while adding [" + unknownWordsListWithoutDigits.Count + "] words! It had no entries of type TPC_UNIT!";
                        PELVOVANContainer.CurrentLog.Error(msg);
                        File.Copy(autoAddLexInformationFilePathBackup, autoAddLexInformationFilePath, true);
                        InitializeAdaptation();
                        return retList;
                    }
                    var strCurrLexWords = currLexiconMap.Select(ezb => ezb.Word).ToList();
                    PELVOVANContainer.CurrentLog.Debug(String.Format("Pushed autoAddLexText [{0}] to unitDomain app lexicon.\noriginal autoaddlex-TPC blob has words [{1}].\nthe lexicon currently holds these counts [{2}].",
                        autoAddLexText, string.Join(", ", strCurrLexWords), string.Join(", ", currLexiconMap.Select(eze => eze.Cnt))));

                    // Set each word without count to count four.
                    foreach (var unknownWord in unknownWordsListWithoutDigits)
                    {
                        PELVOVANContainer.CurrentLog.Debug($"Trying to update lexicon for word [{unknownWord}].");

                        var idx = currLexiconMap.FindIndex(ezf => ezf.Word == unknownWord);

                        // Idx found: adapt to injected count.
                        if (idx >= 0)
                        {
                            uint currCount = currLexiconMap[idx].Cnt;

                            // Only a count of 0 is raised, and it is set to 4; a count already
                            // above 0 is kept.
                            if (currCount == 0)
                            {
                                bool allOkaisu = blob.SetUnigramCount(unknownWord, 4);
                                if (allOkaisu)
                                {
                                    continue;
                                }

                                string msg = $"Couldn't set count for unknown word [{unknownWord}].";

                                PELVOVANContainer.CurrentLog.Error(msg);

                                // restore old backup since we failed to update the lexicon
                                File.Copy(autoAddLexInformationFilePathBackup, autoAddLexInformationFilePath, true);
                                InitializeAdaptation();
                                return retList;
                            }

                            // Otherwise, just log that no changes to the corresponding record are in order.
                            PELVOVANContainer.CurrentLog.Warn($"Word [{unknownWord}] already has higher count [{currCount}], not overriding it with word identification!");
                        }

                        // Cannot find the word. Bail, as we have no records in the blob for the unknown word.
                        else
                        {
                            string msg = $"Couldn't find word [{unknownWord}] in the TLE units map.";

                            PELVOVANContainer.CurrentLog.Error(msg);
                            File.Copy(autoAddLexInformationFilePathBackup, autoAddLexInformationFilePath, true);
                            InitializeAdaptation();
                            return retList;
                        }
                    }

                    if (File.Exists(tmpBlob))
                    {
                        PELVOVANContainer.CurrentLog.Warn("Deleting old temporary autoadd lex blob.");
                        File.Delete(tmpBlob);
                    }
                    // Saving to a temporary file first keeps the working file intact if the save
                    // fails.
                    using (var withblock = new FileStream(tmpBlob, FileMode.Create))
                    {
                        blob.Save(withblock);
                    }
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error($"Updating the autoadd lex blob failed with [{e}]. Restoring [{autoAddLexInformationFilePath}] from backup.");
                File.Copy(autoAddLexInformationFilePathBackup, autoAddLexInformationFilePath, true);
                InitializeAdaptation();
                return retList;
            }

            try
            {
                // Wait a little before replacing the working autoaddlex information file
                Thread.Sleep(100);
                // The new file is copied in, the text is adapted again with it loaded, and then
                // the same temporary file is copied in once more with the engine released.
                File.Copy(tmpBlob, autoAddLexInformationFilePath, true);
                InitializeAdaptation();
                try
                {
                    m_adaptation.AddText(unambigousAdaptationText);
                }
                catch (PELVOVANSapiException e)
                {
                    PELVOVANContainer.CurrentLog.Error($"Words [{autoAddLexText}] couldn't be added to context [{m_AppLexPath}] with wordidentify adaptation, the call failed: {e}");
                    File.Copy(autoAddLexInformationFilePathBackup, autoAddLexInformationFilePath, true);
                    InitializeAdaptation();
                    return retList;
                }

                //close adaptation
                DisposeAdaptation();
                Thread.Sleep(100);
                File.Copy(tmpBlob, autoAddLexInformationFilePath, true);
                File.Delete(tmpBlob);

                InitializeAdaptation();
            }
            catch (Exception e)
            {
                // Can't replace the blob!
                PELVOVANContainer.CurrentLog.Error($"ERROR: Failed to replace [{autoAddLexInformationFilePath}]: {e}");

                // Restore applex from backup
                File.Copy(autoAddLexInformationFilePathBackup, autoAddLexInformationFilePath, true);

                InitializeAdaptation();
                return retList;
            }

            PELVOVANContainer.CurrentLog.Debug($"Successfully added [{autoAddLexText}] to lexicon [{m_AppLexPath}].");

            try
            {
                // The backup is removed only after success; a failure here is just a warning.
                File.Delete(autoAddLexInformationFilePathBackup);
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Warn($"Unable to remove file [{autoAddLexInformationFilePathBackup}]: {e}");
            }

            retList.AddRange(unknownWordsListWithoutDigits);
            return retList;
        }
    }
}
