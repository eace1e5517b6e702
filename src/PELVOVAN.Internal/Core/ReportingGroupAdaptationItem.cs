using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELVOVAN.Internal.Core
{
	/// <summary>
	/// Splits one formatted text around its unknown words, giving adaptation snippets and context
	/// excerpts of about 150 characters.
	/// </summary>
	internal class ReportingGroupAdaptationItem
	{
		/// <summary>
		/// Maximum length of an occurrence excerpt; the unknown word is centred within it where the
		/// text allows.
		/// </summary>
		private const int OccurrenceLimit = 150;

		private readonly string formattedText;
		private readonly List<UnknownWord> words;

		public ReportingGroupAdaptationItem(string formattedText, List<UnknownWord> words)
		{
			this.formattedText = formattedText;
			this.words = words;

			// Starts with empty surroundings so GetOccurrence can concatenate without null checks.
			Surroundings = new Tuple<string, string>(string.Empty, string.Empty);
		}


		#region properties

		public string FormattedText
		{
			get { return formattedText; }
		}

		public List<UnknownWord> UnknownWords
		{
			get { return words; }
		}

		private Tuple<string, string> surroundings;
		internal Tuple<string, string> Surroundings
		{
			get
			{
				return surroundings;
			}
			set
			{
				surroundings = value;
			}
		}

		#endregion


		#region public methods

		/// <summary>
		/// Returns the known text between unknown words in pieces of at most length characters;
		/// length must be at least 1.
		/// </summary>
		public List<string> GetLmuTexts(int length)
		{
			if (0 >= length)
			{
				PELVOVANContainer.CurrentLog.Error("Text parts may not be less than 1");
				throw new ArgumentOutOfRangeException("length", "Illegal length");
			}

			List<string> listReturned = GetFormattedStrings(formattedText, words, length);

			// Edge pieces with fewer than three words give too little context and are dropped, but
			// only when unknown words exist.
			if ((0 < words.Count) &&
				(0 < listReturned.Count))
			{
				Text firstText = new Text(listReturned.First());
				if (3 > firstText.Words.Count)
				{
					listReturned.RemoveAt(0);
				}

				// The first removal may have emptied the list, so check again before reading Last.
				if (0 < listReturned.Count)
				{
					Text lastText = new Text(listReturned.Last());
					if (3 > lastText.Words.Count)
					{
						listReturned.RemoveAt(listReturned.Count - 1);
					}
				}
			}
			return listReturned;
		}

		/// <summary>
		/// Builds a context excerpt around one unknown word, taken from the text with its
		/// surroundings on both sides.
		/// </summary>
		public UnknownWordOccurrence GetOccurrence(UnknownWord unknownWord)
		{
			if (!words.Contains(unknownWord))
			{
				PELVOVANContainer.CurrentLog.Error(string.Format("Unknown word {0} was not found", unknownWord));
				throw new ArgumentOutOfRangeException("unknownWord", "Unknown occurrence");
			}

			string contain = Surroundings.Item1 + formattedText + Surroundings.Item2;

			// Offset in the combined string: word position, plus the unknown part inside the
			// grapheme, plus the leading surroundings length.
			int indexOfUnknownWord = unknownWord.Position + unknownWord.Grapheme.IndexOf(unknownWord.UnknownGrapheme, StringComparison.Ordinal) + Surroundings.Item1.Length;
			// IndexOf returned -1 because the unknown part is not in the grapheme; fall back to
			// the word position.
			if (indexOfUnknownWord < unknownWord.Position)
			{
				PELVOVANContainer.CurrentLog.Warn(string.Format("wrong position of {0} in {1}", unknownWord.Grapheme, unknownWord.UnknownGrapheme));
				indexOfUnknownWord = unknownWord.Position;
			}
			// Centres the word: for a 10-character word, start 75 - 5 = 70 characters before it.
			int unknownWordOffset = (OccurrenceLimit / 2) - (unknownWord.UnknownGrapheme.Length / 2);
			int start = Math.Max(indexOfUnknownWord - unknownWordOffset, 0);
			int length = Math.Min(contain.Length - start, OccurrenceLimit);

			// Near the end, shift the window back so it still holds up to 150 characters.
			if (start + length >= contain.Length)
			{
				start = Math.Max(contain.Length - OccurrenceLimit, 0);
				length = Math.Min(contain.Length - start, OccurrenceLimit);
			}

			char[] charArray = contain.ToCharArray();
			// Move start back to the beginning of a word so the excerpt does not open mid-word.
			if (0 < start)
			{
				for (int i = start; 0 <= i; i--)
				{
					if (!char.IsWhiteSpace(charArray[i + 1]) &&
						(char.IsWhiteSpace(charArray[i])))
					{
						start = i + 1;
						break;
					}
					start = i;
				}

			}

			// Trim the end back to a word boundary unless the window already reaches the end of
			// the text.
			if (start + length < contain.Length)
			{
				for (int i = start + length; 0 <= i; i--)
				{
					if ((char.IsWhiteSpace(charArray[i])) &&
						(!char.IsWhiteSpace(charArray[i - 1])))
					{
						length = i - start;
						break;
					}
				}
			}
			else
			{
				length = contain.Length - start;
			}

			string formattedOccurrence = contain.Substring(start, Math.Max(0, length));

			// The word's offset is recomputed relative to the excerpt start.
			UnknownWordOccurrence unknownWordOccurrence = new UnknownWordOccurrence(unknownWord.UnknownGrapheme, formattedOccurrence,
				indexOfUnknownWord - start, unknownWord.IsEligible);

			return unknownWordOccurrence;
		}

		public List<UnknownWordOccurrence> GetAllOccurrences()
		{
			List<UnknownWordOccurrence> unknownWordOccurrences = new List<UnknownWordOccurrence>();

			foreach (var unknownWord in words)
			{
				unknownWordOccurrences.Add(GetOccurrence(unknownWord));
			}

			return unknownWordOccurrences;
		}

		#endregion


		#region private methods

		/// <summary>
		/// Sorts the words by position in place, which also reorders the caller's list.
		/// </summary>
		private static List<string> GetFormattedStrings(string formattedTextFragment, List<UnknownWord> wordsInFragment, int length)
		{
			List<string> formattedStrings = new List<string>();

			wordsInFragment.Sort((item1, item2) => item1.Position.CompareTo(item2.Position));

			int position = 0;
			int lastOccurrencePosition = -1;

			foreach (var unknownWord in wordsInFragment)
			{
				// Several words at the same position are handled once.
				if (unknownWord.Position == lastOccurrencePosition)
				{
					continue;
				}

				string beforeOccurrence = formattedTextFragment.Substring(position, unknownWord.Position - position).Trim();

				if (0 < beforeOccurrence.Length)
				{
					formattedStrings.AddRange(Adapt(beforeOccurrence.Trim(), length));
				}

				position = unknownWord.Position + unknownWord.Grapheme.Length;
				lastOccurrencePosition = unknownWord.Position;
			}

			if (formattedTextFragment.Length > position)
			{
				string afterOccurrence = formattedTextFragment.Substring(position, formattedTextFragment.Length - position).Trim();
				if (0 < afterOccurrence.Length)
				{
					formattedStrings.AddRange(Adapt(afterOccurrence.Trim(), length));
				}
			}

			return formattedStrings;
		}

		/// <summary>
		/// Breaks at the last space within each length-sized window; for example "aa bb cc" with
		/// length 5 gives "aa bb" and "cc".
		/// </summary>
		private static List<string> Adapt(string toSplitted, int length)
		{
			List<string> subStrings = new List<string>();

			int start = 0;
			// Each loop pass leaves at most length characters in the emitted piece.
			while (toSplitted.Length - start > length)
			{
				int actualSubstringLength = toSplitted.LastIndexOf(' ', start + length, length);
				if (actualSubstringLength < 0)
				{
					subStrings.Add(toSplitted.Substring(start, length));
					start += length;
					continue;
				}
				subStrings.Add(toSplitted.Substring(start, actualSubstringLength - start));
				start = actualSubstringLength + 1;
			}

			subStrings.Add(toSplitted.Substring(start));

			return subStrings;
		}

		#endregion
	}
}
