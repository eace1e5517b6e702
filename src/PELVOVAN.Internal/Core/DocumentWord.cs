/*
 * Represents one word of a dictated document as its text (grapheme), an integer position and a
 * hash of the text. The hash is computed once when the word is built, and the copy constructor
 * carries it over unchanged. Equals and GetHashCode use only that stored hash and the position, so
 * the grapheme string itself is never compared. ShiftPosition moves a word by a signed offset but
 * refuses any result below zero.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    internal class DocumentWord
    {
        private string grapheme;
        private int position;
        private int hash;

        public DocumentWord(int position, string grapheme)
        {
            this.Grapheme = grapheme;
            this.Position = position;
            // The hash is taken from the grapheme only here, so a null grapheme throws at this
            // point, and setting Grapheme later through the protected setter does not recompute
            // Hash.
            this.Hash = grapheme.GetHashCode();
        }

        public DocumentWord(DocumentWord word)
        {
            // Copies the stored Hash rather than hashing the grapheme again, so the copy compares
            // equal to its source.
            this.Grapheme = word.Grapheme;
            this.Position = word.Position;
            this.Hash = word.Hash;
        }

        public string Grapheme
        {
            get => grapheme; protected set {grapheme = value;}
        }
        public int Position
        {
            get => position; protected set {position = value;}
        }
        public int Hash
        {
            get => hash; protected set {hash = value;}
        }

        public void ShiftPosition(int move)
        {
            // For example, position 3 shifted by -5 gives -2, which is logged and rejected with an
            // exception, and the position stays 3. A shift of -3 gives 0, which is accepted.
            int newPosition = this.Position + move;
            if (newPosition < 0)
            {
                Common.PELVOVANContainer.CurrentLog.Error(
                    string.Format("The Position {0} can not be shifted by {1}. Dictation state might be corrupt!",
                    this.Position, move));

                throw new ArgumentOutOfRangeException("The Word position may not be a negative index");
            }
            this.position = newPosition;
        }

        /// <summary>
        /// Must be overriden as Equals is overriden
        /// </summary>
        public override int GetHashCode()
        {
            return this.Hash;
        }

        /// <summary>
        /// Overriden to exclude grapheme from comparison, as grapheme is not always filled in
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DocumentWord)
            {
                int hash = Hash;
                // Two words are equal when both the stored hash and the position match. A subclass
                // instance can therefore equal a plain DocumentWord, and two different texts whose
                // hash codes collide at the same position also compare equal.
                return hash.Equals((obj as DocumentWord).Hash) && Position.Equals((obj as DocumentWord).Position);
            }
            return false;
        }
    }
}
