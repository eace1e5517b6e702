namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Syntax element reporesenting an expression operator.
        /// </summary>
        internal class Operator : LanguageElement
        {
            #region Variables and properties

            /// <summary>
            /// Separators are kept only while building the polish form and are dropped from the
            /// postfix list.
            /// </summary>
            private bool isListSeparator;
            /// <summary>
            /// A lower value binds more loosely and is split first. For example, in "a + b * c" the
            /// "+" at 300 splits before the "*" at 400.
            /// </summary>
            private int priority;

            /// <summary>
            /// Gets a value indicating if the operator is used to separate a list.
            /// </summary>
            public bool IsListSeparator
            {
                get
                {
                    return isListSeparator;
                }
                private set
                {
                    isListSeparator = value;
                }
            }

            /// <summary>
            /// Gets the priority of this operator over others in an expression.
            /// </summary>
            public int Priority
            {
                get
                {
                    return priority;
                }
                private set
                {
                    priority = value;
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the Operator class.
            /// </summary>
            /// <param name="recognizedAs">The string value as recognized in the expression.</param>
            /// <param name="position">The position where the value was recognized.</param>
            public Operator(string recognizedAs, int position)
                : base(recognizedAs, position)
            {
                IsListSeparator = false;

                // calculate a default priority.
                switch (recognizedAs)
                {
                    // expressions and list seperator (e.g: lowerCase(item), 2 )
                    case PELVOVAN.Internal.Common.Resources.ListSeparator:
                    // "[" is read as a list separator, just like the resource separator.
                    case "[":
                        Priority = 0;
                        IsListSeparator = true;
                        break;

                    case "||":
                    case "&&":
                        Priority = 100;
                        break;

                    case "<":
                    case ">":
                    case "<=":
                    case ">=":
                    case "=":
                    case "!=":
                        Priority = 200;
                        break;

                    case "+":
                    case "-":
                        Priority = 300;
                        break;

                    case "*":
                    case "/":
                    case "%":
                        Priority = 400;
                        break;

                    case "^":
                        Priority = 500;
                        break;

                    default:
                        // Tokenize only creates listed operators. Other callers get a
                        // PELVOVANParserException from the constructor.
                        throw new Exceptions.PELVOVANParserException(string.Format(PELVOVAN.Internal.Common.Resources.ErrInvalidOperator, position, recognizedAs), recognizedAs, position);
                }
            }

            #endregion
        }
    }
}
