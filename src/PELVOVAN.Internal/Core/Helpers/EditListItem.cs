using System;

namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// A Class that represents an edit in an editlist, denoting where the change occurred, what the change was,
    /// and whether the change was an insert or delete
    /// </summary>
    internal class EditListItem
    {
        private int _position;  // Contains the value, the accessor below is basically a getter.
        public int Position { get { return _position; } private set { _position = value; } }
        /// <summary>
        /// In every list built by the diff helpers, this holds a string.
        /// </summary>
        private object _editedElement; // The primary element that is printed and is modified
        public object EditedElement { get { return _editedElement; } private set { _editedElement = value; } }
        private EditTypes _editType; // An enum that specifies whether this is an insertion or a deletion
        public EditTypes EditType { get { return _editType; } private set { _editType = value; } }
        public enum EditTypes
        {
            Insertion, Deletion
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="position">The place in the source text/structure where the edit needs to occur, start of edit</param>
        /// <param name="editType">The type of edit (insert or delete)</param>
        /// <param name="editedElement">The object that has changed</param>
        public EditListItem(int position, EditTypes editType, object editedElement)
        {
            Position = position;
            EditType = editType;
            EditedElement = editedElement;
        }

        /// <summary>
        /// For example, "cat : Deletion at 12", with the element text first.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} : {1} at {2}", EditedElement, EditType, Position);
        }
    }
}
