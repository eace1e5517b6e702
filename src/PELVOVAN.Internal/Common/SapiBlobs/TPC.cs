/*
 * Parses a binary language-model blob from a stream into a header, a raw discount buffer, a hashed
 * unigram table and a table of trigram records. Callers can then edit unigram and trigram counts,
 * and Save writes the same sections back in the same order. The constructor reads the sections
 * strictly in file order, and each section's size comes from fields of the header, which is read
 * first. Trigram edits and readable trigram dumps depend on a TopicLexicon attached through DLM,
 * whose word IDs are tried before the unigram table's. Dump, DumpHead and DumpWL print text views
 * of the parsed data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
	internal class TPC
	{
		#region -- Public Members --

		public TPC(Stream stream)
		{
			// The flag only selects how the unigram hash folds case, and it comes from the machine
			// running this code, not from the blob, so unigram lookups depend on the machine that
			// loads the file.
			bool being7andWin7 = DetermineIfWin7();

			MyBinaryReader reader = new MyBinaryReader(stream, System.Text.Encoding.Unicode);
			m_tpcHeader = new TpcHeader(reader);
			// The discount buffer length and both table sizes come from the header, so the header
			// must be parsed before any of them.
			m_tdz = new TrigramBackOffDiscounts(reader, m_tpcHeader.TrigramDiscountsSize);
			m_unigramTable = new UnigramTable(reader, m_tpcHeader.UnigramNumEntries, m_tpcHeader.UnigramCount, being7andWin7);
			m_trigramTreeTable = new TrigramTreeTable(reader, m_tpcHeader.TrigramNumEntries);
		}

		public TopicLexicon DLM
		{
			get
			{
				return m_dlm;
			}
			set
			{
				// Only a DLM lexicon whose Signature equals the header's TpcLmVersionId is kept;
				// any other value, including null, clears the current lexicon rather than leaving
				// the previous one attached.
				if (value != null && value.IsDLM && value.Signature == m_tpcHeader.TpcLmVersionId)
				{
					m_dlm = value;
				}
				else
				{
					m_dlm = null;
				}
			}
		}

		/// <summary>
		/// Returns false when the word is not in the unigram table; the new count must fit in 24
		/// bits to be kept by Save, since Unigram packs it above an 8-bit flags field.
		/// </summary>
		public bool SetUnigramCount(string word, uint newCount)
		{
			return m_unigramTable.SetUnigramCount(word, newCount);
		}

		/// <summary>
		/// Integer division truncates, so a count of 7 becomes 2 and a count of 2 becomes 0.
		/// </summary>
		public void DivideUnigramCountByThree()
		{
			m_unigramTable.DivideUnigramCountByThree();
		}

		/// <summary>
		/// Returns false if no lexicon is attached, if any word is unknown to both the lexicon and
		/// the unigram table, or if no trigram record holds exactly these three IDs in this order.
		/// Only an existing record's count changes; no record is added.
		/// </summary>
		public bool SetTrigramCount(string word1, string word2, string word3, uint count)
		{
			if (m_dlm == null)
				return false;
			else
			{
				int id1 = GetWordId(word1);
				if (id1 < 0)
					return false;

				int id2 = GetWordId(word2);
				if (id2 < 0)
					return false;

				int id3 = GetWordId(word3);
				if (id3 < 0)
					return false;

				// All three IDs are non-negative here, so the casts to uint keep their values.
				return m_trigramTreeTable.SetTrigramCounts((uint)id1, (uint)id2, (uint)id3, count);
			}
		}

		public void DumpUnigramCounts(TextWriter textWriter)
		{
			m_unigramTable.DumpUnigramCounts(textWriter);
		}

		public List<Unigram> GetUnigrams()
		{
			return m_unigramTable.GetUnigrams();
		}

		public void DumpTrigramCounts(TextWriter textWriter)
		{
			// Without an attached DLM each record prints nothing.
			m_trigramTreeTable.DumpTrigramCounts(textWriter, m_dlm, m_unigramTable);
		}

		public void Dump(TextWriter textWriter, int bltIndent = 0)
		{
			m_tpcHeader.Dump(textWriter);
			m_tdz.Dump(textWriter);
			m_unigramTable.Dump(textWriter, bltIndent);
			// With no DLM attached, trigrams print as numeric IDs instead of words.
			m_trigramTreeTable.Dump(textWriter, m_dlm, m_unigramTable);
		}

		public void DumpHead(TextWriter textWriter)
		{
			m_tpcHeader.Dump(textWriter);
			m_unigramTable.DumpHead(textWriter);
			m_trigramTreeTable.DumpHead(textWriter);
		}

		public void DumpWL(TextWriter textWriter)
		{
			string[] wordSet = m_unigramTable.GetWordList();
			if (wordSet == null)
				return;
			// Ordinal sorting orders words by UTF-16 code unit, so ASCII uppercase sorts before
			// lowercase, unlike TopicLexicon.DumpWL's default comparer.
			Array.Sort(wordSet, StringComparer.Ordinal);
			foreach (var word in wordSet)
				textWriter.WriteLine("{0}", word);
		}

		/// <summary>
		/// Writes the sections in the order the constructor reads them; each table recomputes its
		/// tree size from the entry count stored in the header, so header and tables agree only
		/// while those counts are unchanged.
		/// </summary>
		public void Save(FileStream fileStream)
		{
			MyBinaryWriter writer = new MyBinaryWriter(fileStream, System.Text.Encoding.Unicode);
			m_tpcHeader.Save(writer);
			m_tdz.Save(writer);
			m_unigramTable.Save(writer, m_tpcHeader.UnigramNumEntries);
			m_trigramTreeTable.Save(writer, m_tpcHeader.TrigramNumEntries);
		}

		#endregion -- Public Members --

		#region -- Private Members --

		private static bool DetermineIfWin7()
		{
			var os = Environment.OSVersion;
			// Requires Win32NT with major version 6 and minor version 2 or higher, and the caption
			// from SystemInformation must also contain "Windows 7"; only when both hold does the
			// unigram hash lower just 'A' to 'Z'.
			bool win7 = (os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor >=2);

			string caption = SystemInformation.Instance.OSCaption;
			bool being7andWin7 = win7 && caption.Contains("Windows 7");

			return being7andWin7;
		}

		/// <summary>
		/// A word found in the lexicon gets its lexicon ID; only a negative result there falls back
		/// to the unigram table, which also returns -1 when the word is absent. m_dlm must be
		/// non-null.
		/// </summary>
		private int GetWordId(string word)
		{
			int id = m_dlm.GetLwid(word);
			if (id < 0)
			{
				id = m_unigramTable.GetWordId(word);
			}
			return id;
		}

		private TpcHeader m_tpcHeader;
		private TrigramBackOffDiscounts m_tdz;
		private UnigramTable m_unigramTable;
		private TrigramTreeTable m_trigramTreeTable;
		private TopicLexicon m_dlm;

		#endregion -- Private Members --

		#region -- Private Classes --

		#region -- Class TpcHeader --

		/// <summary>
		/// Save writes the same fields in the same order as the constructor reads them, so a field
		/// added to one must be added to the other at the same position.
		/// </summary>
		private sealed class TpcHeader
		{
			public TpcHeader(MyBinaryReader reader)
			{
				Signature = reader.ReadUInt32();
				// The signature, the zero padding word and TpcVersionId are the only fields
				// checked; every other field is kept as read and written back unchanged.
				if (Signature != 0xFECEA7EE)
					throw reader.FormatException();
				int padding = reader.ReadInt32();
				if (padding != 0)
					throw reader.FormatException();
				TpcLmVersionId = reader.ReadUInt32();
				TpcVersionId = reader.ReadUInt32();
				if (TpcVersionId != 0x97498336)
					throw reader.FormatException();
				TrigramNumEntries = reader.ReadInt32();
				BufferSize = reader.ReadUInt32();
				UnigramNumEntries = reader.ReadInt32();
				TrigramDiscountsSize = reader.ReadInt32();
				OldDiscount = reader.ReadUInt32();
				StringBufferOffset = reader.ReadUInt32();
				UnigramHashes = reader.ReadInt32();
				UnigramCount = reader.ReadInt32();
				Timestamp1 = reader.ReadUInt32();
				Magic = reader.ReadUInt32();
				Reserved1 = reader.ReadUInt32();
				Reserved2 = reader.ReadUInt32();
				NewDiscount = reader.ReadUInt32();
				Timestamp2 = reader.ReadUInt32();
				NewMagic = reader.ReadSingle();
				Union2 = reader.ReadUInt32();
				TpcLmGuid = reader.ReadGuid();
			}

			public uint BufferSize { get; set; }
			public int UnigramCount { get; set; }
			public int UnigramNumEntries{ get; set; }
			public int TrigramNumEntries { get; set; }
			public uint TpcLmVersionId { get; set; }
			public int TrigramDiscountsSize { get; set; }
			public void Dump(TextWriter textWriter)
			{
				textWriter.WriteLine("Sig {0:X}, version {1:X}, TPC discount Version {2}",
					Signature, TpcLmVersionId, Union2);
				textWriter.WriteLine("TPC LM GUID = {0}",
					TpcLmGuid.ToString("N").ToUpperInvariant());
				textWriter.WriteLine("Unigram Hashes = {0}, Array = {1}",
					UnigramHashes, UnigramCount);
				textWriter.WriteLine("Trigram Hashes = {0}, Array = {1}, Stride = {2}",
					TrigramDiscountsSize, UnigramNumEntries, TrigramNumEntries);
				textWriter.WriteLine("Strings buffer = {0}, Size = {1}",
					StringBufferOffset, BufferSize);
				textWriter.Write("Discounts offset {0}, Old Discount {1}", TpcVersionId, OldDiscount);
				textWriter.WriteLine(", New Discount {0}, Magic {1}", NewDiscount, Magic, Reserved1, Reserved2);
				textWriter.WriteLine("Timestamps: {0:X}, {1:X}, NewMagic {2:F6}", Timestamp1, Timestamp2, NewMagic);
			}
			public void Save(MyBinaryWriter writer)
			{
				writer.Write(Signature);
				// Writes the zero padding word that the constructor requires.
				writer.Write(0);
				writer.Write(TpcLmVersionId);
				writer.Write(TpcVersionId);
				writer.Write(TrigramNumEntries);
				writer.Write(BufferSize);
				writer.Write(UnigramNumEntries);
				writer.Write(TrigramDiscountsSize);
				writer.Write(OldDiscount);
				writer.Write(StringBufferOffset);
				writer.Write(UnigramHashes);
				writer.Write(UnigramCount);
				writer.Write(Timestamp1);
				writer.Write(Magic);
				writer.Write(Reserved1);
				writer.Write(Reserved2);
				writer.Write(NewDiscount);
				writer.Write(Timestamp2);
				writer.Write(NewMagic);
				writer.Write(Union2);
				writer.Write(TpcLmGuid);
			}

			private uint Magic { get; set; }
			private float NewMagic { get; set; }
			private uint NewDiscount { get; set; }
			private uint OldDiscount { get; set; }
			private uint Reserved1 { get; set; }
			private uint Reserved2 { get; set; }
			private uint Signature { get; set; }
			private uint StringBufferOffset { get; set; }
			private uint Timestamp1 { get; set; }
			private uint Timestamp2 { get; set; }
			private Guid TpcLmGuid { get; set; }
			private uint TpcVersionId { get; set; }
			private int UnigramHashes { get; set; }
			private uint Union2 { get; set; }
		}

		#endregion -- Class TpcHeader --

		#region -- Class TrigramBackOffDiscounts --

		/// <summary>
		/// Holds the discount section as TrigramDiscountsSize raw bytes without interpreting them;
		/// Save writes them back unchanged.
		/// </summary>
		private sealed class TrigramBackOffDiscounts
		{
			public TrigramBackOffDiscounts(MyBinaryReader reader, int uniCount)
			{
				Bows = reader.ReadBytes(uniCount);
			}
			public void Dump(TextWriter textWriter)
			{
				textWriter.WriteLine("BOWS buffer has {0} bytes", Bows.Length);
				// Lists each byte other than '@' with its index.
				for (int idx = 0; idx < Bows.Length; idx++)
					if (Bows[idx] != '@')
						textWriter.WriteLine("{0,5}: {1}", idx, Bows[idx]);
			}
			public void Save(MyBinaryWriter writer)
			{
				writer.Write(Bows);
			}
			private byte[] Bows { get; set; }
		}

		#endregion -- Class TrigramBackOffDiscounts --

		#region -- Class TrigramTreeTable --

		/// <summary>
		/// Section layout: a 32-byte header of eight 32-bit words (marker, hash count, tree size,
		/// total size, record byte count, three zeros), then 8-byte hash values, then 16-byte
		/// trigram records, then padding up to the tree size.
		/// </summary>
		private sealed class TrigramTreeTable
		{
			public TrigramTreeTable(MyBinaryReader reader, int count)
			{
				uint ulvalue = reader.ReadUInt32();
				if (ulvalue != 0x12345678)
					throw reader.FormatException();

				int trigramTreeBufferSize = reader.ReadInt32();
				int treeSize = reader.ReadInt32();
				int tableStartOffset = reader.ReadInt32();
				// The total size must equal the header's TrigramNumEntries and also 8 bytes per
				// hash plus the tree size plus the 32-byte section header; for example, 50 hashes
				// and a tree of 568 bytes give 400 + 568 + 32 = 1000.
				if (tableStartOffset != count || 8 * trigramTreeBufferSize + treeSize + 32 != tableStartOffset)
					throw reader.FormatException();
				m_TTRBufNum = reader.ReadInt32();
				ulvalue = reader.ReadUInt32();
				if (ulvalue != 0)
					throw reader.FormatException();
				ulvalue = reader.ReadUInt32();
				if (ulvalue != 0)
					throw reader.FormatException();
				ulvalue = reader.ReadUInt32();
				if (ulvalue != 0)
					throw reader.FormatException();

				m_TTRBufHashArray = reader.ReadInt64(trigramTreeBufferSize);

				long dataStartOffset = reader.Position;

				// Each record takes 16 bytes, so m_TTRBufNum / 16 records are read; a byte count
				// that is not a multiple of 16, such as 40, reads 2 records (32 bytes) and then
				// fails the check below.
				m_TTRBufData = new TrigramData[m_TTRBufNum / 16];
				for (int i = 0; i < m_TTRBufData.Length; i++)
				{
					m_TTRBufData[i] = new TrigramData(reader);
				}
				if (reader.Position - dataStartOffset != m_TTRBufNum)
					throw reader.FormatException();
				// Skips the rest of the tree area so the reader ends at the start of the next
				// section.
				reader.ReadBytes(treeSize - m_TTRBufNum);
			}
			/// <summary>
			/// Linear scan that returns the first record whose three IDs match in order, or null.
			/// </summary>
			public TrigramData GetTrigramData(uint lwid1, uint lwid2, uint lwid3)
			{
				foreach (var rec in m_TTRBufData)
				{
					if (rec.LwId1 == lwid1 && rec.LwId2 == lwid2 && rec.LwId3 == lwid3)
						return rec;
				}
				return null;
			}
			public bool SetTrigramCounts(uint lwid1, uint lwid2, uint lwid3, uint count)
			{
				var rec = GetTrigramData(lwid1, lwid2, lwid3);
				if (rec == null)
					return false;

				rec.Count = count;
				return true;
			}
			public void DumpTrigramCounts(TextWriter textWriter, TopicLexicon lexicon, UnigramTable unigramTable)
			{
				foreach (var record in m_TTRBufData)
				{
					record.DumpTrigramCounts(textWriter, lexicon, unigramTable);
				}
			}
			public void Dump(TextWriter textWriter, TopicLexicon lexicon, UnigramTable unigramTable)
			{
				DumpHead(textWriter);
				foreach (var rec in m_TTRBufData)
					rec.Dump(textWriter, lexicon, unigramTable);
			}
			public void DumpHead(TextWriter textWriter)
			{
				textWriter.WriteLine("Trigram Tree Buffer size {0}, values {1}, count {2}",
					m_TTRBufNum, m_TTRBufHashArray.Length, m_TTRBufData.Length);
			}
			public void Save(MyBinaryWriter writer, int uniEntries)
			{
				writer.Write(0x12345678);
				writer.Write(m_TTRBufHashArray.Length);
				// Recomputes the tree size from the passed total so the read-time equation holds
				// again: a total of 1000 with 50 hashes gives 1000 - 400 - 32 = 568.
				int treeTotalSize = uniEntries - 8 * m_TTRBufHashArray.Length - 32;
				writer.Write(treeTotalSize);
				writer.Write(uniEntries);
				writer.Write(m_TTRBufNum);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);

				writer.Write(m_TTRBufHashArray);

				foreach (var cur in m_TTRBufData)
				{
					cur.Save(writer);
				}
				// Pads after the records up to the tree size, matching the bytes skipped on read.
				writer.WritePad(treeTotalSize - m_TTRBufNum);
			}

			#region -- TrigramData class --
			/// <summary>
			/// A 16-byte record: an int kept as Nx, two packed words holding three word IDs, and
			/// the count.
			/// </summary>
			internal sealed class TrigramData
			{
				public TrigramData(MyBinaryReader reader)
				{
					Nx = reader.ReadInt32();
					uint x = reader.ReadUInt32();
					uint y = reader.ReadUInt32();
					Count = reader.ReadUInt32();

					// LwId1 is split across both packed words, with its high bits above bit 21 of
					// x and its low 10 bits above bit 21 of y, while LwId3 and LwId2 take the low
					// 21 bits of x and y. For LwId1 4660, x carries 4 (4660 >> 10) and y carries
					// 564 (4660 & 0x3FF), and 4 << 10 | 564 gives 4660 again.
					LwId1 = ((x >> 21) << 10) | ((y >> 21) & 0x3FF);
					LwId2 = (y & 0x1FFFFF);
					LwId3 = (x & 0x1FFFFF);
				}
				public uint LwId1 { get; set; }
				public uint LwId2 { get; set; }
				public uint LwId3 { get; set; }
				public uint Count { get; set; }

				/// <summary>
				/// Prints nothing without a lexicon, unlike Dump, which falls back to numeric IDs.
				/// </summary>
				public void DumpTrigramCounts(TextWriter textWriter, TopicLexicon lexicon, UnigramTable unigramTable)
				{
					if (lexicon != null)
					{
						// DLM ID. Word IDs for global will be in the upper range.
						string s1 = (LwId1 < lexicon.NumLmEntries) ? lexicon.GetWord((int)LwId1) : unigramTable.GetWord(LwId1);
						// An ID missing from the unigram table prints as empty text, because
						// GetWord returns null.
						string s2 = (LwId2 < lexicon.NumLmEntries) ? lexicon.GetWord((int)LwId2) : unigramTable.GetWord(LwId2);
						string s3 = (LwId3 < lexicon.NumLmEntries) ? lexicon.GetWord((int)LwId3) : unigramTable.GetWord(LwId3);
						textWriter.WriteLine("3gram: {0} {1} {2} {3}", s1, s2, s3, Count);
					}
				}

				public void Dump(TextWriter textWriter, TopicLexicon lexicon, UnigramTable unigramTable)
				{
					if (lexicon == null)
					{
						textWriter.WriteLine("3gram: {0,5} {1,5} {2,5} {3}",
							LwId1, LwId2, LwId3, Count);
					}
					else
					{
						// DLM ID. Word IDs for global will be in the upper range.
						string s1 = (LwId1 < lexicon.NumLmEntries) ? lexicon.GetWord((int)LwId1) : unigramTable.GetWord(LwId1);
						string s2 = (LwId2 < lexicon.NumLmEntries) ? lexicon.GetWord((int)LwId2) : unigramTable.GetWord(LwId2);
						string s3 = (LwId3 < lexicon.NumLmEntries) ? lexicon.GetWord((int)LwId3) : unigramTable.GetWord(LwId3);
						textWriter.WriteLine("3gram: {0,17} {1,17} {2,17} {3}",
							s1, s2, s3, Count);
					}
				}

				public void Save(MyBinaryWriter writer)
				{
					writer.Write(Nx);
					// Packs the IDs back into the layout the constructor unpacks; LwId2 and LwId3
					// must fit in 21 bits and LwId1 in 21 bits (11 in x, 10 in y), or their bits
					// land in neighbouring fields.
					uint expectOne = (LwId1 >> 10) << 21 | LwId3;
					writer.Write(expectOne);
					expectOne = (LwId1 & 0x3FF) << 21 | LwId2;
					writer.Write(expectOne);
					writer.Write(Count);
				}
				private int Nx { get; set; }
			}

			#endregion -- TrigramData class --

			private long[] m_TTRBufHashArray;
			private int m_TTRBufNum;
			private TrigramData[] m_TTRBufData;
		}

		#endregion -- Class TrigramTreeTable --

		#region -- Class UnigramTable --

		/// <summary>
		/// Uses the same 32-byte section header as the trigram table, then 8-byte hash buckets,
		/// then variable-length unigram records. Buckets and collision links refer to records by
		/// their byte offset from the start of the record area.
		/// </summary>
		private sealed class UnigramTable
		{
			public UnigramTable(MyBinaryReader reader, int count, int unigrams, bool win7CaseInsensitiveHash)
			{
				// Selects the case folding used by GetHashedItemOffset.
				m_win7 = win7CaseInsensitiveHash;

				uint ulvalue = reader.ReadUInt32();
				if (ulvalue != 0x12345678)
					throw reader.FormatException();

				int hashbufsize = reader.ReadInt32();
				int treeSize = reader.ReadInt32();
				int tableStartOffset = reader.ReadInt32();
				// The same size equation as the trigram table, here checked against the header's
				// UnigramNumEntries.
				if (tableStartOffset != count || 8 * hashbufsize + treeSize + 32 != tableStartOffset)
					throw reader.FormatException();
				m_unigramBufferSize = reader.ReadInt32();
				ulvalue = reader.ReadUInt32();
				if (ulvalue != 0)
					throw reader.FormatException();
				ulvalue = reader.ReadUInt32();
				if (ulvalue != 0)
					throw reader.FormatException();
				ulvalue = reader.ReadUInt32();
				if (ulvalue != 0)
					throw reader.FormatException();

				m_hashes = reader.ReadInt64(hashbufsize);

				long dataStartOffset = reader.Position;

				// The number of entries comes from the header's UnigramCount; the byte size of the
				// record area is checked only after all entries are read.
				m_unigramEntries = new Unigram[unigrams];
				for (int i = 0; i < m_unigramEntries.Length; i++)
				{
					// Takes the offset before reading, so the dictionary key is the record's
					// start, which is the value that buckets and CollisionNext hold.
					var pos = reader.Position - dataStartOffset;
					m_unigramEntries[i] = new Unigram(reader);
					m_unigramEntries[i].BufferOffset = pos;
					m_unigramBuffer.Add(pos, m_unigramEntries[i]);
				}

				// Every word must resolve from its own bucket to its own entry. A wrong hash
				// variant, a broken chain, an empty word or a duplicate word, which resolves to
				// the earlier copy, raises FormatException. A bucket offset that starts no record
				// throws KeyNotFoundException instead.
				foreach (var unigram in m_unigramEntries)
				{
					Unigram hashedItem = FindWord(unigram.Word);
					if (hashedItem != unigram)
						throw reader.FormatException();
				}

				if (reader.Position - dataStartOffset != m_unigramBufferSize)
					throw reader.FormatException();
				// Skips the rest of the tree area past the records.
				reader.ReadBytes(treeSize - m_unigramBufferSize);
			}

			/// <summary>
			/// Hashes each UTF-16 unit as hash * 65536 + hash * 64 + unit with 32-bit wraparound,
			/// then takes the remainder by bufferSize, which must be positive. Without the Windows
			/// 7 variant every character is lowered with the invariant culture; with it only 'A' to
			/// 'Z' are lowered. Example: "ab" gives 97, then 97 * 65536 + 97 * 64 + 98 = 6363298,
			/// which is bucket 98 of 100, and "AB" lands there too in both modes.
			/// </summary>
			public int GetHashedItemOffset(string word, int bufferSize)
			{
				uint hash = 0;
				foreach (var badc in word)
				{
					ushort val;
					if (!m_win7 || (badc >= 'A' && badc <= 'Z'))
					{
						val = char.ToLowerInvariant(badc);
					}
					else
					{
						val = badc;
					}
					hash = (hash << 16) + (hash << 6) + val;
				}
				return (int)(hash % bufferSize);
			}

			public Unigram FindWord(string key)
			{
				if (String.IsNullOrEmpty(key))
					return null;

				int hashBucket = GetHashedItemOffset(key, m_hashes.Length);
				// The low 32 bits of a bucket hold the record offset. Since the hash lowers case
				// but the comparison below is ordinal, words that differ only in case share a
				// bucket and are told apart along the chain.
				long localIndex = m_hashes[hashBucket] & 0xFFFFFFFF;
				// An offset that starts no record makes the dictionary throw KeyNotFoundException.
				Unigram targ = m_unigramBuffer[localIndex];
				while (!key.Equals(targ.Word, StringComparison.Ordinal))
				{
					if (targ.CollisionNext < 0) // no more bump nodes
						return null;

					// look for more
					targ = m_unigramBuffer[targ.CollisionNext];
				}

				return targ;
			}

			public void DumpUnigramCounts(TextWriter textWriter)
			{
				foreach (var unigram in m_unigramEntries)
				{
					textWriter.WriteLine("UNICNT {0} {1}", unigram.Word, unigram.Cnt);
				}
			}

			public List<Unigram> GetUnigrams()
			{
				var list = new List<Unigram>();
				foreach (var unigram in m_unigramEntries)
				{
					list.Add(unigram);
				}
				return list;
			}

			public void Dump(TextWriter textWriter, int indent)
			{
				DumpHead(textWriter);
				foreach (var unigram in m_unigramEntries)
				{
					unigram.Dump(textWriter, indent);
				}
			}

			public void DumpHead(TextWriter textWriter)
			{
				textWriter.WriteLine("Unigram buffer has {0} bytes, hashes {1}, entries {2}",
					m_unigramBufferSize, m_hashes.Length, m_unigramEntries.Length);
			}

			public string[] GetWordList()
			{
				string[] wordset = new string[m_unigramEntries.Length];
				for (int i = 0; i < m_unigramEntries.Length; i++)
					wordset[i] = m_unigramEntries[i].Word;
				return wordset;
			}

			/// <summary>
			/// Linear scan by Id that returns null when no entry has it.
			/// </summary>
			public string GetWord(uint id)
			{
				foreach (var entry in m_unigramEntries)
				{
					if (entry.Id == id)
						return entry.Word;
				}
				return null;
			}

			public int GetWordId(string word)
			{
				var unigram = FindWord(word);
				if (unigram == null)
					return -1;
				return (int)unigram.Id;
			}

			public bool SetUnigramCount(string word, uint newCount)
			{
				// find the word
				Unigram pUnigram = FindWord(word);
				if (pUnigram == null)
					return false;

				pUnigram.Cnt = newCount;
				return true;
			}

			public void DivideUnigramCountByThree()
			{
				foreach (var unigram in m_unigramEntries)
				{
					unigram.Cnt /= 3;
				}
			}

			/// <summary>
			/// Mirrors the trigram table's Save, recomputing the tree size from the passed total.
			/// Hashes and collision links are written as read, so they stay valid only while no
			/// record's word changes.
			/// </summary>
			public void Save(MyBinaryWriter writer, int UnigramEntries)
			{
				writer.Write(0x12345678);
				writer.Write(m_hashes.Length);
				int pad = 8 * m_hashes.Length;
				int treeTotalSize = UnigramEntries - pad - 32;
				writer.Write(treeTotalSize);
				writer.Write(UnigramEntries);
				writer.Write(m_unigramBufferSize);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);

				writer.Write(m_hashes);

				foreach (var unigram in m_unigramEntries)
				{
					unigram.Save(writer);
				}
				writer.WritePad(treeTotalSize - m_unigramBufferSize);
			}

			private long[] m_hashes;
			private Unigram[] m_unigramEntries;
			private int m_unigramBufferSize;
			private bool m_win7;
			/// <summary>
			/// Maps each record's byte offset to its entry; filled only by the constructor.
			/// </summary>
			private Dictionary<long, Unigram> m_unigramBuffer = new Dictionary<long, Unigram>();
		}

		#endregion -- Class UnigramTable --

		#region -- Class Unigram --

		/// <summary>
		/// An on-disk record: collision link, ID, discount, a word packing the count and flags,
		/// then the word string.
		/// </summary>
		internal class Unigram
		{
			public Unigram(MyBinaryReader reader)
			{
				m_collisionBump = reader.ReadInt32();
				m_id = reader.ReadUInt32();
				m_discount = reader.ReadUInt32();
				uint val = reader.ReadUInt32();
				// The top 24 bits are the count and the low 8 bits are flags; for 0x00000305 the
				// count is 3 and the flags are 5.
				m_count = val >> 8;
				m_flags = (byte)(val & 0xFF);

				m_word = reader.ReadStringUnicode();
				// An even-length word is followed by one extra 16-bit value, which is skipped on
				// read and written as zero by Save, so read and write lay out the record the same
				// way.
				if (m_word.Length % 2 == 0)
					reader.ReadUInt16();
			}
			public uint Id { get { return m_id; } set { m_id = value; } }
			public string Word { get { return m_word; } set { m_word = value; } }
			public int CollisionNext { get { return m_collisionBump; } set { m_collisionBump = value; } }
			public uint Cnt { get { return m_count; } set { m_count = value; } }
			/// <summary>
			/// Set by UnigramTable after reading; it is not written by Save.
			/// </summary>
			public long BufferOffset { get { return m_bufferOffset; } set { m_bufferOffset = value; } }
			public void Dump(TextWriter textWriter, int indent = 0)
			{
				// Indent zero selects the short format; any other value also prints the offset and
				// the collision link.
				if (indent == 0)
				{
					textWriter.WriteLine("Unigram: ID {0}, discount {1}, count {2}, flags {3}, word \"{4}\"",
						m_id, m_discount, m_count, m_flags, m_word);
				}
				else
				{
					textWriter.WriteLine("Unigram: ID {0}, discount {1}, count {2}, word \"{3}\", @{4}, next {5}, flags {6}",
						m_id, m_discount, m_count, m_word, m_bufferOffset, m_collisionBump, m_flags);
				}
			}
			public void Save(MyBinaryWriter writer)
			{
				writer.Write(m_collisionBump);
				writer.Write(m_id);
				writer.Write(m_discount);
				uint val = m_count << 8 | (uint)m_flags;
				writer.Write(val);
				writer.WriteStringUnicode(m_word);
				if (m_word.Length % 2 == 0)
					writer.Write((ushort)0);
			}

			long m_bufferOffset;
			private int m_collisionBump;
			private uint m_id;
			private uint m_discount;
			private uint m_count;
			private byte m_flags;
			private string m_word;
		}

		#endregion -- Class Unigram --

		#endregion -- Private Classes --
	}
}
