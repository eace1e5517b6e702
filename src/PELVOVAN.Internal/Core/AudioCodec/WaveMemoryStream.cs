/*
 * Wraps a byte array of samples as an NAudio WaveStream with a caller-given format, so in-memory
 * audio reads like a file; Length and Position are byte offsets into the wrapped MemoryStream.
 */
using System;
using System.IO;
using PELVOVAN.Internal.Common;
using NAudio.Wave;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core.AudioCodec
{
	class WaveMemoryStream : WaveStream
	{
		MemoryStream _audio_data;
		WaveFormat _format;

		public WaveMemoryStream(byte[] samples, WaveFormat format)
		{
			_format = format;
			_audio_data = new MemoryStream(samples);
		}

		public override WaveFormat WaveFormat
		{
			get 
			{ 
				return _format; 
			}
		}

		public override long Length
		{
			get { return _audio_data.Length; }
		}

		public override long Position
		{
			set 
			{ 
				_audio_data.Seek(value, SeekOrigin.Begin); 
			}
			get 
			{ 
				return _audio_data.Position; 
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Reads must be whole blocks: with BlockAlign 4, a count of 6 logs an error and
			// throws, while 8 is passed through.
			if ((count % _format.BlockAlign) != 0)
			{
				PELVOVANContainer.CurrentLog.Error(string.Format(@"Attempt to read {0} bytes from waveform stream which is not aligned (blockalign = {1})", count, _format.BlockAlign));
				throw new ApplicationException("Stream read count not aligned");
			}

			var wasRead = _audio_data.Read(buffer, offset, count);
			return wasRead;
		}
	}
}
