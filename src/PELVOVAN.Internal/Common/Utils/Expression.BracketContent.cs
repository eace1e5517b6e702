using System.Linq;
using System.Collections.Generic;

namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Syntax element wrapping an expression bracket and its content.
        /// </summary>
        internal class BracketContent : LanguageElement
        {
            #region Variables and properties

            /// <summary>
            /// The children of one bracket pair, in source order. Element tree nodes are built from
            /// this.
            /// </summary>
            private List<LanguageElement> contentElements;
            private OpeningBracket openingBracket;

            /// <summary>
            /// Returns the opening bracket.
            /// </summary>
            public OpeningBracket OpeningBracket
            {
                get
                {
                    return openingBracket;
                }
                private set
                {
                    openingBracket = value;
                }
            }

            /// <summary>
            /// Returns the language elements placed within the brackets.
            /// </summary>
            public LanguageElement[] Elements
            {
                get
                {
                    // Returns a new array on each read, so changing the result never alters the
                    // content.
                    return contentElements.ToArray();
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the BracketContent class.
            /// </summary>
            /// <param name="opening">The opening bracket operator.</param>
            public BracketContent(OpeningBracket opening)
                : base(opening.RecognizedAs, opening.Position)
            {
                OpeningBracket = opening;
                contentElements = new List<LanguageElement>();
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Pushes a language element or adds what is contained in a bracket and closes the bracket.
            /// </summary>
            /// <param name="element">The element to push.</param>
            /// <returns>True if the element was inserted false if the bracket was closed.</returns>
            public bool PushElement(LanguageElement element)
            {
                // A ClosingBracket is never stored. Returning false tells the caller to leave this
                // container.
                if (element is ClosingBracket)
                {
                    return false;
                }
                else
                {
                    contentElements.Add(element);
                    return true;
                }
            }

            /// <summary>
            /// For each syntax element in the specified array one element is pushed into the root bracket 
            /// map. This method stops when a closing bracket is readed and returns the number of pushed elements.
            /// </summary>
            /// <param name="elements">Elements to push into the root bracket map.</param>
            /// <returns>Number of pushed elements.</returns>
            public int PushElements(IEnumerable<LanguageElement> elements)
            {
                // Stops at the first ClosingBracket and returns how many elements were taken
                // before it.
                int count = 0;
                foreach (LanguageElement e in elements)
                {
                    if (!PushElement(e))
                    {
                        break;
                    }
                    count++;
                }
                return count;
            }
            #endregion
        }
    }
}
