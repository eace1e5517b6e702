using System;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Conversion semantics for business domain objects to data transfer objects.
    /// </summary>
    /// 
    /// <typeparam name="TIn">
    /// Source type, The type of the object to be converted.
    /// </typeparam>
    /// 
    /// <typeparam name="TOut">
    /// Target type, The type of the returned value.
    /// </typeparam>
    /// 
    internal class DomainToDtoConverter<TIn, TOut>
    {
        #region Fields

        /// <summary>
        /// The source domain object to convert to DTO.
        /// </summary>
        /// 
        private readonly TIn _domainObject;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainToDtoConverter&lt;TIn, TOut&gt;"/> class.
        /// </summary>
        /// 
        /// <param name="domainObj">
        /// The domain object to convert to data transfer object.
        /// </param>
        /// 
        public DomainToDtoConverter(TIn domainObj)
        {
            // The object is stored as given, with no null check; the converter passed to Convert
            // decides what a null input yields.
            this._domainObject = domainObj;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Represents converting source type to target type.
        /// </summary>
        /// 
        /// <param name="converter">
        /// A sub-routine that performs the operation of converting <typeparamref name="TIn"/> to <typeparamref name="TOut"/>.
        /// </param>
        /// 
        /// <returns>
        /// A value of type <typeparamref name="TOut"/>. The return value depends on the type of source.
        /// </returns>
        /// 
        public TOut Convert(Converter<TIn, TOut> converter)
        {
            // Each call runs the supplied delegate again on the same stored object, so repeated
            // calls may return different TOut instances.
            return converter(this._domainObject);
        }

        #endregion Public Methods
    }
}
