namespace PELVOVAN.Internal.Core
{
    using System;

    /// <summary>
    /// Moves Text cursor event arguments.
    /// </summary>
    internal class MoveCaretEventArgs : System.EventArgs
    {
        /// <summary>
        /// Property containing the position.
        /// </summary>
        private int position;

        /// <summary>
        /// Property containing the name of the section
        /// </summary>
        private string section;

        /// <summary>
        /// Position and Section keep their defaults, 0 and null, until set.
        /// </summary>
        public MoveCaretEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        public string Section
        {
            get { return section; }
            set { section = value; }
        }
    }
}
