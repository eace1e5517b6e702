using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    /// <summary>
    /// The word list of a lexicon blob, stored flat (WordList) or as a trie (WordTrie).
    /// </summary>
    internal interface IWordList
    {
        void Dump(int n, TextWriter writer, int verbosity);

        int GetNumWords();

        int GetNumLmEntries();

        string[] GetWL();

        int GetLwid(string word);

        string GetWord(int lwid);
    }
}
