using System.Collections.Generic;
using System.IO;

namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>
    /// Formats recognized words into text: it returns the replacements to apply to the word list and
    /// the formatted phrase.
    /// </summary>
    public interface IFormatter
    {
        void Initialize(TextReader ldmLanguageModel, TextReader xResource);

        void SetCursorSurroundings(string textCursorSurrounding, int cursorPosInPhrase);

        List<Replacement> Format(List<string> words, out string phrase);
    }
}
