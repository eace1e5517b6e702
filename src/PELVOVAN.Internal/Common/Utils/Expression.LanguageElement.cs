namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Abstract syntax element representation.
        /// </summary>
        internal abstract class LanguageElement
        {
            #region Variables and properties

            /// <summary>
            /// RecognizedAs is the raw source text of the token. For a computed result it is the
            /// text of the operator that produced it.
            /// </summary>
            private string recognizedAs;
            /// <summary>
            /// Character offset in the expression, counted after whitespace is skipped. Synthetic
            /// elements copy the position of a nearby token, and the root bracket uses -1.
            /// </summary>
            private int position;

            /// <summary>
            /// The string as recognized in the expression.
            /// </summary>
            public string RecognizedAs
            {
                get
                {
                    return recognizedAs;
                }
                private set
                {
                    recognizedAs = value;
                }
            }

            /// <summary>
            /// The absolute position of the string within the expression.
            /// </summary>
            public int Position
            {
                get
                {
                    return position;
                }
                private set
                {
                    position = value;
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the LanguageElement class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            public LanguageElement(string recognizedAs, int position)
            {
                RecognizedAs = recognizedAs;
                Position = position;
            }

            #endregion
        }
    }
}
