namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Typed view of the same value. The base constructor also stores it boxed, so both Value
        /// properties agree.
        /// </summary>
        internal class Literal<T> : Literal
        {
            #region Variables and properties

            private T val;

            /// <summary>
            /// The value of the literal.
            /// </summary>
            public new T Value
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
            /// Initializes a new instance of the Literal&lt;_T&gt; class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            /// <param name="value">The value of the literal.</param>
            public Literal(string recognizedAs, int position, T value)
                : base(recognizedAs, position, value)
            {
                Value = value;
            }

            #endregion
        }
    }
}
