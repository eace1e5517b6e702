/*
 * Carries a selected word and its index to event handlers. The default constructor sets neither,
 * so Word stays null and WordIndex stays 0 until the code raising the event assigns them.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    class SelectWordEventArgs : EventArgs
    {
        private string m_Word;
        private int m_WordIndex;

        public SelectWordEventArgs()
        {
        }

        public string Word
        {
            get
            {
                return this.m_Word;
            }
            set
            {
                this.m_Word = value;
            }
        }

        public int WordIndex
        {
            get
            {
                return this.m_WordIndex;
            }
            set
            {
                this.m_WordIndex = value;
            }
        }
    }
}
