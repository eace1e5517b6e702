/*
 * Event data used to ask how many times a word occurs in a document and whether it should be
 * highlighted. Word and ShowHighlight describe the request. Occurrences starts at 0 and has a
 * public setter, so a count written into the same instance is visible to the code that raised the
 * event.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// 文書内に含まれる単語の個数を問い合わせるためのイベントデータ
    /// </summary>
    internal class HighlightWordOccurrencesEventArgs : EventArgs
    {
        private string word;
        private bool showHighlight;
        private int occurrences;

        public HighlightWordOccurrencesEventArgs()
        {
        }

        /// <summary>
        /// ハイライトする単語
        /// </summary>
        public string Word
        {
            get { return word; }
            set { word = value; }
        }

        /// <summary>
        /// テキストにハイライトを設定するかどうか
        /// </summary>
        public bool ShowHighlight
        {
            get { return showHighlight; }
            set { showHighlight = value; }
        }

        /// <summary>
        /// 文書内に含まれる単語の個数
        /// </summary>
        public int Occurrences
        {
            get { return occurrences; }
            set { occurrences = value; }
        }
    }
}
