/*
 * Records PCM audio and stores it Speex-encoded. PCM chunks arrive through the base stream's
 * ProcessPcmBuffer hook and collect in a memory buffer. Once the buffer reaches 12800 bytes it is
 * encoded in one call, the result goes to InsertAudio, and the buffer is discarded. Flush encodes
 * whatever remains below that threshold, while Dispose drops it unencoded.
 */
using System;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.AudioCodec;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    /// <summary>IDisposable</summary>
	// ReSharper disable InconsistentNaming
	internal class SpeexRecordingStream : PcmRecordingStream
	// ReSharper restore InconsistentNaming
	{
        private static readonly SpeexCompressionManager m_speexManager = SpeexCompressionManager.Instance;
        private MemoryStream m_speexStream;

		#region Constructors

		public SpeexRecordingStream()
			: base(SpeexCompressionManager.SpeexWaveFormat)
		{ }

		public SpeexRecordingStream(IPelvovanAudioData src)
			: base(src, false)
        {
            // Only Speex-encoded source data is accepted; a mismatch is reported through
            // NotifyConstructorFailed.
            if (src.Format.Encoding != SpeexCompressionManager.SpeexWaveFormat.Encoding)
            {
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, new ArgumentException("The source IPelvovanAudioData must be of WaveFormatEncoding.SPEEX"));
            }
		}

		#endregion


		public override void Flush()
		{
			//process the remaining data
			if (m_speexStream != null && m_speexStream.Length > 0)
			{
				ProcessSpeexBuffer();
			}
		}


		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (m_speexStream != null)
			{
				m_speexStream.Dispose();
				m_speexStream = null;
			}
			base.Dispose(disposing);
		}

		#endregion


        protected override void ProcessPcmBuffer(byte[] buffer, int offset, int count)
        {
            if (m_speexStream == null)
            {
                m_speexStream = new MemoryStream();
            }
            m_speexStream.Write(buffer, offset, count);

            // 12800 bytes is the batching threshold. Four 4000-byte writes stay buffered until the
            // fourth brings the total to 16000, and then all 16000 are encoded together.
            if (m_speexStream.Length >= 12800)
            {
                ProcessSpeexBuffer();
            }
        }

        private void ProcessSpeexBuffer()
        {
             //we can encode more than one frame at a time so pass the whole buffer
            try
            {
                if (m_speexStream == null)
                {
                    PELVOVANContainer.CurrentLog.ErrorFormat("PelvovanInternalSpeechDocumentRecognizer: {0} m_speexStream object is null: COM automation packaging process failure ");
                    throw new InvalidOperationException("Speex error");
                }

                byte[] buffer = null; //speex result returned in ref param
                // The encoder returns the count of valid bytes and fills buffer, which may be
                // longer, so only the first encoded bytes are kept.
                var encoded = m_speexManager.EncodeStreamData(IncomingAudioFormat, m_speexStream.ToArray(), ref buffer);
                byte[] speexEncodedData = new System.Collections.Generic.List<byte>(buffer).GetRange(0, encoded).ToArray();
                PELVOVANContainer.CurrentLog.NaudioTraceActivity(string.Format("SPEEX, Received {0}, Encoded as {1}", m_speexStream.Length, encoded), false);
                InsertAudio(speexEncodedData);

            }
            finally
            {
                // Runs even if encoding throws, so the next ProcessPcmBuffer starts a fresh
                // buffer.
                if (m_speexStream != null)
                {
                    m_speexStream.Dispose();
                    m_speexStream = null;
                }
            }
        }
	}
}
