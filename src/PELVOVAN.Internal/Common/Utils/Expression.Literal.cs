namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Syntax element reporesenting a literal within an expression.
        /// </summary>
        internal class Literal : LanguageElement
        {
            #region Variables and properties

            /// <summary>
            /// Boxed value of the literal. Evaluate always reads values through this base type.
            /// </summary>
            private object val;

            /// <summary>
            /// The value of the literal.
            /// </summary>
            public object Value
            {
                get
                {
                    return val;
                }
                private set
                {
                    val = value;
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the Literal class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            /// <param name="value">The value of the literal.</param>
            public Literal(string recognizedAs, int position, object value)
                : base(recognizedAs, position)
            {
                Value = value;
            }

            #endregion
        }
    }
}
