/*
 * Reports an unknown word that contains an unsupported character, and keeps both the word and the
 * character as read-only properties filled through private setters. The single public constructor
 * formats the message and stores both values. GetObjectData writes them under "Grapheme" and
 * "IllegalCharacter", and the protected constructor restores them with typed getters, so the key
 * names in the two methods must match.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANUnknownWordContainsIllegalCharacterException : PELVOVANExceptionBase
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
        /// The offending character itself; the word is kept separately in _Grapheme.
        /// </summary>
        private char _IllegalCharacter;
        public char IllegalCharacter
        {
            get { return _IllegalCharacter; }
        }
        private void SetIllegalCharacter(char illegalCharacter) { _IllegalCharacter = illegalCharacter; }

        /// <summary>
        /// Example: grapheme "a#b" with '#' gives "The unknown word 'a#b' contains an unsupported
        /// character '#'."; the caller decides which character counts as illegal.
        /// </summary>
        public PELVOVANUnknownWordContainsIllegalCharacterException(string grapheme, char illegalCharacter)
            : base(String.Format("The unknown word '{0}' contains an unsupported character '{1}'.", grapheme, illegalCharacter))
        {
            SetGrapheme(grapheme);
            SetIllegalCharacter(illegalCharacter);
        }

        /// <summary>
        /// Restores the word and character written by GetObjectData.
        /// </summary>
        protected PELVOVANUnknownWordContainsIllegalCharacterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SetGrapheme(info.GetString("Grapheme"));
            SetIllegalCharacter(info.GetChar("IllegalCharacter"));
        }

        /// <summary>
        /// Writes the word and character, which the serialization constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Grapheme", Grapheme);
            info.AddValue("IllegalCharacter", IllegalCharacter);
        }
    }
}
