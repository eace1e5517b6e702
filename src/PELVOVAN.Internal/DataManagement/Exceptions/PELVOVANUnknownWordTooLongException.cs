/*
 * Reports an unknown word that exceeds a length limit, keeping the word and the limit as read-only
 * properties set through private setters. The caller supplies the limit; this class does not
 * measure the word itself. GetObjectData writes both under "Grapheme" and "MaximumLength", and the
 * protected constructor reads them back with GetString and GetInt32.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANUnknownWordTooLongException : PELVOVANExceptionBase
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
        private int _MaximumLength;
        public int MaximumLength
        {
            get { return _MaximumLength; }
        }
        private void SetMaximumLength(int maximumLength) { _MaximumLength = maximumLength; }

        /// <summary>
        /// Example: "abcdef" with limit 5 gives "The unknown word 'abcdef' must have less than '5'
        /// characters."
        /// </summary>
        public PELVOVANUnknownWordTooLongException(string grapheme, int maximumLength)
            : base(String.Format("The unknown word '{0}' must have less than '{1}' characters.", grapheme, maximumLength))
        {
            SetGrapheme(grapheme);
            SetMaximumLength(maximumLength);
        }

        /// <summary>
        /// Restores the word and limit written by GetObjectData.
        /// </summary>
        protected PELVOVANUnknownWordTooLongException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SetGrapheme(info.GetString("Grapheme"));
            SetMaximumLength(info.GetInt32("MaximumLength"));
        }

        /// <summary>
        /// Writes the word and limit, which the serialization constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Grapheme", Grapheme);
            info.AddValue("MaximumLength", MaximumLength);
        }
    }
}
