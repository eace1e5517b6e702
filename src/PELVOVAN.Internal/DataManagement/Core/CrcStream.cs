using System;
using System.IO;
using Ionic.Crc;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// A stream over another one that keeps the CRC-32 of all bytes read through it and of all
    /// bytes written through it. Disposing it leaves the inner stream open.
    /// </summary>
    internal sealed class CrcStream : Stream
    {
        private readonly Stream _inner;
        private readonly CRC32 _readCrc = new CRC32();
        private readonly CRC32 _writeCrc = new CRC32();

        public CrcStream(Stream inner)
        {
            _inner = inner;
        }

        /// <summary>The CRC-32 of the bytes read so far.</summary>
        public uint ReadCrc => unchecked((uint)_readCrc.Crc32Result);

        /// <summary>The CRC-32 of the bytes written so far.</summary>
        public uint WriteCrc => unchecked((uint)_writeCrc.Crc32Result);

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => false;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _inner.Read(buffer, offset, count);
            _readCrc.SlurpBlock(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            _writeCrc.SlurpBlock(buffer, offset, count);
        }

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
