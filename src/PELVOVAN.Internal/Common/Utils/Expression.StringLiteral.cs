using System;

namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Syntax element reporesenting a string literal within an expression.
        /// </summary>
        internal class StringLiteral : Literal<string>
        {
            #region Constructor

            /// <summary>
            /// Initializes a new instance of the StringLiteral class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            public StringLiteral(string recognizedAs, int position)
                : base(recognizedAs, position, recognizedAs.Substring(1, recognizedAs.Length - 2).Replace("\\\"", "\""))
            {
                // enclosing quotes are removed by the substring function
                // and escaped quotes are unescaped here.
            }

            #endregion
        }
    }
}
