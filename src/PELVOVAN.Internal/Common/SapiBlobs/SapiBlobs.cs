/*
 * Reads two binary word-list layouts from a stream and serves their words and LM IDs through
 * IWordList. WordList reads a zero marker, a count, an offset table and one Unicode string per
 * offset, checking that each string starts at its offset. WordTrie reads a magic string, a header,
 * encoding parameters, a symbol table, two offset tables, a packed node byte array and two LM
 * tables. Its lookups decode the packed bytes again with BuildArray and walk the nodes
 * depth-first, children before later siblings, so a word's rank in that walk indexes lmPostOrder.
 * XorStream inverts bytes with XOR 0xff as they pass through a wrapped stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;


namespace PELVOVAN.Internal.Common.SapiBlobs
{
    /// <summary>
    /// Holds the flat layout fully decoded: the constructor reads and keeps the whole word array,
    /// and only GetNumWords, GetWL and Dump return without throwing.
    /// </summary>
    internal class WordList : IWordList
    {
        public WordList(Stream stream)
        {
            // The reader's text encoding is UTF-16 little-endian, which is why word offsets below
            // are counted in 2-byte units.
            SapiResourcesBinaryReader reader = new SapiResourcesBinaryReader(stream, Encoding.Unicode);

            // The first Int32 must be zero; any other value makes the stream unreadable as this
            // layout.
            int n = reader.ReadInt32();
            if (n != 0)
            {
                throw reader.FormatException();
            }

            n = reader.ReadInt32();
            // The count is rejected if it is negative or if, on a seekable stream, 8 bytes per
            // word would not fit in the remaining bytes; e.g. 80 bytes left allows at most 10. The
            // int.MaxValue - 18 bound keeps 18 + n below from overflowing.
            if (IsCountInvalid(stream, reader.Position, n, 8) || n > int.MaxValue - 18)
            {
                throw reader.FormatException();
            }
            // Allocated even when n is 0, so an empty list still yields an empty array, and
            // lmOffsets then stays null.
            words = new string[n];
            if (n > 0)
            {
                // The extra entry is the end offset of the last word, which is checked after the
                // loop.
                uint[] wordOffsets = reader.ReadUInt32(n + 1);       // n words, plus one
                // Reads 18 + n Int32 values, which only Dump prints.
                lmOffsets = reader.ReadInt32(18 + n);

                // Offsets count UTF-16 units from the byte just after the two tables, hence the
                // factor 2 below: if the first word consumes 6 bytes, the next offset must be 3.
                long start = reader.Position;
                for (int i = 0; i < words.Length; ++i)
                {
                    if (reader.Position - start != 2 * wordOffsets[i])
                    {
                        throw reader.FormatException();
                    }
                    // Each read must leave the reader exactly at the next recorded offset, so the
                    // strings must be contiguous and in offset order.
                    words[i] = reader.ReadStringUnicode();
                }
                // Rejects extra or missing bytes after the last word by comparing the position
                // with the sentinel offset.
                if (reader.Position - start != 2 * wordOffsets[words.Length])
                {
                    throw reader.FormatException();
                }
            }
        }

        /// <summary>
        /// Prints each LM offset and then each word, one per line and without indentation; the
        /// header and item-count lines around them appear only above verbosity 1, indented n + 1
        /// levels.
        /// </summary>
        public void Dump(int n, TextWriter writer, int verbosity)
        {
            if (verbosity > 1)
            {
                Indent(n + 1, writer);
                writer.WriteLine("blw list:");
            }

            if (lmOffsets != null)
            {
                for (int i = 0; i < lmOffsets.Length; ++i)
                {
                    writer.WriteLine("blw lm offset[{0}]={1}", i, lmOffsets[i]);
                }
            }

            for (int i = 0; i < words.Length; ++i)
            {
                writer.WriteLine("<word>{0}</word>", words[i]);
            }

            if (verbosity > 1)
            {
                Indent(n + 1, writer);
                writer.WriteLine("blw list: {0} items", words.Length);
            }
        }

        public int GetNumWords()
        {
            return words == null ? 0 : words.Length;
        }

        public int GetNumLmEntries()
        {
            PELVOVANContainer.CurrentLog.Error("sblbw not implemented");
            throw new NotImplementedException();
        }

        public string[] GetWL()
        {
            // Returns the stored array itself, so a caller that changes its elements changes this
            // list.
            return words;
        }

        public int GetLwid(string word)
        {
            PELVOVANContainer.CurrentLog.Error("sblbw not implemented");
            throw new NotImplementedException();
        }

        public string GetWord(int lwid)
        {
            PELVOVANContainer.CurrentLog.Error("sblbw not implemented");
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes two spaces per level; an n of 0 or less writes nothing.
        /// </summary>
        private static void Indent(int n, TextWriter writer)
        {
            for (int i = 0; i < n; ++i)
            {
                writer.Write("  ");
            }
        }

        private static bool IsCountInvalid(Stream stream, long position, long count, int elementSize)
        {
            // A negative count is always invalid; the size limit applies only when the stream is
            // seekable. Example: Length 100, position 20 and element size 8 give (100 - 20) / 8 =
            // 10, so a count of 11 is rejected.
            return count < 0 || (stream.CanSeek && count > (stream.Length - position) / elementSize);
        }

        /// <summary>
        /// Words in stored order; only the constructor assigns this field.
        /// </summary>
        private string[] words;
        /// <summary>
        /// Null when the count is 0; otherwise holds 18 + n values that only Dump uses.
        /// </summary>
        private int[] lmOffsets;
    }

    /// <summary>
    /// Keeps the trie in its packed byte form and decodes it whenever a lookup needs it; besides
    /// the word cache, the fields the constructor reads are all that later calls use.
    /// </summary>
    internal class WordTrie : IWordList
    {
        public WordTrie(Stream stream)
        {
            SapiResourcesBinaryReader reader = new SapiResourcesBinaryReader(stream, Encoding.Unicode);

            // The eight tag bytes are read as UTF-8 text and must match the expected tag before
            // anything else is parsed.
            string magic = reader.ReadStringUTF8(8);
            if (!magic.Equals("MSSTrieW"))
            {
                throw reader.FormatException();
            }

            // Reads the fixed 52-byte header; BinaryReader reads each field as little-endian.
            header = new BTrieHeader(reader);
            // The stored node offset also spans the symbol, child-offset and terminal-flag tables
            // at 4 bytes per entry. After subtracting those, the value minus 48 must equal the
            // encoding parameter bytes checked below; e.g. three flat encodings read no bytes, so
            // the adjusted offset must be exactly 48.
            header.NodeOffset = header.NodeOffset - 4 * (header.SymbolCount + header.ChildOffsetCount + header.TerminalFlagsCount);

            long headerStart = reader.Position;
            // Each ByteEncoding reads 0, 4 or 8 parameter bytes, depending on its method number.
            symbolEncoding = new ByteEncoding(reader, header.SymbolEncoding);
            childOffsetEncoding = new ByteEncoding(reader, header.ChildOffsetEncoding);
            terminalFlagsEncoding = new ByteEncoding(reader, header.TerminalFlagsEncoding);
            if (headerStart + header.NodeOffset - 48 != reader.Position)
            {
                throw reader.FormatException();
            }

            // Holds one 32-bit entry per symbol, with the character in the low half and the node
            // flags in the high half.
            edgeLabels = new EncodedSymbol(reader, header.SymbolCount);
            // The offset tables stay null when their counts are 0; BuildArray checks every index
            // against these counts before indexing.
            if (header.ChildOffsetCount > 0)
            {
                childOffsets = reader.ReadUInt32(header.ChildOffsetCount);
            }
            if (header.TerminalFlagsCount > 0)
            {
                terminalFlags = reader.ReadUInt32(header.TerminalFlagsCount);
            }
            // The node byte count must fit in an int for ReadBytes and must not exceed the bytes
            // left in a seekable stream.
            if (header.NodeCount > int.MaxValue || IsCountInvalid(stream, reader.Position, header.NodeCount, 1))
            {
                throw reader.FormatException();
            }
            nodes = reader.ReadBytes((int)header.NodeCount);
            // Element size 8 covers the two Int32 arrays of lmEntries values each that are read
            // next.
            lmEntries = reader.ReadInt32();
            if (IsCountInvalid(stream, reader.Position, lmEntries, 8))
            {
                throw reader.FormatException();
            }
            lmWordOffset = reader.ReadInt32(lmEntries);
            // lmPostOrder maps a word's rank in the depth-first walk to the LM ID that GetLwid
            // returns and that keys GetWord's cache.
            lmPostOrder = reader.ReadInt32(lmEntries);
            lmRoot = reader.ReadUInt32();
        }

        /// <summary>
        /// Output grows with verbosity: above 1 it shows the header, encodings and symbol count;
        /// above 2 every symbol; above 4 the raw tables, node bytes and LM entries. At any
        /// verbosity it then rebuilds the trie and lists every word with its LM ID, and an
        /// exception in that part is logged, not thrown.
        /// </summary>
        public void Dump(int n, TextWriter writer, int verbosity)
        {
            if (verbosity > 1)
            {
                Indent(n, writer);
                writer.WriteLine("Trie header: magic {0}, node offset {1}, node count {2}, lmEntries {3}", header.Magic, header.NodeOffset, header.NodeCount, lmEntries);

                Indent(n, writer);
                writer.WriteLine("edge labels count {0}, child offsets count {1}, terminal flags count {2}, letter count {3}", header.SymbolCount, header.ChildOffsetCount, header.TerminalFlagsCount, header.TermListCount);

                Indent(n, writer);
                writer.WriteLine("tree offset {0}, child offset magnitude {1}, lm offset {2}, lm word offset {3}, edge labels encoding {4}, child offsets encoding {5}, terminal flags encoding {6}, letter encoding {7}",
                    header.TreeOffset, header.ChildOffsetMagnitude, header.LmOffset, header.LmWordOffset, header.SymbolEncoding, header.ChildOffsetEncoding, header.TerminalFlagsEncoding, header.TermListEncoding);

                Indent(n, writer);
                writer.WriteLine("encodings: {0}, {1}, {2}", symbolEncoding.ToString(), childOffsetEncoding.ToString(), terminalFlagsEncoding.ToString());

                Indent(n, writer);
                writer.WriteLine("Symbols: n={0}", header.SymbolCount);
                if (verbosity > 2)
                {
                    for (uint i = 0; i < header.SymbolCount; ++i)
                    {
                        Indent(n + 1, writer);
                        writer.WriteLine("sym[{0}] = <{1}> {2}", i, edgeLabels.GetCharacter(i), edgeLabels.GetFrequency(i));
                    }
                }

                if (verbosity > 4)
                {
                    Indent(n, writer);
                    // DumpUint gives a one-line summary of label, count, minimum and maximum, or
                    // an empty tag when the count is 0.
                    writer.WriteLine("<word>{0}</word>", DumpUint("n", childOffsets, header.ChildOffsetCount));
                    for (uint i = 0; i < header.ChildOffsetCount; ++i)
                    {
                        Indent(n + 1, writer);
                        writer.WriteLine("childOff[{0}] = {1}", i, childOffsets[i]);
                    }

                    Indent(n, writer);
                    writer.WriteLine("<word>{0}</word>", DumpUint("n", terminalFlags, header.TerminalFlagsCount));
                    for (uint i = 0; i < header.TerminalFlagsCount; ++i)
                    {
                        Indent(n + 1, writer);
                        writer.WriteLine("termFlag[{0}] = {1}", i, terminalFlags[i]);
                    }

                    Indent(n, writer);
                    writer.WriteLine("Nodes: {0}", header.NodeCount);
                    for (uint i = 0; i < header.NodeCount; ++i)
                    {
                        Indent(n + 1, writer);
                        // Shows each raw node byte and, when its value is below SymbolCount, also
                        // the symbol at that index.
                        writer.Write("node[{0}] = {1}/{2}", i, nodes[i], nodes[i]);
                        if (nodes[i] < header.SymbolCount)
                        {
                            writer.Write(" ({0}|{1})", edgeLabels.GetCharacter(nodes[i]), edgeLabels.GetFrequency(nodes[i]));
                        }
                        writer.WriteLine();
                    }

                    Indent(n, writer);
                    writer.WriteLine("<word>{0}</word>", DumpInt("n", lmWordOffset, lmEntries));

                    Indent(n, writer);
                    writer.WriteLine("<word>{0}</word>", DumpInt("n", lmPostOrder, lmEntries));

                    for (uint i = 0; i < lmEntries; ++i)
                    {
                        Indent(n + 1, writer);
                        // A set top bit is shown as the negated low 31 bits, so 0x80000005 prints
                        // as -5; other entries print unchanged.
                        writer.WriteLine("lm[{0}]: offsets {1}, order {2}",
                            i,
                            ((lmWordOffset[i] & 0x80000000) != 0 ? -(int)(lmWordOffset[i] ^ 0x80000000) : lmWordOffset[i]),
                            lmPostOrder[i]);
                    }
                }
            }

            // Decoding and the word walk sit inside this try, so a malformed trie ends the dump
            // with a logged error rather than an exception.
            try
            {
                // Build node array
                TrieNode[] nodeArray = BuildArray();

                // terminals
                if (verbosity > 1)
                {
                    Indent(n + 1, writer);
                    writer.WriteLine("blw list:");
                }

                // Walks from node 0 with an empty prefix and rank 0, writing each word as its LM
                // ID, a colon, a '<' and the word; the return value is the total number of words.
                int count = TrackLmwIds(nodeArray, 0, String.Empty, 0, writer);
                
                if (verbosity > 1)
                {
                    Indent(n + 1, writer);
                    writer.WriteLine("blw list: {0} items", count);
                }

                // Verify that the LMW IDs are in the right place
                for (uint i = 0; i < lmEntries; ++i)
                {
                    // For an entry whose post-order value is a valid index but whose word-offset
                    // entry does not point back at it, follows the chain of top-bit jump entries
                    // and prints each hop. The mask keeps the low 32 bits, so 0x80000005 leads to
                    // index 5; a hop out of range throws and is caught below.
                    if (lmPostOrder[i] >= 0 && lmPostOrder[i] < lmEntries && lmWordOffset[lmPostOrder[i]] != i)
                    {
                        long pos = lmPostOrder[i];
                        while ((lmWordOffset[pos] & 0x80000000) != 0)
                        {
                            pos = (lmWordOffset[pos] ^ 0x80000000) & (long)0xffffffff;
                            writer.WriteLine("bwl: jmp {0} -> {1}", pos, lmPostOrder[i]);
                            writer.WriteLine("bwl: order {0} -> {1}", lmPostOrder[i], pos);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Caught exception while dumping SLGBTRIE", e);
            }
        }

        public int GetNumWords()
        {
            // Returns the header's word count without decoding; BuildArray rejects a trie whose
            // terminal count differs, but this getter does not run that check.
            return header.TermListCount;
        }

        public int GetNumLmEntries()
        {
            return lmEntries;
        }

        public string[] GetWL()
        {
            // start root node as first node (node[0])
            try
            {
                // Decodes again on every call; nothing from an earlier call is reused.
                TrieNode[] nodeArray = BuildArray();
                // Sized from the header; BuildArray has already confirmed that the trie holds
                // exactly this many terminals, so every rank in the walk is a valid index.
                string[] wordList = new string[header.TermListCount];

                TrackAllWordsNodeArray(nodeArray, 0, String.Empty, 0, wordList);

                return wordList;
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Caught exception while fetching word list from SGBTRIE", e);
            }
            // Reached only after a logged exception, so callers get null, not a partial list.
            return null;
        }

        public int GetLwid(string word)
        {
            // Null or empty input returns -1 without decoding, because FindWordNodeArray reads its
            // word's first character.
            if (String.IsNullOrEmpty(word))
            {
                return -1;
            }

            // start root node as first node (node[0])
            try
            {
                // BuildArray must run first because it fills each node's subtree word count, which
                // FindWordNodeArray adds when it skips a sibling.
                TrieNode[] nodeArray = BuildArray();
                int count = FindWordNodeArray(nodeArray, 0, word);
                // A word that is absent, or whose rank lies past the end of lmPostOrder, yields
                // -1.
                if (count >= 0 && count < lmPostOrder.Length)
                {
                    return lmPostOrder[count];
                }
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Caught exception while getting LMW ID", e);
            }

            return -1;
        }

        /// <summary>
        /// The first call builds a dictionary from LM ID to word, and every later call is answered
        /// from it; an unknown ID returns null.
        /// </summary>
        public string GetWord(int lwid)
        {
            TrieNode[] nodeArray;
            int wordCounter;
            if (wordCache == null)
            {
                try
                {
                    // The cache is assigned before decoding, so if building throws, the empty or
                    // partly filled dictionary is kept and later calls do not rebuild it.
                    wordCache = new Dictionary<int, string>();
                    nodeArray = BuildArray();
                    wordCounter = 0;
                    FindWordInternalCounts(nodeArray, 0, String.Empty, ref wordCounter, wordCache);
                }
                catch (Exception e)
                {
                    PELVOVANContainer.CurrentLog.Error("Caught exception while building word cache from SGBTRIE", e);
                }
            }

            string word = null;
            if (wordCache.TryGetValue(lwid, out word))
            {
                return word;
            }
            return null;
        }

        // Dumpint - returns a string containing some statistics about the contents
        // of the provided array.
        private static string DumpInt(string label, int[] items, int count)
        {
            // A zero count returns an empty string before items[0] is read; otherwise count must
            // not exceed the array length. Example: label "n", items {3, -1, 7} and count 3 give
            // "n 3/-1/7".
            if (count == 0)
            {
                return String.Empty;
            }

            int min, max;
            min = max = items[0];

            for (int i = 1; i < count; ++i)
            {
                if (items[i] < min)
                {
                    min = items[i];
                }
                if (items[i] > max)
                {
                    max = items[i];
                }
            }

            return String.Format("{0} {1}/{2}/{3}", label, count, min, max);
        }

        // DumpUint - see DumpInt above
        private static string DumpUint(string label, uint[] items, int count)
        {
            // Unsigned counterpart used for the child-offset and terminal-flag tables.
            if (count == 0)
            {
                return String.Empty;
            }

            uint min, max;
            min = max = items[0];

            for (int i = 1; i < count; ++i)
            {
                if (items[i] < min)
                {
                    min = items[i];
                }
                if (items[i] > max)
                {
                    max = items[i];
                }
            }

            return String.Format("{0} {1}/{2}/{3}", label, count, min, max);
        }

        private static void Indent(int n, TextWriter writer)
        {
            for (int i = 0; i < n; ++i)
            {
                writer.Write("  ");
            }
        }

        private static bool IsCountInvalid(Stream stream, long position, long count, int elementSize)
        {
            return count < 0 || (stream.CanSeek && count > (stream.Length - position) / elementSize);
        }

        private int TrackLmwIds(TrieNode[] nodeArray, uint offset, string word, int lmwid, TextWriter writer)
        {
            // Dump form: writes each word with its LM ID and fills no list.
            return TrackWordsInternal(nodeArray, offset, word, lmwid, writer, null, true);
        }

        private int TrackAllWordsNodeArray(TrieNode[] nodeArray, uint offset, string word, int lmwid, string[] wordList)
        {
            // List form: stores each word at its walk rank and writes nothing.
            return TrackWordsInternal(nodeArray, offset, word, lmwid, null, wordList, false);
        }

        private int TrackWordsNodeArray(TrieNode[] nodeArray, uint offset, string word, int lmwid, TextWriter writer, string[] wordList)
        {
            // Writes in dump form and also stores each word when a list is given.
            return TrackWordsInternal(nodeArray, offset, word, lmwid, writer, wordList, true);
        }

        /// <summary>
        /// Walks one sibling chain in the loop and each child chain by recursion, so a node's
        /// children are visited before its next sibling. lmwid is the rank of the next word and is
        /// returned moved past every word in this chain and below. Example: terminal 'a' with
        /// terminal child 'b', then terminal sibling 'c', gives a = 0, ab = 1, c = 2.
        /// </summary>
        private int TrackWordsInternal(TrieNode[] nodeArray, uint offset, string word, int lmwid, TextWriter writer, string[] wordList, bool dump)
        {
            while (true)
            {
                // An offset beyond the node bytes ends the walk with DataFormatException.
                if (offset >= header.NodeCount)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie TrackWordsInternal offset >= nodecount");
                    throw new DataFormatException(offset);
                }
                // Slots still holding BuildArray's initial values, char 0 or flags Invalid, are
                // rejected, so an offset that lands between node starts fails here.
                if (nodeArray[offset].GetCharacter() == 0 || nodeArray[offset].GetFlags() == 0x8000)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie TrackWordInternal node is invalid");
                    throw new DataFormatException(offset);
                }

                // Update working word
                string workWord = word + nodeArray[offset].GetCharacter();

                if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                {
                    if (writer != null)
                    {
                        if (dump)
                        {
                            // Dump form prints the LM ID for this rank; a rank past the end of
                            // lmPostOrder throws, and Dump catches it.
                            writer.WriteLine("{0}:<{1}", lmPostOrder[lmwid], workWord);
                        }
                        else
                        {   // LMW only mode
                            writer.WriteLine("<word>{0}</word>", workWord);
                        }
                    }
                    if (wordList != null)
                    {
                        // The rank is the index; GetWL sizes wordList to the verified word count.
                        wordList[lmwid] = workWord;
                    }
                    lmwid++;
                }

                // An offset of 0 means none for both children and siblings, which works because
                // node 0 is only ever the root.
                if (nodeArray[offset].GetChildOffset() > 0)
                {
                    // The recursion continues the same rank counter, so numbering runs across the
                    // whole tree.
                    lmwid = TrackWordsInternal(nodeArray, nodeArray[offset].GetChildOffset(), workWord, lmwid, writer, wordList, dump);
                }

                if (nodeArray[offset].GetSiblingOffset() == 0)
                {
                    break;
                }
                offset = nodeArray[offset].GetSiblingOffset();
            }

            return lmwid;
        }

        /// <summary>
        /// Returns the walk rank of word among all words, or -1. Within a sibling chain it counts
        /// the words that come earlier in the walk: each earlier sibling's own terminal plus its
        /// subtree count from CalculateLwmCount. Example: with 'a' (terminal, one terminal child)
        /// followed by terminal 'c', searching "c" adds 1 + 1 at 'a', and 'c' returns 2.
        /// </summary>
        private int FindWordNodeArray(TrieNode[] nodeArray, uint offset, string word)
        {
            int wordsFound = 0;

            while (true)
            {
                if (offset >= header.NodeCount)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie FindWordNodeArray offset out of range");
                    throw new DataFormatException(offset);
                }
                if (nodeArray[offset].GetCharacter() == 0 || nodeArray[offset].GetFlags() == 0x8000)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie FindWordNodeArray node is invalid");
                    throw new DataFormatException(offset);
                }

                // Siblings are scanned in stored order, and the first sibling with a matching
                // character decides the result; no later sibling is tried.
                if (nodeArray[offset].GetCharacter() == word[0])
                {
                    // On the last character the node must be terminal; a matching node that is not
                    // terminal is only a prefix.
                    if (word.Length == 1)
                    {
                        // This is the terminating node, did we find a word?
                        if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                        {
                            return wordsFound;
                        }

                        // if not, a prefix was matched, but it is not a valid word
                        return -1;
                    }

                    // Continue finding characters
                    if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                    {
                        // A terminal matched node comes before all its descendants in the walk, so
                        // it counts toward the rank of a longer word.
                        ++wordsFound;
                    }

                    if (nodeArray[offset].GetChildOffset() > 0)
                    {
                        // The child search returns the rank within that subtree, which is added to
                        // the words counted so far.
                        int lmw = FindWordNodeArray(nodeArray, nodeArray[offset].GetChildOffset(), word.Substring(1));
                        if (lmw >= 0)
                        {
                            return wordsFound + lmw;
                        }
                    }

                    // A matching character with no child, or a child search that fails, ends the
                    // search.
                    return -1;
                }

                if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                {
                    ++wordsFound;
                }

                if (nodeArray[offset].GetChildOffset() > 0)
                {
                    // Skips an unmatched sibling's whole subtree by adding its precomputed
                    // terminal count.
                    wordsFound += nodeArray[offset].GetLmwCountInternal();
                }

                if (nodeArray[offset].GetSiblingOffset() == 0)
                {
                    break;
                }
                offset = nodeArray[offset].GetSiblingOffset();
            }

            return -1;
        }

        /// <summary>
        /// Returns the first word, in walk order, whose lmPostOrder entry equals lmw, or null.
        /// wordCounter is passed by reference, so ranks keep increasing through recursion and
        /// across siblings.
        /// </summary>
        private string FindWord(TrieNode[] nodeArray, uint offset, string word, ref int wordCounter, int lmw)
        {
            while (true)
            {
                if (offset >= header.NodeCount)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie FindWord offset >= nodecount");
                    throw new DataFormatException(offset);
                }
                if (nodeArray[offset].GetCharacter() == 0 || nodeArray[offset].GetFlags() == 0x8000)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie FindWord node is invalid");
                    throw new DataFormatException(offset);
                }

                // Update working word
                string workWord = word + nodeArray[offset].GetCharacter();

                if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                {
                    // This is a complete word
                    if (lmPostOrder[wordCounter] == lmw)
                    {
                        return workWord;
                    }
                    ++wordCounter;
                }

                if (nodeArray[offset].GetChildOffset() > 0)
                {
                    workWord = FindWord(nodeArray, nodeArray[offset].GetChildOffset(), workWord, ref wordCounter, lmw);
                    if (workWord != null)
                    {
                        return workWord;
                    }
                }

                if (nodeArray[offset].GetSiblingOffset() == 0)
                {
                    break;
                }
                offset = nodeArray[offset].GetSiblingOffset();
            }

            return null;
        }

        /// <summary>
        /// Records lmPostOrder[rank] mapped to the word for every terminal reachable from offset,
        /// advancing wordCounter by reference. A non-null return could only come from a recursive
        /// call, so every path returns null, and the result is the filled dictionary.
        /// Dictionary.Add throws ArgumentException if two ranks carry the same LM ID.
        /// </summary>
        private string FindWordInternalCounts(TrieNode[] nodeArray, uint offset, string word, ref int wordCounter, Dictionary<int, string> ret)
        {
            #region Check Parameters
            while (true)
            { 
                if (offset >= header.NodeCount)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie FindWordLMW offset >= nodecount");
                    throw new DataFormatException(offset);
                }
                if (nodeArray[offset].GetCharacter() == 0 || nodeArray[offset].GetFlags() == 0x8000)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie FindWordLMW node is invalid");
                    throw new DataFormatException(offset);
                }
                #endregion Check Parameters
                // Update working word
                string workWord = word + nodeArray[offset].GetCharacter();

                if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                {
                    // This is a complete word
                    ret.Add(lmPostOrder[wordCounter], workWord);
                    wordCounter++;
                }

                if (nodeArray[offset].GetChildOffset() > 0)
                {
                    workWord = FindWordInternalCounts(nodeArray, nodeArray[offset].GetChildOffset(), workWord, ref wordCounter, ret);
                    if (workWord != null)
                    {
                        return workWord;
                    }
                }

                if (nodeArray[offset].GetSiblingOffset() == 0)
                {
                    break;
                }
                offset = nodeArray[offset].GetSiblingOffset();
            }

            return null;
        }

        /// <summary>
        /// Decodes the packed bytes into a TrieNode array indexed by each node's starting byte, so
        /// child and sibling offsets are byte offsets into nodes, and the node at byte 0 is the
        /// root. Each node is a symbol index followed by fields chosen by the exact flag value of
        /// its symbol. Afterwards the word count is verified and each node's subtree count is
        /// filled.
        /// </summary>
        private TrieNode[] BuildArray()
        {
            // Five spare slots follow NodeCount. TrieNode is a struct, so the setters below change
            // array elements in place; every slot starts as char 0 with flags Invalid, and only
            // slots where a node begins are overwritten.
            TrieNode[] tempArray = new TrieNode[header.NodeCount + 5];
            int count;
            for (count = 0; count < tempArray.Length; count++)
            {
                tempArray[count].SetChar('\0');
                tempArray[count].SetFlags((ushort)Flags.Invalid);
                tempArray[count].SetSiblingOffset(0);
                tempArray[count].SetChildOffset(0);
                tempArray[count].SetLmwCount(0);
            }

            // loop is the read position in nodes; temp2 carries a running child position shared by
            // consecutive siblings that use relative child offsets, and it is reset to 0 when a
            // chain ends.
            uint loop = 0;
            uint temp2 = 0;

            while (loop < header.NodeCount)
            {
                uint offset = loop;

                // The symbol index may take more than one byte, depending on symbolEncoding; loop
                // is moved past all of them.
                uint terminalIndex = symbolEncoding.ReadEncoded(nodes, ref loop);
                if (terminalIndex < header.SymbolCount)
                {
                    tempArray[offset].SetChar(edgeLabels.GetCharacter(terminalIndex));
                    tempArray[offset].SetFlags(edgeLabels.GetFrequency(terminalIndex));
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Error("btrie BuildArray readTrieToArray invalid index");
                    throw new DataFormatException(offset);
                }

                // Only the exact combinations below are accepted; any other bits in the symbol's
                // top half lead to the default case and fail.
                uint type = tempArray[offset].GetFlags();
                switch (type)
                {
                    case (int)Flags.Terminal:
                        // Terminal leaf that is not last: its next sibling starts right after this
                        // node's bytes.
                        tempArray[offset].SetSiblingOffset(loop);
                        break;
                    case (int)Flags.LastSibling | (int)Flags.Terminal:
                        // Last terminal leaf of its chain: it has no sibling, and the relative
                        // child position restarts.
                        tempArray[offset].SetSiblingOffset(0);
                        temp2 = 0;
                        break;
                    case (int)Flags.Child:
                    case (int)Flags.Child | (int)Flags.Terminal:
                        {
                            // Relative child: a terminal-flags table entry holds a delta. temp2
                            // restarts at this node's end when it is not past this node, and
                            // otherwise grows from the previous child. Example: a node at 10
                            // ending at 12 with delta 30 gets child 42; its sibling at 12 with
                            // delta 5 gets child 47.
                            uint tfIndex = terminalFlagsEncoding.ReadEncoded(nodes, ref loop);
                            if (temp2 <= offset)
                            {
                                temp2 = loop;
                            }
                            if (tfIndex >= header.TerminalFlagsCount)
                            {
                                PELVOVANContainer.CurrentLog.Error("btrie BuildArray terminal flag index out of range");
                                throw new DataFormatException(offset);
                            }
                            temp2 += terminalFlags[tfIndex];
                            tempArray[offset].SetChildOffset(temp2);
                            tempArray[offset].SetSiblingOffset(loop);
                            break;
                        }
                    case (int)Flags.Child | (int)Flags.Skip:
                    case (int)Flags.Child | (int)Flags.Skip | (int)Flags.Terminal:
                        {
                            // First skips a run of one byte plus one byte per leading 1-bit of its
                            // first byte: 0x00 skips 1 byte, 0xC0 skips 3 and 0xFF skips 9.
                            byte x = nodes[loop];
                            byte mask = 128;
                            while (mask != 0 && (x & mask) == mask)
                            {
                                ++loop;
                                mask >>= 1;
                            }
                            ++loop;
                            uint tfIndex = terminalFlagsEncoding.ReadEncoded(nodes, ref loop);
                            if (temp2 <= offset)
                            {
                                temp2 = loop;
                            }
                            if (tfIndex >= header.TerminalFlagsCount)
                            {
                                PELVOVANContainer.CurrentLog.Error("btrie BuildArray terminal flag index out of range");
                                throw new DataFormatException(offset);
                            }
                            temp2 += terminalFlags[tfIndex];
                            tempArray[offset].SetChildOffset(temp2);
                            tempArray[offset].SetSiblingOffset(loop);
                            break;
                        }
                    case (int)Flags.NextChild | (int)Flags.Child | (int)Flags.LastSibling:
                    case (int)Flags.NextChild | (int)Flags.Child | (int)Flags.LastSibling | (int)Flags.Terminal:
                        // The only child begins immediately after this node, and this node ends
                        // its chain.
                        tempArray[offset].SetChildOffset(loop);
                        tempArray[offset].SetSiblingOffset(0);
                        temp2 = 0;
                        break;
                    case (int)Flags.TableChild | (int)Flags.Child:
                    case (int)Flags.TableChild | (int)Flags.Child | (int)Flags.Terminal:
                        {
                            // Absolute child offset taken from the child-offsets table, at an
                            // index decoded with childOffsetEncoding.
                            uint coIndex = childOffsetEncoding.ReadEncoded(nodes, ref loop);
                            if (coIndex >= header.ChildOffsetCount)
                            {
                                PELVOVANContainer.CurrentLog.Error("btrie BuildArray FL_12_H");
                                throw new DataFormatException(offset);
                            }
                            tempArray[offset].SetChildOffset(childOffsets[coIndex]);
                            tempArray[offset].SetSiblingOffset(loop);
                            break;
                        }
                    case (int)Flags.TableChild | (int)Flags.Child | (int)Flags.LastSibling:
                    case (int)Flags.TableChild | (int)Flags.Child | (int)Flags.LastSibling | (int)Flags.Terminal:
                        {
                            uint coIndex = childOffsetEncoding.ReadEncoded(nodes, ref loop);
                            if (coIndex >= header.ChildOffsetCount)
                            {
                                PELVOVANContainer.CurrentLog.Error("btrie BuildArray FL_12_H");
                                throw new DataFormatException(offset);
                            }
                            // Table child on the last sibling: it also ends the chain and resets
                            // the relative position.
                            tempArray[offset].SetChildOffset(childOffsets[coIndex]);
                            tempArray[offset].SetSiblingOffset(0);
                            temp2 = 0;
                            break;
                        }
                    case (int)Flags.TableChild | (int)Flags.Child | (int)Flags.Skip:
                    case (int)Flags.TableChild | (int)Flags.Child | (int)Flags.Skip | (int)Flags.Terminal:
                        {
                            // Skips the same variable-length run as the Child | Skip case, then
                            // reads a table index.
                            byte x = nodes[loop];
                            byte mask = 128;
                            while (mask != 0 && (x & mask) == mask)
                            {
                                ++loop;
                                mask >>= 1;
                            }
                            ++loop;
                            uint coIndex = childOffsetEncoding.ReadEncoded(nodes, ref loop);
                            if (coIndex >= header.ChildOffsetCount)
                            {
                                PELVOVANContainer.CurrentLog.Error("btrie BuildArray FL_12_H");
                                throw new DataFormatException(offset);
                            }
                            tempArray[offset].SetChildOffset(childOffsets[coIndex]);
                            tempArray[offset].SetSiblingOffset(loop);
                            break;
                        }
                    case (int)Flags.WideChild | (int)Flags.Child:
                    case (int)Flags.WideChild | (int)Flags.Child | (int)Flags.Terminal:
                        // Absolute 24-bit child offset stored big-endian in the next three bytes;
                        // e.g. 01 02 03 gives 66051.
                        tempArray[offset].SetChildOffset(((uint)nodes[loop] << 16) + ((uint)nodes[loop + 1] << 8) + nodes[loop + 2]);
                        loop += 3;
                        tempArray[offset].SetSiblingOffset(loop);
                        break;
                    case (int)Flags.WideChild | (int)Flags.Child | (int)Flags.Skip:
                    case (int)Flags.WideChild | (int)Flags.Child | (int)Flags.Skip | (int)Flags.Terminal:
                        {
                            // Skips the variable-length run, then reads the same 24-bit big-endian
                            // offset.
                            byte x = nodes[loop];
                            byte mask = 128;
                            while (mask != 0 && (x & mask) == mask)
                            {
                                ++loop;
                                mask >>= 1;
                            }
                            ++loop;
                            tempArray[offset].SetChildOffset(((uint)nodes[loop] << 16) + ((uint)nodes[loop + 1] << 8) + nodes[loop + 2]);
                            loop += 3;
                            tempArray[offset].SetSiblingOffset(loop);
                            break;
                        }
                    case (int)Flags.WideChild | (int)Flags.Child | (int)Flags.LastSibling:
                    case (int)Flags.WideChild | (int)Flags.Child | (int)Flags.LastSibling | (int)Flags.Terminal:
                        // 24-bit child on the last sibling: ends the chain and resets the relative
                        // position.
                        tempArray[offset].SetChildOffset(((uint)nodes[loop] << 16) + ((uint)nodes[loop + 1] << 8) + nodes[loop + 2]);
                        loop += 3;
                        tempArray[offset].SetSiblingOffset(0);
                        temp2 = 0;
                        break;
                    default:
                        // Any other flag value, such as Skip without Child or WideChild together
                        // with TableChild, is rejected.
                        PELVOVANContainer.CurrentLog.Error(string.Format("btrie BuildArray readTrieToArray unexpected flag value at {0} with type {1}", offset, type));
                        throw new DataFormatException(offset);
                }

                // Verify we have valid values
                if (tempArray[offset].GetSiblingOffset() >= header.NodeCount)
                {
                    // Both offsets must lie within the node bytes.
                    PELVOVANContainer.CurrentLog.Error("btrie BuildArray readTrieToArray sibOff out of range");
                    throw new DataFormatException(offset);
                }
                if (tempArray[offset].GetChildOffset() >= header.NodeCount)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie BuildArray readTrieToArray chilOff out of range");
                    throw new DataFormatException(offset);
                }
            }
            // The last node's fields must not run past NodeCount.
            if (loop > header.NodeCount)
            {
                PELVOVANContainer.CurrentLog.Error("btrie BuildArray readTrieToArray nodeindex too big");
                throw new DataFormatException(loop);
            }

            // The terminal count from the root must equal the header's word count; computing it
            // also stores each node's subtree count, which FindWordNodeArray relies on.
            if (CalculateLwmCount(tempArray, 0) != header.TermListCount)
            {
                PELVOVANContainer.CurrentLog.Error("btrie BuildArray readTrieToArray number of words in trie not correct");
                throw new DataFormatException(loop);
            }
            return tempArray;
        }

        /// <summary>
        /// Counts terminal nodes in the sibling chain at offset and in every subtree below it. On
        /// each node with children it stores the count for its child chain alone, which excludes
        /// the node's own terminal flag.
        /// </summary>
        private int CalculateLwmCount(TrieNode[] nodeArray, uint offset)
        {
            int count = 0;
            while (true)
            {
                if (offset >= header.NodeCount)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie CalculateLwmCount thisIndex >= nodeCount");
                    throw new DataFormatException(offset);
                }
                if (nodeArray[offset].GetCharacter() == 0 || nodeArray[offset].GetFlags() == 0x8000)
                {
                    PELVOVANContainer.CurrentLog.Error("btrie CalculateLwmCount node invalid");
                    throw new DataFormatException(offset);
                }

                if ((nodeArray[offset].GetFlags() & (uint)Flags.Terminal) == (uint)Flags.Terminal)
                {
                    ++count;
                }

                if (nodeArray[offset].GetChildOffset() > 0)
                {
                    nodeArray[offset].SetLmwCount(CalculateLwmCount(nodeArray, nodeArray[offset].GetChildOffset()));
                    count += nodeArray[offset].GetLmwCountInternal();
                }
                if (nodeArray[offset].GetSiblingOffset() == 0)
                {
                    break;
                }
                offset = nodeArray[offset].GetSiblingOffset();
            }
            return count;
        }

        /// <summary>
        /// Bit values held in the high half of each symbol entry; BuildArray accepts only certain
        /// combinations of them.
        /// </summary>
        private enum Flags
        {
            Terminal = 0x0001,
            LastSibling = 0x0002,
            Skip = 0x0004,
            Child = 0x0010,
            NextChild = 0x0040,
            TableChild = 0x0080,
            WideChild = 0x0100,
            /// <summary>
            /// Marks array slots where no node has been decoded.
            /// </summary>
            Invalid = 0x8000
        }

        // TrieNode - BTRIE Node structure layout.
        private struct TrieNode
        {
            /// <summary>
            /// Holds one decoded node: its character, its flags, its sibling and child byte offsets
            /// (0 for none) and the word count of its child chain.
            /// </summary>
            public char GetCharacter() { return cChar; }
            public void SetChar(char c) { cChar = c; }

            public ushort GetFlags() { return uFlags; }
            public void SetFlags(ushort f) { uFlags = f; }

            public uint GetSiblingOffset() { return uSibOff; }
            public void SetSiblingOffset(uint so) { uSibOff = so; }

            public uint GetChildOffset() { return uChildOff; }
            public void SetChildOffset(uint idx) { uChildOff = idx; }

            public int GetLmwCountInternal() { return uLMWCount; }
            public void SetLmwCount(int c) { this.uLMWCount = c; }

            private char cChar;
            private ushort uFlags;
            private uint uSibOff;
            private uint uChildOff;
            private int uLMWCount;
        }

        // BTrieHeader
        // BTRIE Serialized Trie Header.
        private struct BTrieHeader
        {
            /// <summary>
            /// Reads 52 bytes in this fixed order. The magic here is a separate 32-bit value that
            /// follows the 8-byte tag the WordTrie constructor checks, and that constructor
            /// rewrites NodeOffset through its setter.
            /// </summary>
            public BTrieHeader(BinaryReader reader)
            {
                magic = reader.ReadUInt32();
                treeOffset = reader.ReadUInt32();
                childOffsetMagnitude = reader.ReadUInt32();

                lmOffset = reader.ReadUInt16();
                lmWordOffset = reader.ReadUInt16();

                symbolEncoding = reader.ReadUInt32();

                childOffsetEncoding = reader.ReadUInt16();
                terminalFlagsEncoding = reader.ReadUInt16();

                termListCount = reader.ReadInt32();
                terminalFlagsCount = reader.ReadInt32();
                symbolCount = reader.ReadInt32();

                termListEncoding = reader.ReadUInt32();

                childOffsetCount = reader.ReadInt32();

                nodeOffset = reader.ReadInt32();

                nodeCount = reader.ReadUInt32();
            }
            public uint Magic { get { return magic; } set { magic = value; } }
            public uint TreeOffset { get { return treeOffset; } set { treeOffset = value; } }
            public uint ChildOffsetMagnitude { get { return childOffsetMagnitude; } set { childOffsetMagnitude = value; } }
            public ushort LmOffset { get { return lmOffset; } set { lmOffset = value; } }
            public ushort LmWordOffset { get { return lmWordOffset; } set { lmWordOffset = value; } }
            public uint SymbolEncoding { get { return symbolEncoding; } set { symbolEncoding = value; } }
            public ushort ChildOffsetEncoding { get { return childOffsetEncoding; } set { childOffsetEncoding = value; } }
            public ushort TerminalFlagsEncoding { get { return terminalFlagsEncoding; } set { terminalFlagsEncoding = value; } }
            public int TermListCount { get { return termListCount; } set { termListCount = value; } }
            public int TerminalFlagsCount { get { return terminalFlagsCount; } set { terminalFlagsCount = value; } }
            public int SymbolCount { get { return symbolCount; } set { symbolCount = value; } }
            public uint TermListEncoding { get { return termListEncoding; } set { termListEncoding = value; } }
            public int ChildOffsetCount { get { return childOffsetCount; } set { childOffsetCount = value; } }
            public int NodeOffset { get { return nodeOffset; } set { nodeOffset = value; } }
            public uint NodeCount { get { return nodeCount; } set { nodeCount = value; } }

            private uint magic;
            private uint treeOffset;
            private uint childOffsetMagnitude;
            private ushort lmOffset;
            private ushort lmWordOffset;
            private uint symbolEncoding;
            private ushort childOffsetEncoding;
            private ushort terminalFlagsEncoding;
            private int termListCount;
            private int terminalFlagsCount;
            private int symbolCount;
            private uint termListEncoding;
            private int childOffsetCount;
            private int nodeOffset;
            private uint nodeCount;
        }

        private sealed class EncodedSymbol
        {
            public EncodedSymbol(SapiResourcesBinaryReader binaryReader, Int32 symbolCount)
            {
                // Keeps the raw 32-bit entries; a code at or above the count read makes the array
                // index throw.
                encoded_sym = binaryReader.ReadUInt32(symbolCount);
            }

            /// <summary>
            /// Low 16 bits, e.g. 0x00110061 gives character 0x61.
            /// </summary>
            public char GetCharacter(uint code) { return (char)(encoded_sym[code] & 0xffff); }

            /// <summary>
            /// High 16 bits, used as node flags: 0x00110061 gives 0x0011, which is Child |
            /// Terminal.
            /// </summary>
            public ushort GetFrequency(uint code) { return (ushort)((encoded_sym[code] >> 16) & 0xffff); }

            private UInt32[] encoded_sym;
        }

        // ByteEncoding - encoding/decoding methods for flags and child offsets fields.
        private sealed class ByteEncoding
        {
            /// <summary>
            /// Method 0 reads no parameters, methods 1 and 2 read k1 and k2, and method 3 reads all
            /// four; any other number is rejected. ReadEncoded still decodes method 1 as one byte
            /// per value.
            /// </summary>
            public ByteEncoding(SapiResourcesBinaryReader reader, UInt32 method)
            {
                this.method = method;

                if (method == 1 || method == 2)
                {
                    this.k1 = reader.ReadUInt16();
                    this.k2 = reader.ReadUInt16();
                    this.k3 = 0;
                    this.k4 = 0;
                }
                else if (method == 3)
                {
                    this.k1 = reader.ReadUInt16();
                    this.k2 = reader.ReadUInt16();
                    this.k3 = reader.ReadUInt16();
                    this.k4 = reader.ReadUInt16();
                }
                else if (method != 0)
                {
                    throw reader.FormatException();
                }
            }

            public UInt32 ReadEncoded(Byte[] data, ref UInt32 offset)
            {
                // A single byte is the whole value unless the method is 2 or 3 and the byte is at
                // least k1.
                UInt32 v = (UInt32)data[offset++];

                if (this.method == 2 && v >= this.k1)
                {
                    // Two-byte form: with k1 = 200, bytes 202 and 7 give 7 + 2 * 256 + 200 = 719.
                    v = (UInt32)(data[offset++] + ((v - this.k1) * 256) + this.k1);
                }
                else if (method == 3 && v >= this.k1)
                {
                    v = (UInt32)(data[offset++] + ((v - this.k1) * 256) + this.k1);

                    // Method 3 adds a third byte when the two-byte value equals k1 + k2: with k1 =
                    // 200 and k2 = 50, bytes 200 and 50 give 250, so the next byte is added too.
                    if (v == this.k1 + this.k2)
                    {
                        v += (UInt32)(data[offset++]);
                    }
                }
                return v;
            }

            public override String ToString()
            {
                if (this.method == 1 || this.method == 2)
                {
                    return String.Format("SN_ENCODE_K1_K2 {0}/{1}", this.k1, this.k2);
                }
                else if (this.method == 3)
                {
                    return String.Format("SN_ENCODE_K1_K2_K3_K4 {0}/{1}/{2}/{3}", this.k1, this.k2, this.k3, this.k4);
                }
                else
                {
                    return "SN_ENCODE_FLAT";
                }
            }

            UInt32 method;

            UInt32 k1, k2, k3, k4;
        }

        /// <summary>
        /// The header as read, except for NodeOffset, which the constructor adjusts.
        /// </summary>
        private BTrieHeader header;
        private ByteEncoding symbolEncoding;
        private ByteEncoding childOffsetEncoding;
        private ByteEncoding terminalFlagsEncoding;
        private EncodedSymbol edgeLabels;
        private uint[] childOffsets;
        private uint[] terminalFlags;
        /// <summary>
        /// Packed node bytes, kept undecoded and decoded again on each BuildArray call.
        /// </summary>
        private byte[] nodes;
        private int lmEntries;
        /// <summary>
        /// Entries with the top bit set act as jumps to the index in the low bits; Dump follows
        /// them.
        /// </summary>
        private int[] lmWordOffset;
        private int[] lmPostOrder;
        private uint lmRoot;
        /// <summary>
        /// Built lazily by the first GetWord call and null until then.
        /// </summary>
        private Dictionary<int, string> wordCache;
    }

    /// <summary>
    /// Wraps a stream and XORs bytes with 0xff on the way through: every byte when unicode is true,
    /// otherwise only while xorCount is above zero, which drops by the number of bytes inverted.
    /// Writes reach the wrapped stream in multiples of four bytes, and up to three bytes are held
    /// back until the next write, Flush, Seek, a Position change or Dispose.
    /// </summary>
    internal class XorStream : Stream
    {
        public XorStream(Stream stream, bool unicode = false)
        {
            baseStream = stream;
            this.unicode = unicode;
        }

        public override bool CanRead => baseStream.CanRead;

        public override bool CanSeek => baseStream.CanSeek;

        public override bool CanWrite => baseStream.CanWrite;

        /// <summary>
        /// Reports the wrapped stream's length, which leaves out bytes still held in the write
        /// buffer.
        /// </summary>
        public override long Length => baseStream.Length;

        public override long Position
        {
            get { return baseStream.Position; }
            // Held bytes are written at the old position before the move.
            set { Flush(); baseStream.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = baseStream.Read(buffer, offset, count);
            if (unicode || xorCount > 0)
            {
                // Inverts every byte read in unicode mode, otherwise at most xorCount of them:
                // with xorCount 3 and 5 bytes read, the first 3 are inverted and xorCount drops to
                // 0.
                int overwrite = unicode || n < xorCount ? n : xorCount;
                for (int i = 0; i < overwrite; ++i)
                {
                    buffer[offset + i] ^= 0xff;
                }
                if (xorCount >= overwrite)
                {
                    xorCount -= overwrite;
                }
            }
            return n;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // With fewer than four bytes in total, bytes are only held and nothing reaches the
            // wrapped stream.
            if (xorBytes + count < 4)
            {
                for (int i = 0; i < count; ++i)
                {
                    xorWriteBuffer[xorBytes + i] = buffer[offset + i];
                }
                xorBytes += count;
            }
            else
            {
                // Held bytes go out first, so output order is kept.
                if (xorBytes > 0)
                {
                    if (unicode || xorCount > 0)
                    {
                        int overwrite = unicode || count < xorCount ? xorBytes : xorCount;
                        for (int i = 0; i < overwrite; ++i)
                        {
                            xorWriteBuffer[i] ^= 0xff;
                        }
                        if (xorCount >= overwrite)
                        {
                            xorCount -= overwrite;
                        }
                    }
                    baseStream.Write(xorWriteBuffer, 0, xorBytes);
                }
                // Holds back the remainder modulo 4 of held plus new bytes: with 2 held and 7 new,
                // the 2 are written, then 6 new bytes, and the last 1 is held.
                xorBytes = (xorBytes + count) % 4;
                count = count - xorBytes;
                for (int i = 0; i < xorBytes; ++i)
                {
                    xorWriteBuffer[i] = buffer[offset + count + i];
                }
                if (unicode || xorCount > 0)
                {
                    int overwrite = unicode || count < xorCount ? count : xorCount;
                    for (int i = 0; i < overwrite; ++i)
                    {
                        // Inverts the caller's buffer in place before writing, so the caller's
                        // bytes are changed.
                        buffer[offset + i] ^= 0xff;
                    }
                    if (xorCount >= overwrite)
                    {
                        xorCount -= overwrite;
                    }
                }
                baseStream.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Writes any held bytes, inverted under the same rule, then flushes the wrapped stream.
        /// </summary>
        public override void Flush()
        {
            if (xorBytes > 0)
            {
                if (unicode || xorCount > 0)
                {
                    int overwrite = unicode || xorBytes < xorCount ? xorBytes : xorCount;
                    for (int i = 0; i < overwrite; ++i)
                    {
                        xorWriteBuffer[i] ^= 0xff;
                    }
                    if (xorCount >= overwrite)
                    {
                        xorCount -= overwrite;
                    }
                }
                baseStream.Write(xorWriteBuffer, 0, xorBytes);
                xorBytes = 0;
            }
            baseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            Flush();
            return baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            // Passes straight through without writing held bytes first.
            baseStream.SetLength(value);
        }

        protected override void Dispose(bool disposing)
        {
            // Only held bytes are flushed here; the wrapped stream itself is not disposed.
            if (disposing && xorBytes > 0)
            {
                Flush();
            }
            base.Dispose(disposing);
        }

        private Stream baseStream;
        /// <summary>
        /// Holds up to three pending bytes between writes.
        /// </summary>
        private byte[] xorWriteBuffer = new byte[4];
        private int xorBytes = 0;
        private bool unicode;
        /// <summary>
        /// Number of bytes still to invert when unicode is false; Read and the write paths lower
        /// it.
        /// </summary>
        private int xorCount = 0;
    }
}
