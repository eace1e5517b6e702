using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Reporting.Exceptions
{
    /// <summary>
    /// An exception for when a TextBlock can not be found in a template/document.
    /// </summary>
    [Serializable]
    internal class PELVOVANTextBlockNotFoundException : PELVOVANExceptionBase
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="PELVOVANTextBlockNotFoundException"/> class.
        /// </summary>
        /// <param name="textBlockName">Name of the text block the exception is being thrown for.</param>
        internal PELVOVANTextBlockNotFoundException(string textBlockName)
            : base(
                string.Format("PELVOVANTextBlock '{0}' cannot be found in the document.", textBlockName),
                null,
                true)
        {
            this.TextBlockName = textBlockName;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="PELVOVANTextBlockNotFoundException"/> class using serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected PELVOVANTextBlockNotFoundException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name of the text block the exception is being thrown for.
        /// </summary>
        public string TextBlockName { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("TextBlockName", this.TextBlockName);
        }

        #endregion
    }
}
