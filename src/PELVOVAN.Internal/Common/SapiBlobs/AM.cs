/*
 * Reads the fixed-size header at the start of an acoustic model stream and exposes one count taken
 * from it. AM wraps the stream in a SapiResourcesBinaryReader and hands it to
 * AcousticModelFileHeader, whose constructor reads every header field. Nothing else is read from
 * the stream after that. Dump and the seconds methods work only on the stored header fields.
 */
using PELVOVAN.Common;
using System;
using System.Text;
using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    /// <summary>
    /// Keeps only the parsed header, not the reader or the stream. The reader is never disposed, so
    /// the stream stays open and stays with the caller.
    /// </summary>
    class AM
    {
        private AM_Base.AcousticModelFileHeader h;

        /// <summary>
        /// Reads from the stream's current position, so the stream must sit on the header's first
        /// byte. The header takes 16 + 16 + 48 + 16 + 128 = 224 bytes: three GUIDs plus blocks of
        /// 12 and 32 uints. Any bytes after it are left unread.
        /// </summary>
        public AM(Stream stream)
        {
            // Encoding.Unicode only affects char and string reads; the header itself uses only
            // GUID and uint reads.
            SapiResourcesBinaryReader reader = new SapiResourcesBinaryReader(stream, Encoding.Unicode);
            this.h = new AM_Base.AcousticModelFileHeader(reader);
        }

        /// <summary>
        /// Prints the contents of this file to the specified text stream.
        /// </summary>
        public void Dump(TextWriter writer)
        {
            h.Dump(writer);                
        }


        /// <summary>
        /// DumpAcousticAdaptMaterialSeconds() writes the total number of seconds of
        /// acoustic adapt material that was used to adapt this SAPI acoustic
        /// model.
        /// </summary>
        public void DumpAcousticAdaptMaterialSeconds(TextWriter writer)
        {
            // Integer division truncates, so a stored value of 12345 prints as 123.
            writer.WriteLine("acoustic adapt material: {0} seconds", this.h.Num100SecondsOfAcousicAdaptRecordings / 100);
        }

        /// <summary>
        /// Returns the same truncated quotient that DumpAcousticAdaptMaterialSeconds prints; for
        /// example, 250 gives 2.
        /// </summary>
        public uint GetAcousticAdaptMaterialSeconds()
        {
            return this.h.Num100SecondsOfAcousicAdaptRecordings / 100;
        }
        
        public void Save(FileStream fileOut)
        {
        }
    }

    namespace AM_Base
    {
        /// <summary>
        /// The constructor reads the fields in file order. If the stream is short, one of the reads
        /// throws before the object exists, so a constructed header always has 12 values1 and 32
        /// values2 entries.
        /// </summary>
        class AcousticModelFileHeader
        {
            Guid magic;
            Guid guid1;
            uint[] values1;
            Guid guid2;
            uint[] values2;

            public AcousticModelFileHeader(SapiResourcesBinaryReader reader)
            {
                this.magic = reader.ReadGuid();
                if (this.magic != new Guid("00000000-0000-0000-0000-000000000000"))
                    throw reader.FormatException();
                this.guid1 = reader.ReadGuid();
                this.values1 = reader.ReadUInt32(12);
                this.guid2 = reader.ReadGuid();
                this.values2 = reader.ReadUInt32(32);
            }

            /// <summary>
            /// Returns entry 22 of values2 unchanged. values2 starts 80 bytes into the header, so
            /// this uint sits at byte 80 + 22 * 4 = 168.
            /// </summary>
            public uint Num100SecondsOfAcousicAdaptRecordings
            {
                get { return this.values2[22]; }
            }

            public void Dump(TextWriter writer)
            {
                writer.WriteLine("the Pronunciation File MagicBeg: {0}", magic);
                writer.WriteLine("the Pronunciation File MagicEnd: {0}", guid1);
                writer.WriteLine("values1[0..3]: {0} {1} {2} {3}", values1[0], values1[1], values1[2], values1[3]);
                writer.WriteLine("values1[4..7]: {0} {1} {2} {3}", values1[4], values1[5], values1[6], values1[7]);
                writer.WriteLine("values1[8..11]: {0} {1} {2} {3}", values1[8], values1[9], values1[10], values1[11]);
                writer.WriteLine("clsid: {0}", guid2);
                writer.WriteLine("values2[0..3]: {0} {1} {2} {3}", values2[0], values2[1], values2[2], values2[3]);
                writer.WriteLine("values2[4..7]: {0} {1} {2} {3}", values2[4], values2[5], values2[6], values2[7]);
                writer.WriteLine("values2[8..11]: {0} {1} {2} {3}", values2[8], values2[9], values2[10], values2[11]);
                writer.WriteLine("values2[12..15]: {0} {1} {2} {3}", values2[12], values2[13], values2[14], values2[15]);
                writer.WriteLine("values2[16..19]: {0} {1} {2} {3}", values2[16], values2[17], values2[18], values2[19]);
                // Slot 22 is printed through the property, so it shows the raw stored value, not
                // the value divided by 100.
                writer.WriteLine("values2[20..23]: {0} {1} {2} {3}", values2[20], values2[21], Num100SecondsOfAcousicAdaptRecordings, values2[23]);
                writer.WriteLine("values2[24..27]: {0} {1} {2} {3}", values2[24], values2[25], values2[26], values2[27]);
                writer.WriteLine("values2[28..31]: {0} {1} {2} {3}", values2[28], values2[29], values2[30], values2[31]);
            }
        }
    }
}
