using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using NAudio.Wave;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    /// <summary>
    /// Class implements the stream queue of the recording (buffered stream)
    /// </summary>
    internal class WaveInStreamEx : IDisposable
    {
        /// <summary>
        /// Audio Mixer
        /// </summary>
        private AudioMixer m_Mixer;

        /// <summary>
        /// WaveIn recording device
        /// </summary>
        private WaveIn m_WaveIn = null;

        /// <summary>
        /// Data Available object to remove the handler in dispose
        /// </summary>
        EventHandler<WaveInEventArgs> m_DataAvaibalbe;

        /// <summary>
        /// Storing the current read position
        /// </summary>
        private int m_FirstReadPos = 0;

        /// <summary>
        /// Queue of recorded data from the WaveIn device
        /// </summary>
        private Queue<byte[]> m_Queue = new Queue<byte[]>();

        /// <summary>
        /// CTor
        /// </summary>
        public WaveInStreamEx(WaveIn wavein, AudioMixer mixer)
        {
            try
            {
                m_Mixer = mixer;
                m_WaveIn = wavein;

                // Kept in a field so Dispose removes the same delegate.
                m_DataAvaibalbe = new EventHandler<WaveInEventArgs>(m_WaveIn_DataAvailable);
                m_WaveIn.DataAvailable += m_DataAvaibalbe;
            }
            catch (Exception e)
            {
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, e);
            }
        }

        /// <summary>
        /// DTor
        /// </summary>
        ~WaveInStreamEx()
        {
            Dispose(false);
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }

        /// <summary>
        /// Microphone (Wave in) volume 
        /// </summary>
        public int Volume
        {
            get
            {
                return m_Mixer.Volume * 100;
            }
            set
            {
                // Integer division: setting 250 stores 2, which reads back as 200; values under
                // 100 store 0.
                m_Mixer.Volume = value / 100;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer then runs only when Dispose was never called.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads data in milliseconds units 
        /// </summary>
        /// <param name="ms">number of milliseconds</param>
        /// <returns>Bytes data array</returns>
        public byte[] ReadMS(int ms)
        {
            // Durations outside 0 to 10000 ms return null instead of blocking.
            if (ms < 0 || ms > 10000)
            {
                return null;
            }

            // With 32000 bytes per second, 250 ms gives 8000 bytes; multiplying before dividing
            // keeps precision.
            return Read(ms * m_WaveIn.WaveFormat.AverageBytesPerSecond / 1000);
        }

        /// <summary>
        /// Blocking read
        /// </summary>
        /// <param name="bytes">Number of bytes to read</param>
        /// <returns></returns>
        public byte[] Read(int bytes)
        {
            byte[] data = new byte[bytes];
            int readBytes = 0;

            while (readBytes < bytes)
            {
                // Polls every 50 ms with no timeout, so Read blocks until the device has delivered
                // enough audio; a request of 0 bytes returns an empty array at once.
                byte[] curBuffer = null;
                while (curBuffer == null)
                {
                    lock (m_Queue)
                    {
                        if (m_Queue.Count > 0)
                        {
                            //Get first queue element
                            curBuffer = m_Queue.Peek();
                        }
                    }

                    if (curBuffer == null)
                    {
                        Thread.Sleep(50);
                    }
                }

                // Strict less-than: when the head chunk holds exactly the bytes still needed, it
                // stays queued with m_FirstReadPos at its length, and the next Read dequeues it as
                // a zero-byte copy.
                if ((curBuffer.Length - m_FirstReadPos) < (bytes - readBytes))
                {
                    lock (m_Queue)
                    {
                        //remove queue top element 
                        curBuffer = m_Queue.Dequeue();
                    }

                    Array.Copy(curBuffer, m_FirstReadPos, data, readBytes, curBuffer.Length - m_FirstReadPos);
                    readBytes += curBuffer.Length - m_FirstReadPos;

                    // m_FirstReadPos is an offset into the head chunk only, so it restarts at 0
                    // with each new head.
                    m_FirstReadPos = 0;
                }
                else
                {
                    Array.Copy(curBuffer, m_FirstReadPos, data, readBytes, (bytes - readBytes));
                    m_FirstReadPos += (bytes - readBytes);
                    readBytes = bytes;
                }
            }

            return data;
        }

        /// <summary>
        /// Starts recording
        /// </summary>
        public void StartRecording()
        {
            m_WaveIn.StartRecording();
        }

        /// <summary>
        /// Stops recording
        /// </summary>
        public void StopRecording()
        {
            m_WaveIn.StopRecording();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_WaveIn != null)
            {
                // Unsubscribe first so no further chunks are queued.
                m_WaveIn.DataAvailable -= m_DataAvaibalbe;
                m_WaveIn.Dispose();
                m_WaveIn = null;
            }

            m_Queue.Clear();

            //Do not dispose the mixer. The mixer is not managed in this class!
        }

        /// <summary>
        /// Handles WaveIn DataAvailable event, enqueue new data in recording queue
        /// </summary>
        private void m_WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Empty callbacks are dropped, so the queue never holds a zero-length chunk.
            if (e.BytesRecorded > 0)
            {
                byte[] data = new byte[e.BytesRecorded];
                // Only the first BytesRecorded bytes of e.Buffer are valid.
                Array.Copy(e.Buffer, data, e.BytesRecorded);

                lock (m_Queue)
                {
                    m_Queue.Enqueue(data);
                }
            }
        }
    }
}
