using System;

using static PELVOVAN.Internal.Common.Utils.Expression;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// Base class that must be inherited by all exceptions related to like/load expressions.
    /// </summary>
    /// 
    [Serializable]
    internal class PELVOVANExpressionException : PELVOVANExceptionBase
    {
        #region Fields

        /// <summary>
        /// Will contain the expression that caused an exception
        /// </summary>
        /// 
        private string _expression;

        /// <summary>
        /// Position in resource where the error was found
        /// </summary>
        /// 
        private int _position;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExpressionException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="resource">
        /// The resource that is being evaluated.
        /// </param>
        /// 
        /// <param name="position">
        /// Position in <paramref name="resource"/> where the error was found
        /// </param>
        /// 
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// If the innerException parameter is not null, the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        /// 
        public PELVOVANExpressionException(string message, string resource, int position, Exception innerException = null)
            : base(message, innerException, true)
        {
            // Derived types set Expression and Position through these setters; the fields have no
            // other writer.
            this.SetExpression(resource);
            this.SetPosition(position);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExpressionException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="languageElement">
        /// Segment of the resource being evaluated.
        /// </param>
        /// 
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// If the innerException parameter is not null, the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        /// 
        public PELVOVANExpressionException(string message, LanguageElement languageElement, Exception innerException = null)
            : this(message, languageElement.RecognizedAs, languageElement.Position, innerException)
        {
        }

        #endregion Methods

        #region Props

        /// <summary>
        /// Represents the expression where the exception was thrown.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public string Expression
        {
            get
            {
                return this._expression;
            }
        }

        private void SetExpression(string value)
        {
            this._expression = value;
        }

        /// <summary>
        /// Indicates the position in <see cref="Expression"/> where the exception occurred.
        /// </summary>
        /// 
        public int Position
        {
            get
            {
                return this._position;
            }
        }

        /// <summary>
        /// The value is stored as given; no range check against the expression length is made.
        /// </summary>
        private void SetPosition(int value)
        {
            this._position = value;
        }

        #endregion Props
    }
}
