using System;

using static PELVOVAN.Internal.Common.Utils.Expression;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// Exception that is thrown when failed to evaluate a given supported language element
    /// </summary>
    /// 
    [Serializable]
    internal class PELVOVANEvaluationException : PELVOVANExpressionException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANEvaluationException"/> class.
        /// </summary>
        /// 
        /// <param name="expressionFragment">
        /// The fragment that resembles a supported language element.
        /// </param>
        /// 
        /// <param name="expressionFragmentValues">
        /// Array of (Pairs name,value) that provide values to this expression.
        /// From LibraryContext will typically contain the names of supported properties in a current Library context.
        /// Can be null.
        /// </param>
        /// 
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter is not a null reference,
        /// the current exception is raised in a catch block that handles the inner exception..
        /// </param>
        /// 
        public PELVOVANEvaluationException(LanguageElement expressionFragment, object[] expressionFragmentValues, Exception innerException)
            : base(
            string.Format(@"Failed to evaluate [{0}] at position {1}", expressionFragment.RecognizedAs, expressionFragment.Position),
            expressionFragment,
            innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANEvaluationException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="expressionFragment">
        /// The fragment that resembles a supported language element.
        /// </param>
        /// 
        public PELVOVANEvaluationException(string message, LanguageElement expressionFragment)
            : base(message, expressionFragment, null)
        {
        }

        #endregion Constructors
    }
}
