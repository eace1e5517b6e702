/*
 * Event data for a text highlight request, carrying the section, text, position, style, audio
 * position moving speed and optional extra position info. Every property is a plain get/set with
 * no validation. The parameterless constructor leaves the ints at 0 and the strings and
 * PositionInfo at null.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    internal class HighlightEventArgs : EventArgs
    {
        private int _audioPositionMovingSpeed;
        private HighlightStyle _highlightStyle;
        private string _section;
        private string _text;
        private int _position;

        // テキストハイライトの追加情報
        private HighlightPositionInfo _positionInfo;

        public HighlightEventArgs()
        {
        }

        /// <summary>
        /// 音声位置移動速度を取得、設定します。
        /// </summary>
        public int AudioPositionMovingSpeed
        {
            get { return _audioPositionMovingSpeed; }
            set { _audioPositionMovingSpeed = value; }
        }

        public HighlightStyle HighlightStyle
        {
            get { return _highlightStyle; }
            set { _highlightStyle = value; }
        }

        public string Section
        {
            get { return _section; }
            set { _section = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Stays null unless the sender assigns it, so a handler must check for null before reading
        /// TableCells.
        /// </summary>
        public HighlightPositionInfo PositionInfo
        {
            get { return _positionInfo; }
            set { _positionInfo = value; }
        }
    }
}
