/*
 * Wraps a string and offers lookups on it: word tokens, substrings by token index, and sentence,
 * line and paragraph ranges around a position. It also splits long text at spaces or newlines into
 * pieces of bounded length. Word lists are rebuilt from the current string on every call, so
 * ConvertNonbreakingSpaces, the only mutator, affects all later results. The range lookups all go
 * through MatchSectionWithinText, which finds the span between delimiter matches that encloses a
 * position.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.Exceptions;

namespace PELVOVAN.Internal.Core
{
    internal class Text
    {
        /// <summary>
        /// Plain start and length pair with no validation.
        /// </summary>
        public class Range
        {
            public Range(int s, int l)
            {
                Start = s;
                Length = l;
            }

            public int Start { get; set; }

            public int Length { get; set; }
        }


        /// <summary>
        /// This set is used both to build the word pattern in GetWords and to test for a
        /// single-whitespace section in GetSentence.
        /// </summary>
        private static char[] _whiteSpaceChars = {' ', '\t', '\r', '\v', '\n'};

        public Text(string s)
        {
            _string = s;
        }

        public int Length => _string.Length;

        public List<DocumentWord> Words => GetWords(_string);

        /// <summary>
        /// Cuts the input into pieces of at most nLineLength characters. Each break is at the last
        /// space in the window, else the last Environment.NewLine, else the last NewLine constant.
        /// The break character is dropped and the next piece starts one character after it.
        /// Example: "aaa bbb ccc" with length 5 finds the space at 3 (piece "aaa"), then the space
        /// at 7 (piece "bbb"), and the remaining 3 characters become "ccc". A window with no break
        /// throws.
        /// </summary>
        public static List<Text> SplitAtWordBorder(string strInput, int nLineLength)
        {
            var result = new List<Text>();

            var idx = 0;
            while (true)
            {
                if (strInput.Length - idx <= nLineLength)
                {
                    result.Add(new Text(strInput.Substring(idx)));
                    break;
                }

                var lookup = idx + nLineLength;
                var lookCount = nLineLength;

                // The search runs backward from idx + nLineLength over nLineLength characters, so
                // a break can make a piece exactly nLineLength long.
                var chSpaceIdx = strInput.LastIndexOf(' ', lookup, lookCount);
                if (chSpaceIdx < 0)

                {
                    chSpaceIdx = strInput.LastIndexOf(Environment.NewLine, lookup, lookCount,
                        StringComparison.InvariantCulture);
                }

                if (chSpaceIdx < 0)

                {
                    chSpaceIdx = strInput.LastIndexOf(PELVOVANStringConstant.NewLine, lookup, lookCount,
                        StringComparison.InvariantCulture);
                }

                if (chSpaceIdx < 0)
                {
                    var exMessage = string.Format(PELVOVANStringConstant.TextInputSplitFailed, strInput, nLineLength);
                    throw new PELVOVANInternalErrorException(exMessage);
                }


                result.Add(new Text(strInput.Substring(idx, chSpaceIdx - idx)));
                idx = chSpaceIdx + 1;
            }

            return result;
        }

        public override string ToString()
        {
            return _string;
        }

        /// <summary>
        /// Returns everything from the start of the given token to the end of the string. An index
        /// outside the token list throws ArgumentException.
        /// </summary>
        public string GetRange(int tokenIndex)
        {
            var words = GetWords(_string);
            if (tokenIndex < 0 || tokenIndex >= words.Count)
            {
                throw new ArgumentException(PELVOVANStringConstant.InvalidTextRange);
            }

            var pos = words[tokenIndex].Position;

            var result = _string.Substring(pos);


            return result;
        }

        /// <summary>
        /// Returns the text from the start of the first token to the end of the last token's
        /// Grapheme, the matched token text, so separators between the tokens are kept.
        /// </summary>
        public string GetRange(int tokenIndex, int tokenCount)
        {
            var words = GetWords(_string);
            if (tokenIndex < 0 || tokenCount < 0 || tokenIndex + tokenCount > words.Count)
            {
                throw new ArgumentException(PELVOVANStringConstant.InvalidTextRange);
            }

            var startPos = words[tokenIndex].Position;
            var endPos = words[tokenIndex + tokenCount - 1].Position + words[tokenIndex + tokenCount - 1].Grapheme.Length;
            var count = endPos - startPos;

            var result = _string.Substring(startPos, count);

            return result;
        }

        public TextRangeBase GetSentence(int position)
        {
            var delimiters = @"\." +
                Regex.Escape('\v'.ToString()) +
                Regex.Escape('\n'.ToString()) +
                PELVOVANStringConstant.Image_Placeholder +
                PELVOVANStringConstant.QuestionMark;
            var captureDelimiters = PELVOVANStringConstant.SquareBracketStart + delimiters;

            // Try to match sentence starting from position until next delimiter is found
            TextRangeBase result = MatchSectionWithinText(position, captureDelimiters, PELVOVANStringConstant.ImageReplacementPlaceholder);

            // Sentence may start at the beginning of a paragraph which ended with delimiter, so try to extend backwards
            String paragraphSoFar;
            Match m;
            // Because && binds tighter than ||, this retries when the section is empty, or when it
            // is a single whitespace character. The string is indexed only in the single-character
            // case.
            if (result.Length == 0 || result.Length == 1 && new List<char>(_whiteSpaceChars).Contains(_string[result.Start]))
            {
                paragraphSoFar = _string.Substring(0, result.Start);
                m = Regex.Match(paragraphSoFar, string.Format(PELVOVANStringConstant.EscapedWordWithQuotationMarksOption, PELVOVANStringConstant.NewLine), RegexOptions.Singleline);
                if (m.Success)
                {
                    result = MatchSectionWithinText(m.Index, captureDelimiters, PELVOVANStringConstant.ImageReplacementPlaceholder);
                }
            }

            return result;
        }


        /// <summary>
        /// Ranges run between newline characters, and each range includes its closing newline
        /// because the ignore string is empty.
        /// </summary>
        public TextRangeBase GetParagraph(int position)
        {
            return MatchSectionWithinText(position, Regex.Escape('\n'.ToString()), string.Empty);
        }

        /// <summary>
        /// Uses the same delimiters as GetSentence, but without the bracket prefix or an ignore
        /// string, so the closing delimiter is always included.
        /// </summary>
        public TextRangeBase GetLine(int position)
        {
            var delimiters = @"\." +
                             Regex.Escape('\v'.ToString()) +
                             Regex.Escape('\n'.ToString()) +
                             PELVOVANStringConstant.Image_Placeholder +
                             PELVOVANStringConstant.QuestionMark;
            return MatchSectionWithinText(position, delimiters, string.Empty);
        }

        public List<Text> SplitAtWordBorder(int nLineLength)
        {
            return SplitAtWordBorder(_string, nLineLength);
        }


        /// <summary>
        /// Replaces U+00A0 with a plain space so that later word matching and splitting treat it as
        /// a separator.
        /// </summary>
        public void ConvertNonbreakingSpaces()
        {
            _string = _string.Replace('\u00A0', ' ');
        }


        /// <summary>
        /// Each regex match becomes a DocumentWord holding its start index and matched text.
        /// </summary>
        private static List<DocumentWord> GetWords(string input)
        {
            var result = new List<DocumentWord>();
            var regex = PELVOVANStringConstant.EscapedCaptureStart + new string(_whiteSpaceChars) + PELVOVANStringConstant.EscapedCaptureEnd;

            MatchCollection matches = Regex.Matches(input, regex);

            foreach (Match m in matches)
            {
                result.Add(new DocumentWord(m.Index, m.ToString()));
            }

            return result;
        }


        /// <summary>
        /// Scans delimiter matches from left to right. The first match that starts at or after
        /// position ends the section; it starts at the end of the previous delimiter and stops
        /// after this one, or at its start when the match text occurs within ignore. If no match
        /// qualifies, the section runs from the last delimiter's end to the end of the string.
        /// Example: "Hi. Yo." with delimiter \. and position 4 skips the match at 2 (new start 3),
        /// then stops at 6, giving a range from 3 to 7, which is " Yo.".
        /// </summary>
        private TextRangeBase MatchSectionWithinText(int position, string delimiters, string ignore)
        {
            TextRangeBase textRange = null;
            var matches = Regex.Matches(_string, delimiters, RegexOptions.Multiline);
            var nLastEndIdx = 0;
            for (var i = 0; i < matches.Count; i++)
            {
                if (matches[i].Index >= position)
                {
                    var idx = ignore.Contains(matches[i].Value) ? 0 : matches[i].Value.Length;
                    textRange = new TextRangeBase(nLastEndIdx, matches[i].Index + idx);
                    return textRange;
                }

                nLastEndIdx = matches[i].Index;
                nLastEndIdx += ignore.Contains(matches[i].Value) ? 0 : matches[i].Value.Length;
            }

            textRange = new TextRangeBase(nLastEndIdx, _string.Length);
            return textRange;
        }

        private string _string;
    }
}
