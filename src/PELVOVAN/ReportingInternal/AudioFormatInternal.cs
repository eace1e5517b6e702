/*
 * Holds an audio format's channel count, samples per second and bits per sample as plain
 * read/write integers. There is no validation, so zero or negative values are stored exactly as
 * given.
 */
namespace PELVOVAN.ReportingInternal
{
    internal class AudioFormatInternal
    {
        #region Constructors
        public AudioFormatInternal()
        {

        }

        #endregion

        #region Private Variables
        private int _channels;
        private int _samplesPerSecond;
        private int _bitsPerSample;
        #endregion

        #region Properties

        public int Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        public int SamplesPerSecond
        {
            get { return _samplesPerSecond; }
            set { _samplesPerSecond = value; }
        }

        public int BitsPerSample
        {
            get { return _bitsPerSample; }
            set { _bitsPerSample = value; }
        }

        #endregion
    }
}
