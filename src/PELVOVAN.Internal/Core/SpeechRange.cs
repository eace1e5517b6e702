/*
 * Ties a piece of document text to the speech recognition result it came from, so text edits can
 * be mapped back onto the recognized words and their audio. After correction, the range's Text may
 * differ from the recognizer's RecognizedText. Every operation that needs a position in the result
 * first converts a corrected-text position with TranslatePosition, which matches the two strings
 * by common prefix, common suffix and a longest-common-subsequence table over the differing
 * middle. Split and Delete use that mapping to cut or shorten the recognition result alongside the
 * text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using log4net;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.DataTransferObjects;

namespace PELVOVAN.Internal.Core
{
    [Serializable]
    internal sealed class SpeechRange : Range
    {
        private PELVOVANRecognitionResult _rcgResult;

        public SpeechRange()
            : base()
        {
        }

        /// <summary>
        /// An empty or null correctedText makes Text equal to the recognized text, so positions map
        /// one to one until the text is edited.
        /// </summary>
        public SpeechRange(PELVOVANRecognitionResult _rcgResult, DocumentSection parent, string correctedText)
            : base(parent)
        {
            this._rcgResult = _rcgResult;
            if (string.IsNullOrEmpty(correctedText))
            {
                Text = _rcgResult.RecognizedText;
            }
            else
            {
                Text = correctedText;
            }
        }

        public PELVOVANRecognitionResult RcgResult
        {
            get
            {
                return _rcgResult;
            }
            set
            {
                _rcgResult = value;
            }
        }

        public long AudioLength
        {
            get
            {
                return _rcgResult.AudioLength;
            }
        }

        /// <summary>
        /// Asks the parent section for this range's offset; a range with no parent reports 0.
        /// </summary>
        public long AudioOffset
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.GetRangeAudioOffset(this);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Splitting at either end returns this range unchanged. Otherwise the result is split at
        /// the translated position, and any half for which the result returns null becomes a plain
        /// Range without audio.
        /// </summary>
        public override List<Range> Split(int pos)
        {
            List<Range> retVal = new List<Range>();
            if ((pos == 0) || (pos == Text.Length))
            {
                retVal.Add(this);
                return retVal;
            }

            RecognizedTextPosition rcgPos = CorrTxtPosToRcgTxtPos(pos);
            System.Tuple<PELVOVANRecognitionResult, PELVOVANRecognitionResult> newResults = _rcgResult.Split(rcgPos);
            string range1 = Text.Substring(0, pos);
            string range2 = Text.Substring(pos);
            var newRange1 = (newResults.Item1 != null) ? new SpeechRange(newResults.Item1, Parent, range1) : new Range(range1, Parent);
            var newRange2 = (newResults.Item2 != null) ? new SpeechRange(newResults.Item2, Parent, range2) : new Range(range2, Parent);
            retVal.Add(newRange1);
            retVal.Add(newRange2);
            return retVal;
        }

        /// <summary>
        /// With updateAudio, both ends are translated and the result deletes the matching
        /// recognized span, returning the affected audio. Without it, the returned AudioRange(-1,
        /// 0) reports no audio change. The base call always receives false for updateAudio.
        /// </summary>
        public override AudioRange Delete(int pos, int length, bool updateAudio)
        {
            AudioRange result = new AudioRange(-1, 0);
            if (updateAudio)
            {
                RecognizedTextPosition rcgPosStart = CorrTxtPosToRcgTxtPos(pos);
                RecognizedTextPosition rcgPosEnd = CorrTxtPosToRcgTxtPos(pos + length);
                result = _rcgResult.Delete(rcgPosStart, rcgPosEnd - rcgPosStart);
            }

            base.Delete(pos, length, false);
            return result;
        }

        public int RcgTxtPosToCorrTxtPos(RecognizedTextPosition rtPos)
        {
            return TranslatePosition(Text, _rcgResult.RecognizedText, rtPos.Position);
        }

        /// <summary>
        /// Maps a position in the corrected Text to one in RecognizedText; RcgTxtPosToCorrTxtPos
        /// above does the reverse by swapping the two strings.
        /// </summary>
        public RecognizedTextPosition CorrTxtPosToRcgTxtPos(int corTxtPos)
        {
            return new RecognizedTextPosition(TranslatePosition(_rcgResult.RecognizedText, Text, corTxtPos));
        }

        public SpeechResultWord GetWordAtPosition(int pos)
        {
            return _rcgResult.GetWordAtTextPosition(CorrTxtPosToRcgTxtPos(pos));
        }

        /// <summary>
        /// Flags the result that its trailing blank was dropped before the base removes the blank
        /// from the text.
        /// </summary>
        public override int RemoveTrailingBlank()
        {
            RcgResult.IsTrailingBlankSuppressed = true;
            return base.RemoveTrailingBlank();
        }

        #region private Methods

        /// <summary>
        /// Takes a position in dstText and returns the matching position in srcText. Negative
        /// positions pass through unchanged, and a position beyond dstText is logged and then
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static int TranslatePosition(string srcText, string dstText, int pos)
        {
            if (pos < 0)
            {
                return pos;
            }

            string srcTrimmed = srcText.TrimEnd(' ');
            // Covers a src that differs from dst only by trailing spaces, with pos at the very end
            // of src: src "abc ", dst "abc", pos 4 returns 4 even though pos exceeds dst's length.
            if ((srcTrimmed.CompareTo(dstText) == 0) && srcText.Length == pos) // pos is after srcTrimmed
            {
                return pos;
            }

            // position not directly accessible
            // lets do some wild position matching magic

            if (pos > dstText.Length)
            {
                string ex = string.Format("Position {0} is out of range of text '{1}'", pos, dstText);
                PELVOVANContainer.CurrentLog.Error(ex);
                throw new ArgumentOutOfRangeException(ex, pos, dstText);
            }

            // if pos is not behind both texts
            // get common substring length
            int cmnSubStrLen;
            // Length of the shared prefix; positions inside it map to themselves.
            for (cmnSubStrLen = 0; cmnSubStrLen < Math.Min(srcText.Length, dstText.Length) && srcText[cmnSubStrLen] == dstText[cmnSubStrLen]; cmnSubStrLen++) { }

            // if the target position is in the common start substring we are done
            if (pos <= cmnSubStrLen)
            {
                return pos;
            }

            // if pos is after all of the source text we are done
            if (srcText.Length == cmnSubStrLen)
            {
                return srcText.Length;
            }

            // get common end sub string length without overlapping the previous substring
            int cmnEndLen;
            // Shared suffix length, capped so it never overlaps the prefix. Example: src "hello
            // world" and dst "hello big world" give prefix 6 and suffix 5. Dst position 12 falls
            // in the suffix and maps to 11 - 15 + 12 = 8, the same letter in src. Position 8,
            // inside "big", reaches the empty src middle and maps to 6.
            for (cmnEndLen = 0; cmnEndLen < Math.Min(srcText.Length, dstText.Length) - cmnSubStrLen && srcText[srcText.Length - cmnEndLen - 1] == dstText[dstText.Length - cmnEndLen - 1]; cmnEndLen++) { }

            // if the target position is in the common end sub string we are done
            if (dstText.Length - cmnEndLen <= pos)
            {
                return srcText.Length - dstText.Length + pos;
            }

            // if pos is before all of the source text we are done
            if (srcText.Length == cmnEndLen)
            {
                return 0;
            }

            // now calculate the common partial texts between common start and common end substrings by using LCS
            // we cut off everything between common start and common end substring to delimit the area of posible substrings
            string srcMedia = srcText.Substring(cmnSubStrLen, srcText.Length - cmnSubStrLen - cmnEndLen);
            string dstMedia = dstText.Substring(cmnSubStrLen, dstText.Length - cmnSubStrLen - cmnEndLen);

            if (srcMedia.Length == 0)
            {
                return cmnSubStrLen;
            }

            // build the LCS table between the calculated medias
            int[,] C = new int[srcMedia.Length + 1, dstMedia.Length + 1];

            // LCS lengths: C[i, j] is the longest common subsequence of the first i characters of
            // srcMedia and the first j characters of dstMedia.
            for (int i = 1; i <= srcMedia.Length; i++)
            {
                for (int j = 1; j <= dstMedia.Length; j++)
                {
                    C[i, j] = Math.Max(C[i - 1, j], C[i, j - 1]);
                    if (srcMedia[i - 1] == dstMedia[j - 1])
                    {
                        C[i, j] = C[i - 1, j - 1] + 1;
                    }
                }
            }

            int x = srcMedia.Length;
            int y = dstMedia.Length;
            // Backtracks from the bottom-right cell, preferring to step back in dstMedia while the
            // LCS length holds, so inserted destination characters map to the current source
            // position. Because y counts down one step at a time, it reaches the wanted
            // middle-relative position, and x then gives the source offset.
            while (y > 0)
            {
                if (C[x, y - 1] == C[x, y])
                {
                    --y;
                }
                else if (x > 0 && C[x - 1, y] == C[x, y])
                {
                    --x;
                }
                else
                {
                    --x;
                    --y;
                }

                if (y == pos - cmnSubStrLen)
                {
                    return x + cmnSubStrLen;
                }
            }

            // Used only if the walk never lands on the target column; the start of the middle is
            // returned.
            return cmnSubStrLen;
        }

        #endregion
    }
}
