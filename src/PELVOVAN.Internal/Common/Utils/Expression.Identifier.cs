namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Syntax element reporesenting an expression identifier.
        /// </summary>
        internal class Identifier : LanguageElement
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance of the Identifier class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            public Identifier(string recognizedAs, int position)
                : base (recognizedAs, position)
            {

            }

            #endregion
        }
    }
}
