/*
 * Parses a lexicon blob by reading a checked header and then seeking to each section offset it
 * lists: the word store, a column-hash-to-ID table, node and leaf arrays, and an optional block of
 * speakable flags. Before each seek it checks that the previous section did not run past the next
 * offset, and if it did, it logs an error and throws StreamFormatException. The header's IsDLM
 * value selects the word store type and the node layout. TPC uses IsDLM, Signature, GetLwid,
 * GetWord and NumLmEntries to resolve word IDs, and Dump prints the header, the word store and,
 * for DLM blobs, the node tree.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace PELVOVAN.Internal.Common.SapiBlobs
{
	internal class TopicLexicon
	{
		#region -- Public Members --

		public TopicLexicon(Stream stream)
		{
			var reader = new SapiResourcesBinaryReader(stream, System.Text.Encoding.Unicode);
			m_blobHeader = new BlobHeader(reader);

			// A count-prefixed bounds array is present only when the header ends before KsOffset.
			if (reader.BaseStream.Position < m_blobHeader.KsOffset)
			{
				var count = reader.ReadInt32();
				m_bounds = reader.ReadUInt32(count);
			}

			if (reader.BaseStream.Position > m_blobHeader.KsOffset)
			{
				PELVOVANContainer.CurrentLog.Error("Header sizes inconsistent");
				throw new StreamFormatException(reader.BaseStream);
			}
			// Seeks forward, so any gap before the word store is skipped.
			reader.BaseStream.Position = m_blobHeader.KsOffset;
			if (m_blobHeader.IsDLM)
			{
				m_words = new WordTrie(reader.BaseStream);
				// For a DLM the trie's entry count must equal the header's NumLmEntries.
				if (m_blobHeader.NumLmEntries != m_words.GetNumLmEntries())
				{
					PELVOVANContainer.CurrentLog.Error("Inconsistent entries count");
					throw new StreamFormatException(reader.BaseStream);
				}
			}
			else
			{
				m_words = new WordList(reader.BaseStream);
			}

			if (reader.BaseStream.Position > m_blobHeader.ColHashOffset)
			{
				PELVOVANContainer.CurrentLog.Error("KWL section to large");
				throw new StreamFormatException(reader.BaseStream);
			}
			reader.BaseStream.Position = m_blobHeader.ColHashOffset;
			if (m_blobHeader.IsDLM)
			{
				// A DLM stores all ColHashSize entries; otherwise the table starts at
				// FirstColHashId, so ColHashSize - FirstColHashId entries are read (100 and 20
				// give 80).
				m_colHashToId = reader.ReadUInt32(m_blobHeader.ColHashSize);
			}
			else
			{
				m_colHashToId = reader.ReadUInt32(m_blobHeader.ColHashSize - m_blobHeader.FirstColHashId);
			}

			if (reader.BaseStream.Position > m_blobHeader.NodalStart)
			{
				PELVOVANContainer.CurrentLog.Error("Col Hash section too large");
				throw new StreamFormatException(reader.BaseStream);
			}
			// Data from NodalStart up to UslmOffset is skipped and not kept.
			reader.BaseStream.Position = m_blobHeader.NodalStart;

			if (reader.BaseStream.Position > m_blobHeader.UslmOffset)
			{
				PELVOVANContainer.CurrentLog.Error("Nodal section too large");
				throw new StreamFormatException(reader.BaseStream);
			}
			reader.BaseStream.Position = m_blobHeader.UslmOffset;
			if (m_blobHeader.IsDLM)
			{
				// DLM layout: TreeNodeCount 32-bit nodes, then one leaf byte per node, then zero
				// bytes up to a 4-byte boundary, where (4 - n % 4) % 4 gives 2 bytes for 10 leaves
				// and none for 12.
				m_nodes = reader.ReadUInt32(m_blobHeader.TreeNodeCount);
				m_leaves = reader.ReadBytes(m_blobHeader.TreeNodeCount);
				// padding
				for (int padding = (4 - m_blobHeader.TreeNodeCount % 4) % 4; padding > 0; padding--)
				{
					var b = reader.ReadByte();
					if (b != 0)
					{
						PELVOVANContainer.CurrentLog.Error("Non-zero padding");
						throw new StreamFormatException(reader.BaseStream);
					}
				}
				// Reads one offset per block of 1024 nodes, so 2500 nodes give 1 + 2 = 3 offsets,
				// matching the pos >> 10 index in DumpNode.
				m_uslmOffsets = reader.ReadUInt32(1 + (m_blobHeader.TreeNodeCount >> 10));
			}
			else
			{
				// Non-DLM layout: leaf bytes first, then NumNodes node values and NumNodes
				// offsets.
				m_leaves = reader.ReadBytes(m_blobHeader.TreeNodeCount);
				m_nodes = reader.ReadUInt32(m_blobHeader.NumNodes);
				m_uslmOffsets = reader.ReadUInt32(m_blobHeader.NumNodes);
			}

			// A positive WordPadding is the absolute offset of an extra block that starts with a
			// fixed 32-bit signature and then holds one flag byte per LM entry.
			if (m_blobHeader.WordPadding > 0)
			{
				if (reader.BaseStream.Position > m_blobHeader.WordPadding)
				{
					PELVOVANContainer.CurrentLog.Error("Nodal data too long");
					throw new StreamFormatException(reader.BaseStream);
				}
				reader.BaseStream.Position = m_blobHeader.WordPadding;
				var val = reader.ReadUInt32();
				if (val != 0xFEED0004)
				{
					PELVOVANContainer.CurrentLog.Error("Bad word buffer padding signature");
					throw new StreamFormatException(reader.BaseStream);
				}
				m_speakableFlags = reader.ReadBytes(m_blobHeader.NumLmEntries);
			}

			// Bytes after the last parsed section are only counted, so that Dump can report them.
			m_unexpectedDataSize = reader.BaseStream.Length - reader.BaseStream.Position;
		}

		/// <summary>
		/// Exposes the header Version, which TPC compares with its own version ID before attaching
		/// this lexicon.
		/// </summary>
		public uint Signature { get { return m_blobHeader.Version; } }

		public bool IsDLM { get { return m_blobHeader.IsDLM; } }

		public int NumWords { get { return m_words.GetNumWords(); } }

		public int NumLmEntries { get { return m_words.GetNumLmEntries(); } }

		public void Dump(TextWriter textWriter)
		{
			Dump(textWriter, 0);
		}

		public void Dump(TextWriter textWriter, int bltIndent)
		{
			m_blobHeader.Dump(textWriter, m_words.GetNumWords());
			if (m_unexpectedDataSize > 0)
				textWriter.WriteLine("TopicLexicon contains {0} unexpected bytes, equivalent to {1} 32-bit numbers!", m_unexpectedDataSize, m_unexpectedDataSize / 4);

			m_words.Dump(0, textWriter, bltIndent);
			if (m_blobHeader.IsDLM)
				DumpNode(m_uslmOffsets[0], null, textWriter);
		}

		public void DumpWL(TextWriter textWriter)
		{
			string[] wordSet = m_words.GetWL();
			// Array.Sort without a comparer uses the default culture-sensitive string comparison,
			// so the order can differ from the ordinal sort in TPC.DumpWL.
			Array.Sort(wordSet);
			foreach (var word in wordSet)
				textWriter.WriteLine("{0}", word);
		}

		public List<string> GetWL()
		{
			var list = new List<string>();
			string[] wordSet = m_words.GetWL();
			Array.Sort(wordSet);
			foreach (var word in wordSet)
				list.Add(word);
			return list;
		}

		public int GetLwid(string word)
		{
			// Null or empty words return -1 without consulting the word store.
			if (String.IsNullOrEmpty(word))
				return -1;
			return m_words.GetLwid(word);
		}

		public string GetWord(int lwid)
		{
			return m_words.GetWord(lwid);
		}

		public void Save(FileStream fileStream)
		{
		}

		#endregion -- Public Members --

		#region -- Private Members --

		/// <summary>
		/// Walks one run of siblings starting at index n. Bit 0 clear marks an inner node: bits 16
		/// and up are appended in hex to the address, and bits 2 to 15 give a child offset added to
		/// the block offset for pos &gt;&gt; 10. Bit 0 set marks a leaf, which prints the address,
		/// bits 2 to 9 and the column-hash entry indexed by bits 10 and up. Bit 1 set ends the run.
		/// For example, 0x00410008 appends 41 and recurses to offset 2 within its block.
		/// </summary>
		private void DumpNode(uint n, string addr, TextWriter textWriter)
		{
			for (uint pos = n; pos < m_nodes.Length; pos++)
			{
				var nodeVal = m_nodes[pos];
				if ((nodeVal & 1) == 0)
				{
					string newAddr = (addr == null)
						? String.Format("{0:X}", nodeVal >> 16)
						: String.Format("{0}{1:X}", addr, nodeVal >> 16);
					DumpNode(m_uslmOffsets[pos >> 10] + ((nodeVal >> 2) & 0x3FFF), newAddr, textWriter);
				}
				else
				{
					textWriter.WriteLine("{0:X} {1:X3}: {2:X8}", addr, (nodeVal >> 2) & 0xFF, m_colHashToId[(nodeVal >> 10) & 0x3FFFFF]);
				}
				if ((nodeVal & 2) > 0)
					break;
			}
		}

		private BlobHeader m_blobHeader;
		private uint[] m_colHashToId;
		private IWordList m_words;
		private uint[] m_bounds;
		private uint[] m_nodes;
		private byte[] m_leaves;
		private uint[] m_uslmOffsets;
		private byte[] m_speakableFlags;
		private long m_unexpectedDataSize;

		#endregion -- Private Members --

		#region -- Private Class BlobHeader --

		/// <summary>
		/// Reads a fixed-order header and checks the signature, a -1 separator and a zero marker.
		/// </summary>
		private sealed class BlobHeader
		{
			public BlobHeader(SapiResourcesBinaryReader reader)
			{
				Signature = reader.ReadUInt32();
				if (Signature != 0xFECE0B53)
				{
					PELVOVANContainer.CurrentLog.Error("Bad blob signature");
					throw new StreamFormatException(reader.BaseStream);
				}

				Version = reader.ReadUInt32();
				Uid = reader.ReadUInt32();
				ColHashOffset = reader.ReadInt32();
				KsOffset = reader.ReadInt32();
				NodalStart = reader.ReadInt32();
				UslmOffset = reader.ReadInt32();
				WordPadding = reader.ReadInt32();
				Flags = reader.ReadUInt32();
				TreeNodeCount = reader.ReadInt32();
				NumNodes = reader.ReadInt32();
				UslmStart = reader.ReadInt32();
				UslmEnd = reader.ReadInt32();
				NodeData = reader.ReadInt32();
				int marker = reader.ReadInt32();
				if (marker != -1)
				{
					PELVOVANContainer.CurrentLog.Error("Bad blob header separator");
					throw new StreamFormatException(reader.BaseStream);
				}
				NumLmEntries = reader.ReadInt32();
				ColHashSize = reader.ReadInt32();
				FirstColHashId = reader.ReadInt32();
				FirstUserWordId = reader.ReadInt32();
				marker = reader.ReadInt32();
				if (marker != 0)
				{
					PELVOVANContainer.CurrentLog.Error("Inconsistent blob header");
					throw new StreamFormatException(reader.BaseStream);
				}
				LkfFlags = reader.ReadUInt32();

				if (NodalStart > ColHashOffset)
				{
					// When the column hash section comes before the nodal data, it must take 4
					// bytes per entry: ColHashSize 100 with FirstColHashId 20 requires NodalStart
					// = ColHashOffset + 320, and 100 with 100 requires + 400.
					if (NodalStart != ColHashOffset + 4 * (ColHashSize - (ColHashSize != FirstColHashId ? FirstColHashId : 0)))
					{
						PELVOVANContainer.CurrentLog.Error("Nodal data has bad size");
						throw new StreamFormatException(reader.BaseStream);
					}
				}
			}

			public int ColHashOffset { get; private set; }
			public int ColHashSize { get; private set; }
			public int FirstColHashId { get; private set; }
			public int KsOffset { get; private set; }
			public int NodalStart { get; private set; }
			public int NumNodes { get; private set; }
			public int NumLmEntries { get; private set; }
			public int TreeNodeCount { get; private set; }
			public int UslmOffset { get; private set; }
			public uint Version { get; private set; }
			public int WordPadding { get; private set; }

			public void Dump(TextWriter textWriter, int numWords)
			{
				if (IsDLM)
					textWriter.WriteLine("Sig {0:X}, version {1:X}, user {2}", Signature, Version, Uid);
				else
					textWriter.WriteLine("Sig {0:X}, version {1:X}", Signature, Version);

				textWriter.Write("KS word count {0}", NumLmEntries);
				if (!IsDLM)
					textWriter.Write(", LWID range {0}", numWords);
				if (WordPadding > 0)
					textWriter.Write("; EXT BUFFER PRESENT");

				textWriter.WriteLine();
				textWriter.Write("Wd Offset {0}", FirstColHashId);
				if (!IsDLM)
					textWriter.Write(", range [{0}-{1})/{2:X}", ColHashSize - FirstColHashId, ColHashSize, FirstUserWordId);
				textWriter.WriteLine();

				textWriter.Write("Node count {0}", TreeNodeCount);
				if (!IsDLM)
					textWriter.Write(", range [{0},{1})", NumNodes, TreeNodeCount + NumNodes);
				textWriter.WriteLine();

				textWriter.WriteLine("USLM Start {0}, end {1}, Node data {2}",
					UslmStart, UslmEnd, NodeData);
				textWriter.WriteLine("KS keys {0}, {1:X}",
					Flags, LkfFlags);

				textWriter.WriteLine("Buffer size is {0} or {1} entries",
					NodalSize, NodalSize / 4);
			}

			/// <summary>
			/// A blob is treated as DLM exactly when Version differs from Uid.
			/// </summary>
			public bool IsDLM
			{
				get
				{
					return Version != Uid;
				}
			}

			private uint Flags { get; set; }
			private int FirstUserWordId { get; set; }
			private uint LkfFlags { get; set; }
			/// <summary>
			/// The byte length from NodalStart to UslmOffset.
			/// </summary>
			private int NodalSize { get { return UslmOffset - NodalStart; } }
			private int NodeData { get; set; }
			private uint Signature { get; set; }
			private uint Uid { get; set; }
			private int UslmEnd { get; set; }
			private int UslmStart { get; set; }
		}

		#endregion -- Private Class BlobHeader --
	}
}
