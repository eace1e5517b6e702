using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core.Helpers
{
    /*
     * Slight modification present to this algorithm to provide basepoints that can be passed into
     * the raw text diff method
     */

    /// <summary>
    /// Utility methods for calculating a difference between two strings.
    /// </summary>
    internal class Diff
    {
        /// <summary>
        /// Calculates a word-based difference between two strings.
        /// </summary>
        /// <param name="text1">First string to compare.</param>
        /// <param name="text2">Second string to compare.</param>
        /// <returns>List of word-based differences.</returns>
        public static List<EditListItem> TextDiffWordBased(string text1, string text2, bool locateOutOfOrderSentences = false)
        {
            bool characterBased = false;
            return TextDiff(text1, text2, locateOutOfOrderSentences, characterBased);
        }

        /// <summary>
        /// Calculates a character-based difference between two strings.
        /// </summary>
        /// <param name="text1">First string to compare.</param>
        /// <param name="text2">
        /// Second string to compare. The string to which first string is compared to get
        /// the difference.
        /// </param>
        /// <returns>List of character-based differences.</returns>
        /// <remarks>Uses a modified patience sequence algorithm.</remarks>
        public static List<EditListItem> TextDiffCharacterBased(string text1, string text2, bool locateOutOfOrderSentences)
        {
            bool characterBased = true;
            return TextDiff(text1, text2, locateOutOfOrderSentences, characterBased);
        }

        /// <summary>
        /// Edits come out in reverse position order, last change first, so applying them in list
        /// order does not shift the positions of the edits still to apply.
        /// </summary>
        public static List<EditListItem> TextDiff(string text1, string text2, bool locateOutOfOrderSentences, bool characterBased)
        {
            List<EditListItem> editList = new List<EditListItem>();

            // identify words within each string
            List<DocumentWord> text1Words = GetWords(text1, locateOutOfOrderSentences);
            List<DocumentWord> text2Words = GetWords(text2, locateOutOfOrderSentences);

            // trim matching subsequences at the start
            int startUnchanging = 0;
            // Words are compared by Hash only, so two different words whose hashes match count as
            // equal here and in the later match checks.
            for (; startUnchanging < Math.Min(text1Words.Count, text2Words.Count)
                && text1Words[startUnchanging].Hash == text2Words[startUnchanging].Hash;
                ++startUnchanging) ;

            // check for whther strings are identical
            if (text1Words.Count == text2Words.Count && text1Words.Count == startUnchanging)
                return editList; // they are, break

            // trim matching subsequences at end
            int endUnchanging = 0;
            // The bound subtracts startUnchanging, so the prefix and suffix cuts never claim the
            // same word and the GetRange counts stay at zero or above.
            for (; endUnchanging < Math.Min(text1Words.Count, text2Words.Count) - startUnchanging
                && text1Words[text1Words.Count - endUnchanging - 1].Hash == text2Words[text2Words.Count - endUnchanging - 1].Hash;
                ++endUnchanging) ;

            // cut out matching segments (the loop bounds above guarantee that
            // these cuts will never overlap)
            text1Words = text1Words.GetRange(startUnchanging, text1Words.Count - startUnchanging - endUnchanging);
            text2Words = text2Words.GetRange(startUnchanging, text2Words.Count - startUnchanging - endUnchanging);

            // check for edge case of complete deletion/replacement (prevents some later edge cases)
            if (text1Words.Count == 0)
            {
                // text2Words cannot be empty here, since equal counts after both trims would have
                // returned as identical. Every insertion shares one offset and is added in
                // reverse, so applying them in order rebuilds the original word order.
                int offset = text2Words[0].Position;
                text2Words.Reverse();
                foreach (DocumentWord word in text2Words)
                    editList.Add(new EditListItem(offset, EditListItem.EditTypes.Insertion, word.Grapheme));
                return editList;
            }
            if (text2Words.Count == 0)
            {
                text1Words.Reverse();
                foreach (DocumentWord word in text1Words)
                    editList.Add(new EditListItem(word.Position, EditListItem.EditTypes.Deletion, word.Grapheme));
                return editList;
            }

            if (characterBased)
            {
                editList.AddRange(CharBasedEditList(text1Words, text2Words));//character based editlist
            }
            else
            {
                editList.AddRange(WordBasedEditList(text1Words, text2Words));//word based editlist
            }


            // Consolidate edit list entries that look like duplicates
            List<EditListItem> consolidatedEditList = ConsolidateEditList(editList);
            return consolidatedEditList;
        }
        /// <summary>
        /// Word-level diff: one sequence item per word, compared on its Hash.
        /// </summary>
        public static List<EditListItem> WordBasedEditList(List<DocumentWord> text1Words, List<DocumentWord> text2Words)
        {
            //convert our words to seqenceitems
            List<SequenceItem> aSeq = text1Words.ConvertAll(word => new SequenceItem(word.Hash, word.Grapheme, word.Position));
            List<SequenceItem> bSeq = text2Words.ConvertAll(word => new SequenceItem(word.Hash, word.Grapheme, word.Position));
            return SequenceToEditList(aSeq, bSeq);

        }
        public static List<EditListItem> CharBasedEditList(List<DocumentWord> text1Words, List<DocumentWord> text2Words)
        {

            //get characters instead of words

            List<SequenceItem> aSeq = new List<SequenceItem>();
            List<SequenceItem> bSeq = new List<SequenceItem>();



            foreach (DocumentWord word in text1Words)
            {
                char[] tempChar = word.Grapheme.ToCharArray();
                for (int i = 0; i < tempChar.Length; i++)
                {
                    //each iteration of this loop gets one letter from a given word
                    SequenceItem item = new SequenceItem(tempChar[i], tempChar[i].ToString(), word.Position + i);
                    aSeq.Add(item);
                }
            }
            foreach (DocumentWord word in text2Words)
            {
                char[] tempChar = word.Grapheme.ToCharArray();
                for (int i = 0; i < tempChar.Length; i++)
                {
                    //each iteration of this loop gets one letter from a given word
                    SequenceItem item = new SequenceItem(tempChar[i], tempChar[i].ToString(), word.Position + i);
                    bSeq.Add(item);
                }
            }




            return SequenceToEditList(aSeq, bSeq);
        }


        //Modification of GetEditList() method for general usage on SequenceItem lists
        public static List<EditListItem> SequenceToEditList(List<SequenceItem> aSeq, List<SequenceItem> bSeq)
        {
            List<EditListItem> editList = new List<EditListItem>();

            // set up matrix to represent longest common substring iterative solutions;
            // the value in each cell [x,y] is the cost of converting the first x
            // elements of aWords to match the first y elements of bWords (x, y one-based)
            int[,] lcsMatrix = new int[aSeq.Count + 1, bSeq.Count + 1];

            // fill out iterative step for each pair of prefixes, and viterbi backtrace pointers
            for (int i = 1; i <= aSeq.Count; ++i)
            {
                for (int j = 1; j <= bSeq.Count; ++j)
                {
                    // version of current word without changing one or the other list
                    lcsMatrix[i, j] = Math.Max(lcsMatrix[i - 1, j], lcsMatrix[i, j - 1]);
                    // and final option is to use this word, but only if they really are copies of
                    // the same word (zero cost for this substitution)
                    if (aSeq[i - 1].CompareValue == bSeq[j - 1].CompareValue)
                        lcsMatrix[i, j] = lcsMatrix[i - 1, j - 1] + 1;
                }
            }

            // output edit list now by walking backwards through matrix by pure greedy approach
            int h = aSeq.Count;
            int w = bSeq.Count;
            while (h > 0 || w > 0)
            {
                // Deletions are preferred over insertions whenever both keep the LCS length, so a
                // replaced run comes out as deletions followed by insertions as the backtrace runs
                // from the end.
                if (h > 0 && lcsMatrix[h - 1, w] == lcsMatrix[h, w])
                {
                    // deleted words from the first list
                    EditListItem edit = new EditListItem(aSeq[h - 1].Position, EditListItem.EditTypes.Deletion,
                                                         aSeq[h - 1].PrintValue);
                    editList.Add(edit);
                    --h;
                }
                else if (w > 0 && lcsMatrix[h, w - 1] == lcsMatrix[h, w])
                {
                    // added words from the second list at the current position of the first list
                    int position = h == aSeq.Count ? aSeq[h - 1].Position + aSeq[h - 1].PrintValue.Length : aSeq[h].Position;
                    EditListItem edit = new EditListItem(position, EditListItem.EditTypes.Insertion, bSeq[w - 1].PrintValue);
                    editList.Add(edit);
                    --w;
                }
                else
                {
                    // identical subsequence (no change)
                    --h;
                    --w;
                }
            }
            return editList;
        }

        /// <summary>
        /// Merges runs of same-type edits that are adjacent in the reversed list. Insertions merge
        /// when they share a position. A deletion merges when its end equals the next item's
        /// position. Later items are prepended, so the merged text keeps the list's order of
        /// strings.
        /// </summary>
        public static List<EditListItem> ConsolidateEditList(List<EditListItem> editList)
        {
            List<EditListItem> finalEditList = new List<EditListItem>();
            for (int i = 0; i < editList.Count; ++i)
            {
                string tempWord = editList[i].EditedElement as string;

                int startingPos = editList[i].Position;
                int k = i + 1;
                while (k < editList.Count && editList[i].EditType == editList[k].EditType)
                {
                    //make sure the word has the same amount of spaces and positioning
                    if ((editList[i].EditType == EditListItem.EditTypes.Insertion && editList[i].Position != editList[k].Position) ||
                        (editList[i].EditType == EditListItem.EditTypes.Deletion && (editList[i].Position + (editList[i].EditedElement as string).Length) != editList[k].Position))
                    {
                        break;
                    }
                    else
                    {
                        // Moving i here means the outer loop resumes after the merged run. The
                        // merged item keeps the position of the run's first entry.
                        i = k;
                        tempWord = (editList[k++].EditedElement as string) + tempWord;
                    }
                }
                EditListItem tempEdit = new EditListItem(startingPos, editList[i].EditType, tempWord);
                finalEditList.Add(tempEdit);
            }
            return finalEditList;
        }

        /// <summary>
        /// Calculates a word-based difference between two strings.
        /// </summary>
        /// <param name="text1">First string to compare.</param>
        /// <param name="text2">Second string to compare.</param>
        /// <returns>List of word-based differences.</returns>
        public static List<EditListItem> TextDiffWordBased2(string text1, string text2)
        {
            bool locateOutOfOrderSentences = false;
            return TextDiffWordBased2(text1, text2, locateOutOfOrderSentences);
        }

        /// <summary>
        /// Tries to split both texts on one character that occurs equally often and in the same
        /// context in each. Each piece is then diffed on its own to keep the LCS matrix small. If
        /// no character qualifies, the whole text is diffed.
        /// </summary>
        public static List<EditListItem> TextDiffWordBased2(string text1, string text2, bool locateOutOfOrderSentences)
        {
            List<EditListItem> editList = new List<EditListItem>();

            // Cut out prefixes and suffixes.
            if (text1.CompareTo(text2) == 0)
            {
                return editList;  // Text1 is identical to text2.
            }

            int startUnchanging = TrimMatchingSubstringsWordBased(ref text1, ref text2);

            if (text1.Length == 0)
            {
                editList.Add(new EditListItem(startUnchanging, EditListItem.EditTypes.Insertion, text2));  // Insertion
                return editList;
            }
            if (text2.Length == 0)
            {
                editList.Add(new EditListItem(startUnchanging, EditListItem.EditTypes.Deletion, text1));  // Deletion
                return editList;
            }

            Dictionary<char, int> d1 = new Dictionary<char, int>();
            foreach (char c in text1)
            {
                if (d1.ContainsKey(c))
                {
                    d1[c] = d1[c] + 1;
                }
                else
                {
                    d1.Add(c, 1);
                }
            }

            Dictionary<char, int> d2 = new Dictionary<char, int>();
            foreach (char c in text2)
            {
                if (d2.ContainsKey(c))
                {
                    d2[c] = d2[c] + 1;
                }
                else
                {
                    d2.Add(c, 1);
                }
            }

            // The join keeps only characters present in both texts, carrying text1's count.
            var joined = from p1 in d1
                         join p2 in d2 on p1.Key equals p2.Key
                         select new KeyValuePair<char, int>(p1.Key, p1.Value);

            List<KeyValuePair<char, int>> joinedList = joined.ToList<KeyValuePair<char, int>>();

            // A count must be at least max(len/3000, 3) and at most len/1000. For example, a
            // 12000-char text1 keeps counts 4 to 12, and any text shorter than 3000 chars keeps
            // none, so splitting is skipped.
            joinedList.RemoveAll(j => j.Value < Math.Max( ( text1.Length / 3000),3)); 
            joinedList.RemoveAll(j => j.Value > (text1.Length / 1000));

            var orderedJ = from j in joinedList
                           orderby j.Value
                           select j;



            Tuple<char, double> bestSplitMatches = new Tuple<char, double>('\0', double.MaxValue);

            foreach (KeyValuePair<char, int> keyPair in orderedJ)
            {

                var matches1 = Regex.Matches(text1, Regex.Escape(keyPair.Key.ToString()));
                var matches2 = Regex.Matches(text2, Regex.Escape(keyPair.Key.ToString()));

                // Counts are compared here because the join carried text1's count only, and text2
                // may hold more or fewer.
                if (matches1.Count != matches2.Count)
                {
                    PELVOVANContainer.CurrentLog.Error("\r shouldn't show up here, matches1.Count != matches2.Count");//shouldn't be possible, regex should be the same
                    continue;
                }

                List<int> splitSplices = new List<int>();
                int offset = 0;
                for (int index = 0; index < matches1.Count; index++)
                {
                    // This compares the three-character window centered on each occurrence, one
                    // character before to one after. Every occurrence must agree, or the character
                    // is rejected.
                    int structIndex = (matches1[index].Index > 0) ? matches1[index].Index - 1 : 0;
                    int textIndex = (matches2[index].Index > 0) ? matches2[index].Index - 1 : 0;
                    if (text1.Length > (structIndex + 2) && text2.Length > (textIndex + 2) && (text1.Substring(structIndex, 3) == text2.Substring(textIndex, 3)))
                    {
                        // These are gaps between consecutive occurrences, not absolute indexes.
                        // Median sorts this list in place.
                        splitSplices.Add(matches1[index].Index - offset);
                        offset = matches1[index].Index;
                    }
                }





                if (splitSplices.Count != matches1.Count)
                {
                    PELVOVANContainer.CurrentLog.Info($"{keyPair.Key} is an out of order split character, discarding option");
                    continue; //is an out of order character split, break off
                }

                if (matches1.Count < 1)
                {
                    PELVOVANContainer.CurrentLog.Error("bestSplitResult.MatchesInBothStructures is less than 1, how did we get to here?");
                    throw new Exception("bestSplitResult.MatchesInBothStructures is less than 1, how did we get to here?");
                }
                var average = splitSplices.Average(); //take the average to help figure out how many bad splits occurred

                var median = Median(splitSplices); //atke the median to help figure out how many extreme outliers there are in the set
                var avgLength = (text1.Length / matches1.Count);
                // A lower score wins. The score is twice the mean gap (len / count) minus the
                // average and median of the actual gaps, so evenly spread splits score near zero.
                double differenceValue = (2 * avgLength - average - median);

                if (differenceValue < bestSplitMatches.Item2)
                {
                    bestSplitMatches = new Tuple<char, double>(keyPair.Key, differenceValue);
                }
            }
            if (bestSplitMatches.Item1 != '\0') //this character split things nicely, so split the two texts up at the appropriate characters and call the raw TextDiff
            {

                // Both texts split into the same number of pieces, because the occurrence counts
                // were checked equal.
                string[] splitText1 = text1.Split(bestSplitMatches.Item1);
                string[] splitText2 = text2.Split(bestSplitMatches.Item1);
                int trackingPosition = startUnchanging;
                for (int i = 0; i < splitText1.Length; i++)
                {
                    if (splitText1[i].CompareTo(splitText2[i]) != 0) //compare the splits
                    {
                        List<EditListItem> tempList = TextDiffWordBasedBase(splitText1[i], splitText2[i], false, trackingPosition, locateOutOfOrderSentences);
                        // Each piece's edits go in front of the earlier ones, which keeps the
                        // whole list ordered from last position to first.
                        editList.InsertRange(0, tempList);
                    }
                    // The extra one steps over the split character itself. Positions track text1,
                    // so insertions land in text1 coordinates.
                    trackingPosition = trackingPosition + splitText1[i].Length + 1; //add one to the tracking positon for the characterSplit
                }
                return editList;
            }

            //We weren't able to reduce it any further, return the raw TextDiff
            bool characterBased = false;
            int position = startUnchanging;
            editList = TextDiffWordBasedBase(text1, text2, characterBased, position, locateOutOfOrderSentences);
            return editList;


        }

        /// <summary>
        /// The fifth argument arrives as consolidateEdits, yet callers pass
        /// locateOutOfOrderSentences. When true, GetWords splits on whitespace only and adjacent
        /// same-type edits are not merged.
        /// </summary>
        protected static List<EditListItem> TextDiffWordBasedBase(string text1, string text2, bool characterBased = false, int basePosition = 0, bool consolidateEdits = false)
        {
            // Cut out prefixes and suffixes.
            List<EditListItem> editList = new List<EditListItem>();

            // Cut out prefixes and suffixes.
            if (text1.CompareTo(text2) == 0)
            {
                return editList; // Text1 is identical to text2.
            }
            int prefixTrimmed = TrimMatchingSubstringsWordBased(ref text1, ref text2);

            // identify words within each string
            List<DocumentWord> text1Words = GetWords(text1, characterBased, consolidateEdits, prefixTrimmed + basePosition);
            // Only text1's words are offset by the trimmed prefix and basePosition. text2
            // positions are never used as edit positions.
            List<DocumentWord> text2Words = GetWords(text2, characterBased, consolidateEdits);

            if (text1Words.Count == 0)
            {
                text2Words.Reverse();
                foreach (var word in text2Words)
                {
                    // Every insertion here uses one shared anchor, the trimmed-prefix point.
                    editList.Add(new EditListItem(prefixTrimmed + basePosition, EditListItem.EditTypes.Insertion, word.Grapheme));
                }
                return editList;
            }
            if (text2Words.Count == 0)
            {
                text1Words.Reverse();
                foreach (var word in text1Words)
                {
                    editList.Add(new EditListItem(word.Position, EditListItem.EditTypes.Deletion, word.Grapheme));
                }
                return editList;
            }

            // set up matrix to represent longest common substring iterative solutions;
            // the value in each cell [x,y] is the cost of converting the first x
            // elements of aWords to match the first y elements of bWords (x, y one-based)
            int[,] lcsMatrix = new int[text1Words.Count + 1, text2Words.Count + 1];

            // fill out iterative step for each pair of prefixes, and viterbi backtrace pointers
            for (int i = 1; i <= text1Words.Count; ++i)
            {
                for (int j = 1; j <= text2Words.Count; ++j)
                {
                    // version of current word without changing one or the other list
                    lcsMatrix[i, j] = Math.Max(lcsMatrix[i - 1, j], lcsMatrix[i, j - 1]);
                    // and final option is to use this word, but only if they really are copies of
                    // the same word (zero cost for this substitution)
                    if (text1Words[i - 1].Hash == text2Words[j - 1].Hash)
                        lcsMatrix[i, j] = lcsMatrix[i - 1, j - 1] + 1;
                }
            }

            // output edit list now by walking backwards through matrix by pure greedy approach
            int h = text1Words.Count;
            int w = text2Words.Count;
            while (h > 0 || w > 0)
            {
                if (h > 0 && lcsMatrix[h - 1, w] == lcsMatrix[h, w])
                {
                    // deleted words from the first list
                    EditListItem edit = new EditListItem(text1Words[h - 1].Position,
                        EditListItem.EditTypes.Deletion,
                        text1Words[h - 1].Grapheme);
                    editList.Add(edit);
                    --h;
                }
                else if (w > 0 && lcsMatrix[h, w - 1] == lcsMatrix[h, w])
                {
                    // added words from the second list at the current position of the first list
                    int position = h == text1Words.Count ? text1Words[h - 1].Position + text1Words[h - 1].Grapheme.Length : text1Words[h].Position;
                    EditListItem edit = new EditListItem(position,
                                EditListItem.EditTypes.Insertion,
                                text2Words[w - 1].Grapheme);
                    editList.Add(edit);
                    --w;
                }
                else
                {
                    // identical subsequence (no change)
                    --h;
                    --w;
                }
            }


            List<EditListItem> consolidatedList = new List<EditListItem>(); // All attempts to make text diffs on a per word basis and likely also per character basis fail if
            //this isn't included, the issue is that cons[nvd][nac]s[ns]curr[nv][v]s with a basic text diff serves to give words that have lots of changes (typos) 
            //are going to be treated like a sequence of many single letter changes, with them all being shown as deletes and then inserts. When presenting this on the front end it 
            //will be put out as just a small, easy typo, but for the purpose of diffs it is more valuable to show a full deletion and a full insertion.
            //example: ortdho
            //would show 
            //'ort' deleted
            //and 
            //'ho'deleted

            //with this implementation we actually get a diff of 
            //edit.replace
            //which on the front end gets shown as a correction

            for (int i = 0; i < editList.Count; i++)
            {
                string consolidatedElement = editList[i].EditedElement as string;
                int startingPos = editList[i].Position;
                int k = i + 1;
                while (k < editList.Count && editList[i].EditType == editList[k].EditType && consolidateEdits == false)
                {
                    //make sure the word has the same amount of spaces and positioning
                    if ((editList[i].EditType == EditListItem.EditTypes.Insertion && editList[i].Position != editList[k].Position) ||
                        (editList[i].EditType == EditListItem.EditTypes.Deletion && (editList[i].Position + (editList[i].EditedElement as string).Length) != editList[k].Position))
                    {
                        break;
                    }
                    else
                    {
                        i = k;
                        consolidatedElement = (editList[k++].EditedElement as string) + consolidatedElement;
                    }
                }
                EditListItem tempEdit = new EditListItem(startingPos, editList[i].EditType, consolidatedElement);
                consolidatedList.Add(tempEdit);
            }
            // Only the first two merged edits are inspected. When they are a delete and an insert
            // at the same spot whose text differs only by trailing spaces, they collapse into one
            // edit holding just the longer one's surplus.
            if (consolidatedList.Count > 1)
            {
                var edit1 = consolidatedList[0];
                var edit2 = consolidatedList[1];
                if (edit1.EditType != edit2.EditType && edit1.Position == edit2.Position)
                {
                    string edit1String = (string)edit1.EditedElement;
                    string edit2String = (string)edit2.EditedElement;
                    string firstEdit1Trimmed = edit1String.TrimEnd(' ');
                    string edit2Trimmed = edit2String.TrimEnd(' ');
                    if (firstEdit1Trimmed.CompareTo(edit2Trimmed) == 0)
                    {
                        EditListItem addEdit = null;
                        if (edit1String.Length > edit2String.Length)
                        {
                            addEdit = new EditListItem(edit1.Position + edit2String.Length, edit1.EditType, edit1String.Substring(edit2String.Length));
                        }
                        else
                        {
                            addEdit = new EditListItem(edit2.Position + edit1String.Length, edit2.EditType, edit2String.Substring(edit1String.Length));
                        }

                        consolidatedList[1] = addEdit;
                        consolidatedList.RemoveAt(0);
                    }
                }
            }
            return consolidatedList;
        }


        /// <summary>
        /// A procedure to reduce the size of the texts in each set by eliminating the characters in matching characters that sppear at the
        /// beginning and end of both strings.
        /// 
        /// the bool in TrimMatchingSubstringsWordBased always trims at the beginning first so text2 in this case should be the edited text (Which matches with all
        /// the other examples of "text2" being the edit string in this Diff class)
        /// </summary>
        /// <param name="text1"></param>
        /// <param name="text2"></param>
        /// <returns>returns an int for the number of characters that were trimmed off from the beginning of the texts</returns>
        protected static int TrimMatchingSubstringsWordBased(ref string text1, ref string text2)
        {

            // Returns how many characters were cut from the front of both strings. Cuts stop at
            // word boundaries, so a shared partial word stays in the diff.
            int startUnchanging = 0;
            int endUnchanging = 0;
            int text1Length = text1.Length;
            int text2Length = text2.Length;
            int characterPos = Math.Min(text1Length, text2Length);


            int prefixSpaceCut = -1;
            //We can only cut characters where they are a face prefix, we don't want to trim out the prefix for all same characters that start at the beginning because resulting 
            //diffs lose their impact if they show one word as a total insert and the other as a total delete
            for (; startUnchanging < characterPos && text1[startUnchanging] == text2[startUnchanging]; ++startUnchanging)
            {
                if (text1[startUnchanging] == ' ')
                {
                    //if we are currently on a space and it is a common start also, this means the previous word prefix can be safely cut off prior to this deletion
                    prefixSpaceCut = startUnchanging;
                }
            }

            if (prefixSpaceCut == -1)
            {
                //we can't cut out any of the prefixes in this case, reset startUnchanging to 0
                startUnchanging = 0;
            }
            else
            {
                // The prefix cut ends just after the last common space. For example, "the cat"
                // against "the cow" cuts 4 characters, "the ".
                startUnchanging = Math.Min(startUnchanging, prefixSpaceCut + 1);
            }

            prefixSpaceCut = -1;
            //We can only cut characters where they are a false suffix, we don't want to trim out the prefix for all same characters that start at the end because resulting 
            //diffs lose their impact if they show one word as a total insert and the other as a total delete
            for (; endUnchanging < characterPos && text1[text1Length - endUnchanging - 1] == text2[text2Length - endUnchanging - 1]; ++endUnchanging)
            {
                if (text1[text1Length - endUnchanging - 1] == ' ')
                {
                    //if we are currently on a space and it is a common start also, this means the next word suffix can be safely cut off after to this deletion
                    prefixSpaceCut = endUnchanging;
                }
            }

            if (prefixSpaceCut == -1)
            {
                //we can't cut out any of the prefixes in this case, reset startUnchanging to 0
                endUnchanging = 0;
            }
            else
            {
                // The suffix cut keeps the common space and the word after it. For example, "a big
                // dog" against "a red dog" cuts " dog", which is 4.
                endUnchanging = Math.Min(endUnchanging, prefixSpaceCut);
            }
            // Overlapping prefix and suffix cuts are shortened so the Substring lengths below stay
            // non-negative for the shorter string.
            if (startUnchanging + endUnchanging > characterPos)
            {
                //need to readjust the offsets to ensure the cut lengths don't exceed the max removable characters

                //when there are more common suffix characters than prefix characters in a word with a space prefix, in order to preserve that common prefix character we actually need to cut deeper into the prefix, not into the suffix, since the match is such that 
                if (endUnchanging > startUnchanging)
                {
                    //we need to remove the suffix cut, add on one startingchar, lose an end character (in that order)
                    startUnchanging = characterPos - endUnchanging;
                    startUnchanging += 1;
                    endUnchanging -= 1;
                }
                else
                {
                    //we can just make one of them shorter for this case
                    endUnchanging = characterPos - startUnchanging;
                }
            }

            //return the part of the text that we need to keep
            text1 = text1.Substring(startUnchanging, text1.Length - startUnchanging - endUnchanging);
            text2 = text2.Substring(startUnchanging, text2.Length - startUnchanging - endUnchanging);

            return startUnchanging; //return the number of characters that were cut off from the prefix of these strings
        }

        /// <summary>
        /// Get a 50% median of the sample, returns the length of the match at the 50% mark
        /// 
        /// I found using a modified median approach to get to the "best" sample, found to the be one with the fewest badly off outliers, 
        /// is best suited to find these kinds of matching character spaces as it allows for much more leniency for drastically large characters mid string.
        /// Ex: Given a consistent length of 30, if we have edit one 10,20,41,30,5 and edit two 
        /// 40,10,2,50,1 it is easy to see that the average is going to be 21:20, meaning edit one is the better edit
        /// 
        /// When we use removeMin or a median style approach, we remove the 1, 41, 2 and 50 as answers, leaving us with edit one 10,20,30,5 and edit two 10,40,10,50
        /// Now we see that the average is 16.25 and 27.5 respectively, meaning that the first edit is still abetter option, but using median as well as average we see that 
        /// Edit one has a median of 12.5 (10+20)/2 while edit two has a median of 25
        /// </summary>
        /// <param name="intArray"></param>
        /// <returns></returns>
        protected static int Median(List<int> intArray)
        {
            if (intArray == null)
            {
                PELVOVANContainer.CurrentLog.Error("TextCalculationHelper.Median::intArray is null");
                throw new ArgumentNullException("intArray", "TextCalculationHelper.Median::intArray is null");
            }

            // One value throws here, so callers need at least two gaps.
            if (intArray.Count < 2)
            {
                PELVOVANContainer.CurrentLog.Error($"TextCalculationHelper.Median::intArray set doesn't have enough members. Only has {intArray.Count}");
                throw new ArgumentException("TextCalculationHelper.Median::intArray doesn't have a count >= 2 thus has no median", "intArray");
            }

            intArray.Sort((x, y) => x.CompareTo(y));
            // For odd counts Count/2 is already the middle, and adding the next value averages it
            // with its upper neighbour. For example, {1,5,9} gives (5+9)/2 = 7. Even counts return
            // the upper middle value.
            int firstMedian = intArray.Count / 2;
            int matchOut = intArray[firstMedian];
            if (intArray.Count % 2 > 0)
            {
                //we have an average case with a large number of matches, make this the average of this and the one up
                matchOut += intArray[firstMedian + 1];
                matchOut /= 2;
            }

            return matchOut;
        }

        /// <summary>
        /// Identify words and spaces in a given string. 
        /// This is now specifically made to print words made up of characters, digits and '_', it should now pair up
        /// English words into their own seperate structures (including words hyphenated with a single '_' Ex: left-side vs left - side
        /// by removing the last space we get reduce that whitespace count by one to cover the starting space and handle it on the 
        /// next getWords instance
        /// </summary>
        /// <param name="text">String to identypy words within.</param>
        /// <returns>List of identified words and spaces.</returns>
        protected static List<DocumentWord> GetWords(string text, bool scrubCopyPaste = false, bool includeWhiteSpace = false, int basePosition = 0)
        {
            List<DocumentWord> wordsFoundWithPositions = new List<DocumentWord>();            
            MatchCollection wordMatches = null;
            if (includeWhiteSpace)
            {
                char[] whiteSpaceChars = new char[] { ' ', '\t', '\r', '\v', '\n' };
                String anyWhiteSpace = $@"[{new string(whiteSpaceChars)}]";
                var pattern = $@"[^{new string(whiteSpaceChars)}]+|{anyWhiteSpace}";
                wordMatches = Regex.Matches(text, pattern);
            }
            else
            {
                wordMatches = Regex.Matches(text, "\\w+|[^\\w]");
            }
            foreach (Match match in wordMatches)
            {
                wordsFoundWithPositions.Add(new DocumentWord(match.Index + basePosition, match.ToString()));
            }

            if (scrubCopyPaste)
            {
                // Trailing tokens that are only whitespace are dropped from the end, stopping at
                // the first token with content.
                for (int i = wordsFoundWithPositions.Count - 1; i >= 0; i--)
                {
                    string scrubstring = wordsFoundWithPositions[i].Grapheme.TrimEnd(' ', '\t', '\r', '\n', '\v');
                    if (scrubstring.Length != 0)
                    {
                        break;
                    }

                    wordsFoundWithPositions.RemoveAt(i);
                }
            }
            return wordsFoundWithPositions;
        }
    }
}
