using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Core
{
	/// <summary>
	/// Update methods for SRW lists which will provide data for word highlighting
	/// </summary>
	internal static class WordListExtension
	{

		/// <summary>
		/// Gets the word at the current audio position which will have focus. This methods searchs the set of words (srwList) for the last one which has an AbsoluteAudioOffset
		/// that's &lt;= the given audio position (TimeSpan). If no such word exists, the first in the list is returned.
		/// </summary>
		/// <param name="srwList">List of speech results words</param>
		/// <param name="audioPositionMilliseconds">Current speech audio position in milliseconds</param>
		/// <param name="exclusive">Whether or not AbsoluteAudioOffset position comparison should be inclusive</param>
		/// <returns>The word to focus on</returns>
		/// <exception cref="System.ArgumentException">Audio position cannot be negative</exception>
		public static SpeechResultWord GetWordAtAudioPosition(this List<SpeechResultWord> srwList, long audioPositionMilliseconds, bool exclusive = true)
		{
			// The position is converted to bytes because word offsets are byte offsets, and the
			// conversion depends on whether Speex is in use.
			if (audioPositionMilliseconds < 0)
				throw new ArgumentException("Audio position cannot be negative");

			var audioPositionBytes = SpeechDocumentAudio.TimeToBytes(TimeSpan.FromMilliseconds(audioPositionMilliseconds), Configuration.Core.UseSpeex);
			// When exclusive is true the comparison is inclusive (<=), despite the name. A word
			// starting exactly at the position is included only in that case.
			SpeechResultWord word = exclusive ? srwList.FindLast(w => w.AbsoluteAudioOffset <= audioPositionBytes)
										 : srwList.FindLast(w => w.AbsoluteAudioOffset < audioPositionBytes);
			// Positions before the first word return the first word. First throws if the list is
			// empty, so callers must check for that.
			return word ?? srwList.First(); //if no such word is found, match returns null, and therefore the first word in the list is played
		}
	}

}
