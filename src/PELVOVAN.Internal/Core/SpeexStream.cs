/*
 * Exposes Speex-encoded audio as a readable PCM WaveStream. Each constructor wraps its encoded
 * source, either a byte array or IPelvovanAudioData, in a stream and builds an NAudio
 * WaveFormatConversionStream to PCM over it. Length, Position and Read forward to that converter,
 * and WaveFormat reports the target PCM format. The Position and CurrentTime setters round down to
 * a whole block before seeking.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.AudioCodec;
using NAudio.Wave;
using NAudio.Wave;


namespace PELVOVAN.Internal.Core
{
    /// <summary>IDisposable</summary>
	// ReSharper disable InconsistentNaming
	class SpeexStream : WaveStream
	// ReSharper restore InconsistentNaming
	{
		private readonly WaveFormat m_wavFormat;
        private readonly SpeexCompressionManager m_speexManager;
        private readonly WaveFormatConversionStream m_waveStream;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="encodedBytes">May be empty but not null</param>
		public SpeexStream(byte[] encodedBytes)
		{
			m_wavFormat = WaveFormatFactory.CreatePcmFormat();
			m_speexManager = SpeexCompressionManager.Instance;

		    var memoryStream = new WaveMemoryStream(encodedBytes, SpeexCompressionManager.SpeexWaveFormat);
		    // The source stream stays open after the conversion stream is built, so the
		    // converter can read from it afterwards.
		    m_waveStream = new WaveFormatConversionStream(m_wavFormat, memoryStream);
		}

        public SpeexStream(IPelvovanAudioData src)
            :base()
        {
            // Only Speex-encoded source data is accepted; a mismatch is reported through
            // NotifyConstructorFailed.
            if (src.Format.Encoding != SpeexCompressionManager.SpeexWaveFormat.Encoding)
            {
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, new ArgumentException("The source IPelvovanAudioData must be of WaveFormatEncoding.SPEEX"));
            }

            m_wavFormat = WaveFormatFactory.CreatePcmFormat();
            m_speexManager = SpeexCompressionManager.Instance;

            var memoryStream = new PelvovanAudioDataStream(src);
            m_waveStream = new WaveFormatConversionStream(m_wavFormat, memoryStream);
        }

        #region Microsoft Dispose methods

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~SpeexStream()
        {
            Dispose(false);
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        #endregion


        #region overrides


        public override WaveFormat WaveFormat
		{
			get { return m_wavFormat; }
		}

		public override long Length
		{
			get { return m_waveStream.Length; }
		}

		public override long Position
		{
			get { return m_waveStream.Position; }
			set
			{
				// Rounds down to a multiple of BlockAlign so reads start on a whole frame; with
				// BlockAlign 2, a value of 1001 becomes 1000.
				value -= value % m_wavFormat.BlockAlign;
				m_waveStream.Position = value;
			}
		}

		public override TimeSpan CurrentTime
		{
			get
			{
				// A TimeSpan has 10,000,000 ticks per second, so ticks = 10^7 * bytes /
				// AverageBytesPerSecond. At 32000 bytes per second, a position of 16000 gives
				// 5,000,000 ticks, which is half a second.
				return new TimeSpan((long)((10.0 * 1000 * 1000 * m_waveStream.Position) / m_wavFormat.AverageBytesPerSecond));
			}

			set
			{
				// Inverse of the getter: 500 ms at 32000 bytes per second gives 16000 bytes. That
				// value is then rounded down to BlockAlign and clamped at zero.
				long pos = (long)((value.TotalMilliseconds * m_wavFormat.AverageBytesPerSecond) / 1000);
				pos -= pos % m_wavFormat.BlockAlign;
				m_waveStream.Position = pos > 0 ? pos : 0;
			}
		}

		public override int Read(byte[] rgbBuffer, int offset, int byteCount)
		{
			return m_waveStream.Read(rgbBuffer, offset, byteCount);
		}


		protected override void Dispose(bool disposing)
		{
			if (m_waveStream != null)
			{
				m_waveStream.Close();
				m_waveStream.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
