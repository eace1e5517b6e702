/*
 * Pairs a grapheme with a list of phonetic strings; the list starts empty and can be changed only
 * in place.
 */
using System.Collections.Generic;

namespace PELVOVAN.Common
{
    public class LexiconEntry
    {
        public string Grapheme { get; set; }

        private List<string> _phonStr = new List<string>();

        public List<string> PhonStr
        {
            get { return _phonStr; }
        }
    }
}
