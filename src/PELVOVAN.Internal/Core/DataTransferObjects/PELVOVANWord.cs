/*
 * Holds a word's spelling and its list of pronunciations as a serializable value, with equality
 * that ignores surrounding whitespace. The equality operators, Equals and GetHashCode all rely on
 * the same trimmed grapheme, and Trim normalizes the stored values in place.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PELVOVAN.Internal.Core.DataTransferObjects
{
    [System.Serializable]
    public struct PELVOVANWord
    {
        private string grapheme;
        private List<string> pronunciations;

        public string Grapheme { get => grapheme; set => grapheme = value; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Not easily possible with structs")]
        public List<string> Pronunciations { get => pronunciations; set => pronunciations = value; }

        public static bool operator ==(PELVOVANWord item1, PELVOVANWord item2)
        {
            if (ReferenceEquals(item1, item2))
            {
                return true;
            }

            if ((object)item1 == null || (object)item2 == null)
            {
                return false;
            }

            // Graphemes are compared after trimming, so "cat " equals "cat", and two null
            // graphemes match.
            if (item1.Grapheme?.Trim() != item2.Grapheme?.Trim())
            {
                return false;
            }

            // Lists are only compared when both exist, so a word with null pronunciations equals
            // one with any list if the graphemes match.
            if (item1.Pronunciations != null && item2.Pronunciations != null)
            {
                if (item1.Pronunciations.Count != item2.Pronunciations.Count)
                {
                    return false;
                }

                for (var i = 0; i < item1.Pronunciations.Count; i++)
                {
                    // Comparison is by position, so the same pronunciations in a different order
                    // make the words unequal.
                    if (item1.Pronunciations[i].Trim() != item2.Pronunciations[i].Trim())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool operator !=(PELVOVANWord item1, PELVOVANWord item2) => !(item1 == item2);

        public override bool Equals(object obj) => obj is PELVOVANWord other && this == other;

        /// <summary>
        /// Only the trimmed grapheme is hashed, which keeps equal words on equal hashes even though
        /// pronunciations are ignored.
        /// </summary>
        public override int GetHashCode() => grapheme?.Trim().GetHashCode() ?? 0;

        /// <summary>
        /// The list is a reference shared by copies of this struct, so trimming a copy also trims
        /// the original's pronunciations, while the trimmed grapheme stays on the copy only.
        /// </summary>
        public void Trim()
        {
            grapheme = grapheme?.Trim();

            if (pronunciations != null)
            {
                for (var i = 0; i < pronunciations.Count; i++)
                {
                    pronunciations[i] = pronunciations[i].Trim();
                }
            }
        }
    }
}
