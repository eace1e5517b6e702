using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common.SapiBlobs;
using PELVOVAN.Internal.Core.Exceptions;

namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// Spoken forms, graphemes and phonetic transcriptions of unknown words: validation, the
    /// transcriptions of a spoken form from the adaptation engine, and the language of an
    /// application lexicon.
    /// </summary>
    internal static class PhoneticsHelper
    {
        /// <summary>
        /// Spoken forms are separated as those of text blocks are.
        /// </summary>
        private static readonly char[] SpokenFormSeparators = new char[] { ',', ';' };

        /// <summary>
        /// The words of one spoken form are separated by blanks.
        /// </summary>
        private static readonly char[] WordSeparators = new char[] { ' ' };

        /// <summary>
        /// Characters the engine's lexicon does not take in a grapheme: the SAPI word markup
        /// "/display/lexical/pronunciation;" and its escape character.
        /// </summary>
        private static readonly char[] SapiReservedCharacters = new char[] { '/', '\\', ';' };

        /// <summary>
        /// Upper bound of the transcriptions one spoken form may combine from its words.
        /// </summary>
        private const int MaxCombinations = 1000;

        /// <summary>
        /// The spoken forms of a list, trimmed, empty entries left out.
        /// </summary>
        public static string[] SplitSpokenForms(string spokenForms)
        {
            return (spokenForms ?? string.Empty)
                .Split(SpokenFormSeparators)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Each spoken form of the list may hold letters, '-', '\'' and blanks between its words.
        /// </summary>
        /// <exception cref="PELVOVANIllegalSpokenFormException">A spoken form holds another character.</exception>
        public static void ValidateSpokenForms(string spokenForms)
        {
            foreach (string spokenForm in SplitSpokenForms(spokenForms))
            {
                for (int index = 0; index < spokenForm.Length; index++)
                {
                    char character = spokenForm[index];
                    if (!(char.IsLetter(character) || character == '-' || character == '\'' || character == ' '))
                    {
                        throw new PELVOVANIllegalSpokenFormException(spokenForm, index);
                    }
                }
            }
        }

        /// <summary>
        /// A grapheme is valid for the engine when it holds no blank, control or SAPI markup
        /// character; failureCode is then the code of the first such character, else 0.
        /// </summary>
        public static bool IsValidGrapheme(string grapheme, out int failureCode)
        {
            foreach (char character in grapheme)
            {
                if (char.IsWhiteSpace(character) || char.IsControl(character) || SapiReservedCharacters.Contains(character))
                {
                    failureCode = character;
                    return false;
                }
            }

            failureCode = 0;
            return true;
        }

        /// <summary>
        /// The transcriptions of one spoken form: every combination of the engine transcriptions
        /// of its words, in the engine's order, at most maxNbest of them (-1: all).
        /// </summary>
        /// <exception cref="PELVOVANTranscriptionInvalidArgumentException">No context, no spoken form or maxNbest 0.</exception>
        /// <exception cref="PELVOVANInvalidPronunciationException">The engine has no pronunciation for a word.</exception>
        /// <exception cref="PELVOVANTranscriptionTooManyCombinationsException">The words combine to more than MaxCombinations transcriptions.</exception>
        /// <exception cref="PELVOVANPronunciationTooLongException">A transcription is longer than maxSingle.</exception>
        public static List<string> GetPhoneticTranscriptions(AdaptationContext adaptationContext, string spokenForm, int maxNbest, int maxSingle)
        {
            if (adaptationContext == null)
            {
                throw new PELVOVANTranscriptionInvalidArgumentException("no adaptation context");
            }

            if (string.IsNullOrWhiteSpace(spokenForm))
            {
                throw new PELVOVANTranscriptionInvalidArgumentException("empty spoken form");
            }

            if (maxNbest == 0)
            {
                throw new PELVOVANTranscriptionInvalidArgumentException("maxNbest is 0");
            }

            ValidateSpokenForms(spokenForm);

            List<List<string>> perWord = new List<List<string>>();
            long combinations = 1;
            foreach (string word in spokenForm.Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                List<string> pronunciations = adaptationContext.GetTokenTranscriptions(word)
                    .Select(t => t.Pronunciation)
                    .Distinct()
                    .ToList();
                if (pronunciations.Count == 0 || pronunciations.Any(string.IsNullOrWhiteSpace))
                {
                    throw new PELVOVANInvalidPronunciationException(word, pronunciations.FirstOrDefault(string.IsNullOrWhiteSpace));
                }

                combinations *= pronunciations.Count;
                if (combinations > MaxCombinations)
                {
                    throw new PELVOVANTranscriptionTooManyCombinationsException(spokenForm, combinations, MaxCombinations);
                }

                perWord.Add(pronunciations);
            }

            List<string> result = new List<string> { string.Empty };
            foreach (List<string> pronunciations in perWord)
            {
                result = result.SelectMany(head => pronunciations.Select(p => head.Length == 0 ? p : head + " " + p)).ToList();
            }

            if (maxNbest > 0 && result.Count > maxNbest)
            {
                result = result.Take(maxNbest).ToList();
            }

            foreach (string pronunciation in result)
            {
                if (pronunciation.Length > maxSingle)
                {
                    throw new PELVOVANPronunciationTooLongException(pronunciation, pronunciation.Length, maxSingle);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the language of an application lexicon file, in its language table and in its
        /// words that have pronunciations.
        /// </summary>
        /// <exception cref="PELVOVANApplicationLexiconLanguageException">The file cannot be read or written.</exception>
        public static void PatchApplicationLexiconLanguage(string appLexFileName, ushort languageId)
        {
            try
            {
                AppLex appLex;
                using (FileStream stream = File.OpenRead(appLexFileName))
                {
                    appLex = new AppLex(stream);
                }

                appLex.SetLangID(languageId, false);

                using (FileStream stream = File.Create(appLexFileName))
                {
                    appLex.Save(stream);
                }
            }
            catch (Exception e)
            {
                throw new PELVOVANApplicationLexiconLanguageException("PatchApplicationLexiconLanguage", languageId, e);
            }
        }
    }
}
