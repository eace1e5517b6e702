namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Syntax element reporesenting an expression closing bracket.
        /// </summary>
        internal class ClosingBracket : LanguageElement
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance of the ClosingBracket class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            public ClosingBracket(string recognizedAs, int position)
                : base(recognizedAs, position)
            {

            }

            #endregion
        }
    }
}
