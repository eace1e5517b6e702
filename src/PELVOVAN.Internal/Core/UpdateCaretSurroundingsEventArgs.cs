/*
 * Event argument that carries one CaretSurroundings value through a plain read-write property,
 * with no validation on get or set.
 */
using System;

namespace PELVOVAN.Internal.Core
{
 internal class UpdateCaretSurroundingsEventArgs : EventArgs
    {
        private DataTransferObjects.CaretSurroundings caretSurroundings;

        public DataTransferObjects.CaretSurroundings CaretSurroundings
        {
            get
            {
                return this.caretSurroundings;
            }
            set
            {
                this.caretSurroundings = value;
            }
        }
    }
}
