// Stand-in for SapiWrapperClr.PelvovanAdaptation and WordPronounceable (the C++/CLI adaptation and
// text normalizer of the engine). No engine runs here: the text handed in is kept, the normalizer
// gives the text back with its blanks collapsed as its one reading, and the engine has no
// pronunciations of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVOVAN.Common;

namespace SapiWrapperClr
{
    /// <summary>
    /// Whether the engine can pronounce a word.
    /// </summary>
    public enum WordPronounceable
    {
        Prono_Undefined = 0,
        Prono_Pronounceable = 1,
    }

    public class PelvovanAdaptation : IDisposable
    {
        private readonly IPelvovanLog log;
        private readonly List<string> adaptedTexts = new List<string>();
        private bool initialized;

        public PelvovanAdaptation(IPelvovanLog log)
        {
            this.log = log;
        }

        private string TleFilePath { get; set; }

        private string LogFilePath { get; set; }

        private string AppLexPath { get; set; }

        public void Initialize(string tleFilePath, string logFilePath, string appLexPath)
        {
            this.TleFilePath = tleFilePath;
            this.LogFilePath = logFilePath;
            this.AppLexPath = appLexPath;
            this.initialized = true;
        }

        public void AddText(string text)
        {
            this.CheckInitialized();
            this.adaptedTexts.Add(text);
        }

        public List<string> Normalize(string text)
        {
            this.CheckInitialized();
            return new List<string> { string.Join(" ", text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) };
        }

        /// <summary>
        /// A word of letters (with inner hyphens or apostrophes) can be pronounced; anything else is undefined.
        /// </summary>
        public WordPronounceable IsPronounceable(string word)
        {
            this.CheckInitialized();
            bool letters = !string.IsNullOrEmpty(word)
                && char.IsLetter(word[0])
                && word.All(c => char.IsLetter(c) || c == '-' || c == '\'');
            return letters ? WordPronounceable.Prono_Pronounceable : WordPronounceable.Prono_Undefined;
        }

        public List<PhoneticTranscription> GetEnginePhonetic(string grapheme)
        {
            this.CheckInitialized();
            return new List<PhoneticTranscription>();
        }

        public string CreatePhoneticAppLex(List<LexiconEntry> wordList, ushort speechEngineType, string appLexPath, List<LexiconEntry> fullLexiconWords)
        {
            this.CheckInitialized();
            return PelvovanPhoneticLexicon.WriteAppLex(wordList, appLexPath);
        }

        public void Dispose()
        {
            this.initialized = false;
        }

        private void CheckInitialized()
        {
            if (!this.initialized)
            {
                throw new PELVOVANSapiException("The adaptation engine is not initialized.", PelvovanRecognizer.RecognizerNotActiveErrorCode);
            }
        }
    }
}
