/*
 * Pairs an anchor's Guid with which part of it is selected (all, start, end or any), each held in
 * a plain backing field.
 */
using System;
namespace PELVOVAN.Internal.Core
{
    public class AnchorSelection
    {
        public AnchorSelection()
        {
        }
        public Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        private Guid id;
        public AnchorSelection.Selections Selection
        {
            get
            {
                return selection;
            }
            set
            {
                selection = value;
            }
        }
        /// <summary>
        /// The values are explicit, 0 to 3; a new AnchorSelection starts as All because its field
        /// defaults to zero.
        /// </summary>
        public enum Selections
        {
            All = 0,
            Start = 1,
            End = 2,
            Any = 3
        }
        AnchorSelection.Selections selection;
    }
}
