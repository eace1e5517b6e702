/*
 * Extra highlight information holding only a table cell count; it is attached to a highlight event
 * through HighlightEventArgs.PositionInfo.
 */
namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// テキストハイライトの追加情報
    /// </summary>
    internal class HighlightPositionInfo
    {
        /// <summary>
        /// Starts at 0 and has no range check, so any int, including a negative one, is accepted.
        /// </summary>
        private int tableCells;

        public HighlightPositionInfo()
        {
        }

        /// <summary>
        /// 表内のセル数
        /// </summary>
        public int TableCells
        {
            get { return tableCells; }
            set { tableCells = value; }
        }
    }
}
