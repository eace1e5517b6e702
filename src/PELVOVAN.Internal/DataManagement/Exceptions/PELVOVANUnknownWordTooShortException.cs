/*
 * Reports an unknown word that falls below a length limit, keeping the word and the limit as
 * read-only properties set through private setters. The caller supplies the limit; this class does
 * not measure the word itself. GetObjectData writes both under "Grapheme" and "MinimumLength", and
 * the protected constructor reads them back with GetString and GetInt32.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANUnknownWordTooShortException : PELVOVANExceptionBase
    {
        private string _Grapheme;
        /// <summary>
        /// Gets the grapheme.
        /// </summary>
        /// <value>The grapheme.</value>
        public string Grapheme
        {
            get { return _Grapheme; }
        }
        private void SetGrapheme(string grapheme) { _Grapheme = grapheme; }

        /// <summary>
        /// The limit as passed in, stored unchanged and not validated.
        /// </summary>
        private int _MinimumLength;
        public int MinimumLength
        {
            get { return _MinimumLength; }
        }
        private void SetMinimumLength(int minimumLength) { _MinimumLength = minimumLength; }

        /// <summary>
        /// Example: "ab" with limit 3 gives "The unknown word 'ab' must contain at least '3'
        /// characters."
        /// </summary>
        public PELVOVANUnknownWordTooShortException(string grapheme, int minimumLength)
            : base(String.Format("The unknown word '{0}' must contain at least '{1}' characters.", grapheme, minimumLength))
        {
            SetGrapheme(grapheme);
            SetMinimumLength(minimumLength);
        }

        /// <summary>
        /// Restores the word and limit written by GetObjectData.
        /// </summary>
        protected PELVOVANUnknownWordTooShortException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SetGrapheme(info.GetString("Grapheme"));
            SetMinimumLength(info.GetInt32("MinimumLength"));
        }

        /// <summary>
        /// Writes the word and limit, which the serialization constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Grapheme", Grapheme);
            info.AddValue("MinimumLength", MinimumLength);
        }
    }
}
