using System;

using static PELVOVAN.Internal.Common.Utils.Expression;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The exception that is thrown when failed to retrieve an allowed language element while parsing a given expression.
    /// This means a language element located at the current parsing position is not supported/expected by the language definition.
    /// or an syntactic vs semantic error cause the parser to fail while inspecting a given expression.
    /// </summary>
    /// 
    [Serializable]
    internal class PELVOVANParserException : PELVOVANExpressionException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANParserException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="resource">
        /// The resource expression that is being evaluated.
        /// </param>
        /// 
        /// <param name="position">
        /// Zero based indicator of the position in <paramref name="resource"/> where the error was found.
        /// </param>
        /// 
        public PELVOVANParserException(string message, string resource, int position)
            : base(message, resource, position, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANParserException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="languageElement">
        /// Segment of language element in a expression being evaluated.
        /// </param>
        /// 
        public PELVOVANParserException(string message, LanguageElement languageElement)
            : base(message, languageElement, null)
        {
        }

        #endregion Constructors
    }
}
