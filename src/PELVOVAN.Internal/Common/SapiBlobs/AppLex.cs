/*
 * Loads, edits, dumps and re-saves a binary pronunciation lexicon. The file holds a fixed header,
 * a table of 25 word headers, a padded language table, and chains of variable-length pronunciation
 * records. Load reads everything into memory and keys each record by its absolute byte offset;
 * word headers point to record offsets, and each record points to the next one in its chain. Save
 * writes the regions back in the same order and finds each record by the current write offset, so
 * every record must still serialize to its loaded length. SaveLex and Dump walk the same chains to
 * print text.
 */
using PELVOVAN.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SapiWrapperClr;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    class AppLex
    {
        AppLex_Base.PhoneConversion_Header header;
        AppLex_Base.LangID_Header[] langIDs;
        AppLex_Base.WordHeader[] words;
        /// <summary>
        /// Maps each record's absolute start offset in the stream to the record. Word headers and
        /// Next() links refer to records by these keys.
        /// </summary>
        Dictionary<long, AppLex_Base.WordPronunciationRecord> blobs;
        
        /// <summary>
        /// Leaves every field null, so Save, SetLangID, SaveLex and Dump fail with
        /// NullReferenceException on such an instance. Load is private and only the stream
        /// constructor calls it.
        /// </summary>
        public AppLex()
        {
        }

        /// <summary>
        /// AppLex(Stream stream)
        /// Initializes a AppLex object from data read from a stream.
        /// </summary>
        public AppLex(Stream stream)
        {
            Load(stream);
        }

        public void Save(Stream stream)
        {
            // Encoding.Unicode makes each char two bytes, which the length arithmetic in
            // WordPronunciationRecord.Save depends on.
            MyBinaryWriter writer = new MyBinaryWriter(stream, Encoding.Unicode);
            header.Save(writer);
            // Word headers are written before the language table, the same order Load reads them
            // in.
            for (int i = 0; i < words.Length; i++)
                words[i].Save(writer);
            for (int i = 0; i < langIDs.Length; i++)
                langIDs[i].Save(writer);
            // Pads the language table to 25 slots of 16 bytes, as Load expects. For example, 3
            // languages leave 22 * 16 = 352 zero bytes. With 25 or more entries, no padding is
            // written.
            if (header.wNumLangInTable < 25)
                writer.WritePad((int)(25 - header.wNumLangInTable) * (int)AppLex_Base.LangID_Header.GetSize());
            for (int w = 0; w < words.Length; w++)
            {
                if (words[w].dwWordBlobPos != 0 && words[w].wWordPronCount > 0)
                {
                    // Each word's data must start exactly at its stored dwWordBlobPos. This holds
                    // only if nothing written before it changed size.
                    if (writer.Position != words[w].dwWordBlobPos)
                        throw new Exception();
                    writer.Write(words[w].adwBlobPosPron);
                    // A word's record region ends at the next word's dwWordBlobPos when that lies
                    // further on; otherwise it ends at dwFileLength. This includes the case where
                    // the next word's position is 0. For example, word 0 at 940 with word 1 at
                    // 2000 ends at 2000. This is the same rule Load uses.
                    long end = ((w + 1) < words.Length && words[(w + 1)].dwWordBlobPos > writer.Position) ? words[(w + 1)].dwWordBlobPos : header.dwFileLength;
                    while (writer.Position < end)
                    {
                        long pos = writer.Position;
                        // Looks up the record by the writer's current offset. If a record saves to
                        // a different length than it was loaded with, later offsets shift and the
                        // next lookup throws KeyNotFoundException.
                        blobs[pos].Save(writer);
                    }
                }
            }
            // dwFileLength comes from the loaded header and is not recomputed, so the output must
            // come out exactly that long.
            if (writer.Position != header.dwFileLength)
                throw new Exception();
        }

        /// <summary>
        /// Overwrites the language id in every language-table entry, and in each word header that
        /// has records; other word headers keep their id. When reparseBlobs is true, it also calls
        /// SetLangID on every stored record, which overwrites the dwPhonemeId of each of its
        /// phoneme entries.
        /// </summary>
        public void SetLangID(uint id, bool reparseBlobs)
        {
            for (int i = 0; i < langIDs.Length; i++)
                langIDs[i].SetLangID(id);
            for (int w = 0; w < words.Length; w++)
            {
                if (words[w].dwWordBlobPos != 0 && words[w].wWordPronCount > 0)
                    words[w].dwWordLangId = id;
            }
            if (reparseBlobs)
            {
                foreach (AppLex_Base.WordPronunciationRecord b in blobs.Values)
                    b.SetLangID(1);
            }
        }

        /// <summary>
        /// Builds a PelvovanPhoneticLexicon only to supply its PhoneID2String converter. The
        /// lexicon is disposed once the text has been written.
        /// </summary>
        public void SaveLex(TextWriter writer)
        {
            using (PelvovanPhoneticLexicon lex = new PelvovanPhoneticLexicon(LogBridge.GetInstance()))
            {
                SaveLex(writer, lex.PhoneID2String);
            }
        }

        /// <summary>
        /// Writes one "grapheme:phoneme" line per phoneme entry for every word that has records.
        /// When phoneIdConv is null, the stored phoneme string is written as is. Otherwise the
        /// converter receives the word's language id, the phoneme id and the stored string.
        /// </summary>
        public void SaveLex(TextWriter writer, PhoneIDToStringConverter phoneIdConv)
        {
            foreach (AppLex_Base.WordHeader w in words)
            {
                if (w.dwWordBlobPos != 0 && w.wWordPronCount > 0)
                {
                    List<long> pprec = new List<long>();
                    ushort wLangId;

                    // Follows each chain from its head offset through Next() until it reaches
                    // offset 0, collecting every record offset on the way. An offset with no
                    // loaded record throws InvalidDataException.
                    foreach (uint v in w.adwBlobPosPron)
                    {
                        uint cur = v;
                        while (cur > 0)
                        {
                            if (blobs.ContainsKey(cur))
                            {
                                pprec.Add(cur);
                                cur = blobs[cur].Next();
                            }
                            else
                                throw new System.IO.InvalidDataException(String.Format("pron record '{0}' not found", cur));
                        }
                    }
                    // Compares the number of offsets collected from all chains with the header's
                    // wNumPronInBlobs. A record reached from two chains is counted twice.
                    if (pprec.Count != w.wNumPronInBlobs)
                        throw new System.IO.InvalidDataException("actual number of pronunciation records not equal to 'wNumPronInBlobs'");
                    // Sorting by offset prints records in file order rather than chain order. For
                    // example, chains 500 -> 300 and 400 print 300, 400, 500.
                    pprec.Sort();
                    // Only the low 16 bits of dwWordLangId reach the converter.
                    wLangId = (ushort)w.dwWordLangId;
                    foreach (long p in pprec)
                    {
                        AppLex_Base.WordPronunciationRecord rec = blobs[p];
                        int len = rec.Phns.Length;
                        // Walks the phoneme entries from last to first, so each record's lines
                        // come out in reverse stored order.
                        while (len > 0)
                        {
                            len--;
                            string ph = phoneIdConv != null ? phoneIdConv(wLangId, (ushort)rec.Phns[len].dwPhonemeId, rec.Phns[len].Phoneme) : rec.Phns[len].Phoneme;
                            writer.WriteLine("{0}:{1}", rec.Grapheme, ph);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prints the header and, unless onlyHeader is set, every word that has records, followed
        /// by each record of each of its chains. Unlike SaveLex, a missing offset is reported in
        /// the text and ends only that chain.
        /// </summary>
        public void Dump(TextWriter writer, int guidForm = 0, bool onlyHeader = false)
        {
            header.Dump(writer);
            if (onlyHeader)
                return;
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i].dwWordBlobPos != 0 && words[i].wWordPronCount > 0)
                {
                    words[i].Dump(writer);
                    for (int w = 0; w < words[i].adwBlobPosPron.Length; w++)
                    {
                        long offset = words[i].adwBlobPosPron[w];
                        while (offset > 0)
                        {
                            if (blobs.ContainsKey(offset))
                            {
                                // w is the chain's index within the word's offset array, not a
                                // word index.
                                writer.Write("[blob {0}] offset: {1}: ", w, offset);
                                blobs[offset].Dump(writer, guidForm);
                                offset = blobs[offset].Next();
                            }
                            else
                            {
                                writer.WriteLine("entry with offset '{0}' not found", offset);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the sections in a fixed order and checks the layout as it goes. Any mismatch
        /// throws StreamFormatException carrying the current stream position. The stream must be
        /// seekable, because Position and Length are read.
        /// </summary>
        private void Load(Stream stream)
        {
            MyBinaryReader reader = new MyBinaryReader(stream, Encoding.Unicode);

            // Stored offsets are compared with the absolute stream position, so the header must
            // begin at stream position 0. The header occupies 140 bytes.
            this.header = new AppLex_Base.PhoneConversion_Header(reader);

            // The word table always has 25 entries of 16 bytes, whatever the header's counts say.
            this.words = new AppLex_Base.WordHeader[25];
            for (int i = 0; i < this.words.Length; i++)
                this.words[i] = new AppLex_Base.WordHeader(reader);
            
            // The language table has wNumLangInTable entries of 16 bytes. Counts below 25 are
            // followed by filler up to 25 slots, so word data then begins at 140 + 400 + 400 =
            // 940.
            this.langIDs = new AppLex_Base.LangID_Header[header.wNumLangInTable];
            for (int i = 0; i < this.langIDs.Length; i++)
                this.langIDs[i] = new AppLex_Base.LangID_Header(reader);
            if (header.wNumLangInTable < 25)
                reader.ReadBytes((int)(25 - header.wNumLangInTable) * (int)AppLex_Base.LangID_Header.GetSize());

            this.blobs = new Dictionary<long, AppLex_Base.WordPronunciationRecord>();
            for (int w = 0; w < words.Length; w++)
            {
                if (words[w].dwWordBlobPos != 0 && words[w].wWordPronCount > 0)
                {
                    // Word regions must follow one another with no gap, each starting exactly at
                    // its header's dwWordBlobPos.
                    if (reader.Position != words[w].dwWordBlobPos)
                        throw reader.FormatException();
                    // Rejects an offset array larger than the rest of the stream before allocating
                    // it. For example, 1000 entries need 4000 bytes.
                    if ((long)words[w].wWordPronCount * 4 > reader.Length - reader.Position)
                        throw reader.FormatException();
                    words[w].adwBlobPosPron = reader.ReadUInt32(words[w].wWordPronCount);
                    long end = ((w + 1) < words.Length && words[(w + 1)].dwWordBlobPos > reader.Position) ? words[(w + 1)].dwWordBlobPos : header.dwFileLength;
                    while (reader.Position < end)
                    {
                        long pos = reader.Position;
                        AppLex_Base.WordPronunciationRecord r = new AppLex_Base.WordPronunciationRecord(reader);
                        // The key is the record's absolute start offset. Positions only move
                        // forward, so each key is new.
                        blobs.Add(pos, r);
                    }
                }
            }

            // Bytes left after the last record are rejected; the stream must end exactly where
            // parsing stops.
            if (reader.Position < reader.Length)
                throw reader.FormatException();
        }
    }

    namespace AppLex_Base
    {
        /// <summary>
        /// Fixed 140-byte header with these fields in order: magic, a GUID, a zero uint, five
        /// GUIDs, CRC, length, two zero uints, the word count and two ushort counts.
        /// </summary>
        class PhoneConversion_Header
        {
            /// <summary>
            /// This field is static, so all instances share one magic value. Save writes this
            /// value, and the MagicBeg setter changes it for every instance and for later
            /// constructor checks.
            /// </summary>
            static Guid dwMagicBeg = new Guid("{B72B1A2B-FB98-4e14-B68C-8611DB770EF7}");
            public Guid g1 { get; set; }
            public Guid MSLANGID_US_Clsid { get; set; }
            public Guid MSLANGID_GB_Clsid { get; set; }
            public Guid MSLANGID_JP_Clsid { get; set; }
            public Guid MSLANGID_CH_Clsid { get; set; }
            public Guid MSLANGID_TW_Clsid { get; set; }
            public uint dwFileCRC32 { get; set; }
            public uint dwFileLength { get; set; }
            public uint dwTotalWords { get; set; }
            public ushort wNumLangUsedInThisFile { get; set; }
            public ushort wNumLangInTable { get; set; }

            /// <summary>
            /// Throws StreamFormatException on a wrong magic or on any nonzero filler uint, with
            /// the position just past the offending field.
            /// </summary>
            public PhoneConversion_Header(MyBinaryReader reader)
            {
                Guid magic = reader.ReadGuid();
                if (magic != dwMagicBeg)
                    throw reader.FormatException();
                this.g1 = reader.ReadGuid();
                uint pad = reader.ReadUInt32();
                if (pad != 0)
                    throw reader.FormatException();
                this.MSLANGID_US_Clsid = reader.ReadGuid();
                this.MSLANGID_GB_Clsid = reader.ReadGuid();
                this.MSLANGID_JP_Clsid = reader.ReadGuid();
                this.MSLANGID_CH_Clsid = reader.ReadGuid();
                this.MSLANGID_TW_Clsid = reader.ReadGuid();
                this.dwFileCRC32 = reader.ReadUInt32();
                this.dwFileLength = reader.ReadUInt32();
                pad = reader.ReadUInt32();
                if (pad != 0)
                    throw reader.FormatException();
                pad = reader.ReadUInt32();
                if (pad != 0)
                    throw reader.FormatException();
                this.dwTotalWords = reader.ReadUInt32();
                this.wNumLangUsedInThisFile = reader.ReadUInt16();
                this.wNumLangInTable = reader.ReadUInt16();
            }

            public Guid MagicBeg
            {
                get { return dwMagicBeg; }
                set { dwMagicBeg = value; }
            }

            /// <summary>
            /// Mirrors the constructor field for field. Each Write(0) writes a 4-byte int because
            /// the literal is an int, which matches the uint filler the constructor checks.
            /// </summary>
            public void Save(MyBinaryWriter writer)
            {
                writer.Write(dwMagicBeg);
                writer.Write(this.g1);
                writer.Write(0);
                writer.Write(this.MSLANGID_US_Clsid);
                writer.Write(this.MSLANGID_GB_Clsid);
                writer.Write(this.MSLANGID_JP_Clsid);
                writer.Write(this.MSLANGID_CH_Clsid);
                writer.Write(this.MSLANGID_TW_Clsid);
                writer.Write(this.dwFileCRC32);
                writer.Write(this.dwFileLength);
                writer.Write(0);
                writer.Write(0);
                writer.Write(this.dwTotalWords);
                writer.Write(this.wNumLangUsedInThisFile);
                writer.Write(this.wNumLangInTable);
            }

            public void Dump(TextWriter writer)
            {
                writer.WriteLine("the Pronunciation File MagicBeg: {0}", dwMagicBeg);
                writer.WriteLine("phonetic guid vector: {0}", this.g1);
                writer.WriteLine("the Pronunciation File MagicEnd: {0}", MSLANGID_US_Clsid);
                writer.WriteLine("clsid: {0}", MSLANGID_GB_Clsid);
                writer.WriteLine("MSLANGID_JP_Clsid: {0}", MSLANGID_JP_Clsid);
                writer.WriteLine("MSLANGID_CH_Clsid: {0}", MSLANGID_CH_Clsid);
                writer.WriteLine("MSLANGID_TW_Clsid: {0}", MSLANGID_TW_Clsid);
                writer.WriteLine("_dwFileLength: {0}, _wNumLangInTable: {1}, _wNumLangUsedInThisFile: {2}, _dwTotalWords: {3}, _dwFileCRC32: {4:X8}",
                    dwFileLength, wNumLangInTable, wNumLangUsedInThisFile, dwTotalWords, dwFileCRC32);
            }
        }



        /// <summary>
        /// A 16-byte word table entry. adwBlobPosPron is not part of it: AppLex.Load fills it only
        /// for words whose dwWordBlobPos is nonzero and whose wWordPronCount is positive, and for
        /// all other words it stays null.
        /// </summary>
        class WordHeader
        {
            public uint dwWordLangId { get; set; }
            public uint dwWordBlobPos { get; set; } // 0 means no blob
            /// <summary>
            /// Read as a signed int. AppLex treats the word as having records only when this is
            /// greater than zero.
            /// </summary>
            public int wWordPronCount { get; set; }
            public uint wNumPronInBlobs { get; set; }
            public uint[] adwBlobPosPron { get; set; } // always of size wWordPronCount


            public WordHeader (MyBinaryReader reader)
            {
                this.dwWordLangId = reader.ReadUInt32();
                this.dwWordBlobPos = reader.ReadUInt32();
                this.wWordPronCount = reader.ReadInt32();
                this.wNumPronInBlobs = reader.ReadUInt32();
            }
            public void Save(MyBinaryWriter writer)
            {
                writer.Write(this.dwWordLangId);
                writer.Write(this.dwWordBlobPos);
                writer.Write(this.wWordPronCount);
                writer.Write(this.wNumPronInBlobs);
            }

            public void Dump(TextWriter writer)
            {
                writer.WriteLine("dwLangId[{0}] wNumPronInBlobs[{1}] dwBlobPos[{2}] wWordPronCount[{3}]\n",
                    this.dwWordLangId, this.wNumPronInBlobs, this.dwWordBlobPos, this.wWordPronCount);
            }
        }


        /// <summary>
        /// One 16-byte language table entry made of four uints. It is written back as read, apart
        /// from values changed through its setters.
        /// </summary>
        class LangID_Header
        {
            uint dwLangId;
            uint dwSpeaker;
            uint dwEngineID;
            uint pad;
            public LangID_Header(MyBinaryReader reader)
            {
                this.dwLangId = reader.ReadUInt32();
                this.dwSpeaker = reader.ReadUInt32();
                this.dwEngineID = reader.ReadUInt32();
                this.pad = reader.ReadUInt32();
            }


            /// <summary>
            /// AppLex uses this to size the filler after the language table, so it must match the
            /// four uint reads in the constructor.
            /// </summary>
            public static uint GetSize()
            {
                return 4 * 4; // 4 times the size of a uint
            }

            public uint GetLangID()
            {
                return this.dwLangId;
            }
            public void SetLangID(uint lang)
            {
                this.dwLangId = lang;
            }
            public uint GetSpeaker()
            {
                return this.dwSpeaker;
            }
            public void SetSpeaker(uint speaker)
            {
                this.dwSpeaker = speaker;
            }
            public uint GetEngineID()
            {
                return this.dwEngineID;
            }
            public void SetEngineID(uint engine)
            {
                this.dwEngineID = engine;
            }
            public uint Pad()
            {
                return this.pad;
            }
            public void Pad(uint pad)
            {
                this.pad = pad;
            }
            public void Save(MyBinaryWriter writer)
            {
                writer.Write(this.dwLangId);
                writer.Write(this.dwSpeaker);
                writer.Write(this.dwEngineID);
                writer.Write(this.pad);
            }
        }


        /// <summary>
        /// Variable-length record with these fields in order: total byte length, offset of the next
        /// record in its chain (0 ends the chain), phoneme count, null-terminated UTF-16 grapheme,
        /// and then that many phoneme entries.
        /// </summary>
        class WordPronunciationRecord
        {
            uint dwBlobPosNext;
            string grapheme;
            PhonemeEntry[] phns;
            public WordPronunciationRecord(MyBinaryReader reader)
            {
                long start = reader.Position;
                // dwBlobLen counts the whole record, including these first 12 bytes of fixed
                // fields.
                uint dwBlobLen = reader.ReadUInt32();
                this.dwBlobPosNext = reader.ReadUInt32();
                uint dwNumPhones = reader.ReadUInt32();
                this.grapheme = reader.ReadStringUnicode();
                // each phoneme entry takes at least a uint id and a terminating char
                long remaining = Math.Min(start + dwBlobLen, reader.Length) - reader.Position;
                // For example, a record at 1000 with dwBlobLen 40 and grapheme "ab" has 1040 -
                // 1018 = 22 bytes left. That allows at most 3 phonemes, since 4 * 6 = 24 exceeds
                // 22.
                if ((long)dwNumPhones * 6 > remaining)
                    throw reader.FormatException();
                this.phns = new PhonemeEntry[dwNumPhones];
                for (int i = 0; i < this.phns.Length; i++)
                    this.phns[i] = new PhonemeEntry(reader);
                // The parsed content must end exactly at start + dwBlobLen. Records therefore
                // carry no slack, and re-saving an unchanged record reproduces its length.
                if (reader.Position != start + dwBlobLen)
                    throw reader.FormatException();
            }


            /// <summary>
            /// Offset of the next record in this chain. SaveLex and Dump stop walking when it is 0.
            /// </summary>
            public uint Next()
            {
                return this.dwBlobPosNext;
            }
            public void Next(uint next)
            {
                this.dwBlobPosNext = next;
            }
            public string Grapheme
            {
                get { return grapheme; }
                set { grapheme = value; }
            }
            public PhonemeEntry[] Phns
            {
                get { return phns; }
                set { phns = value; }
            }
            public void Save(MyBinaryWriter writer)
            {

                long start = writer.Position;

                // Recomputes the length from the content, counting 2 bytes per char plus a 2-byte
                // terminator. For example, grapheme "ab" with one phoneme "x" gives 12 + 6 + (4 +
                // 4) = 26.
                int dwBlobLen = 12 + (this.grapheme.Length * 2 + 2);
                for (int i = 0; i < this.phns.Length; i++)
                {
                    dwBlobLen += 4 + (this.phns[i].Phoneme.Length * 2 + 2);
                }

                writer.Write(dwBlobLen);
                writer.Write(this.dwBlobPosNext);
                // phns.Length is an int, so this writes the 4-byte count that the constructor
                // reads as a uint.
                writer.Write(this.phns.Length);
                writer.WriteStringUnicode(this.grapheme);

                for (int i = 0; i < this.phns.Length; i++)
                {
                    phns[i].Save(writer);
                }

                // Throws if the bytes actually written disagree with the computed length.
                if (writer.Position != start + dwBlobLen)
                    throw new Exception();
            }

            public void SetLangID(uint dwLangId)
            {
                for (int i = 0; i < phns.Length; i++)
                    phns[i].dwPhonemeId = dwLangId;
            }

            /// <summary>
            /// Prints each phoneme id as eight hex digits; for example, id 26 appears as
            /// [0000001A].
            /// </summary>
            public void Dump(TextWriter writer, int type)
            {
                writer.Write("dwBlobPosNext: {0}", dwBlobPosNext);
                writer.Write(", sGrapheme: {0}", grapheme);
                writer.Write(", Num: {0}", phns.Length);
                foreach (PhonemeEntry p in phns)
                    writer.Write(" [{0:X8}]", p.dwPhonemeId);
                writer.WriteLine();
            }
            /// <summary>
            /// A uint id followed by a null-terminated UTF-16 string. The read drops the
            /// terminator, and Save writes it back.
            /// </summary>
            public sealed class PhonemeEntry
            {
                string phoneme;
                public PhonemeEntry(MyBinaryReader reader)
                {
                    this.dwPhonemeId = (uint)reader.ReadUInt32();
                    this.phoneme = reader.ReadStringUnicode();
                }
                public uint dwPhonemeId;
                public String Phoneme
                {
                    get { return phoneme; }
                    set { phoneme = value; }
                }
                public void Save(MyBinaryWriter writer)
                {
                    writer.Write(this.dwPhonemeId);
                    writer.WriteStringUnicode(this.phoneme);
                }
                public void Dump(TextWriter writer, int type)
                {
                    // Builds a dash-joined list of char codes and then drops the leading dash; for
                    // example, "ab" prints as "97-98".
                    string g = string.Empty;
                    foreach (char ch in phoneme)
                    {
                        g += string.Format("-{0}", (int)ch);
                    }
                    writer.Write(", sGrapheme: {0}", g.Substring(1));
                }
            };

        }
    }
}
