/*
 * Carries one highlight notification. It holds the audio position in milliseconds, the word to
 * highlight (possibly null) and a speed, where zero means clear or nothing to read.
 */
using System;

namespace PELVOVAN.Internal.Core
{
	internal class WordHighlightEventArgs : EventArgs
	{
		private long _audioPosition;
		public long AudioPosition
		{
			get { return _audioPosition; }
			set { _audioPosition = value; }
		}

		private SpeechResultWord _wordToHighlight;
		public SpeechResultWord WordToHighlight
		{
			get { return _wordToHighlight; }
			set { _wordToHighlight = value; }
		}

        private int _speed;
        public int Speed
        { get { return _speed; } set { _speed = value; } }
		public WordHighlightEventArgs()
			: base()
		{ }
	}
}
