/*
 * Reports an unknown word containing a character that has no spoken form, and keeps the word and
 * that character as read-only properties filled through private setters. The public constructor
 * builds the message from both and stores them. Serialization writes them under "Grapheme" and
 * "ProblematicCharacter", and the protected constructor reads them back with GetString and
 * GetChar, so the keys in both methods must stay identical.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANUnknownWordNoSpokenForm : PELVOVANExceptionBase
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
        /// Only one character is carried, even when the word holds several without a spoken form.
        /// </summary>
        private char _ProblematicCharacter;
        public char ProblematicCharacter
        {
            get { return _ProblematicCharacter; }
        }
        private void SetProblematicCharacter(char problematicCharacter) { _ProblematicCharacter = problematicCharacter; }

        /// <summary>
        /// Example: "x%y" with '%' gives "The unknown word 'x%y' contains character '%' without a
        /// spoken form."
        /// </summary>
        public PELVOVANUnknownWordNoSpokenForm(string grapheme, char problematicCharacter)
            : base(String.Format("The unknown word '{0}' contains character '{1}' without a spoken form.", grapheme, problematicCharacter))
        {
            SetGrapheme(grapheme);
            SetProblematicCharacter(problematicCharacter);
        }

        /// <summary>
        /// Restores the grapheme and the problematic character after deserialization.
        /// </summary>
        protected PELVOVANUnknownWordNoSpokenForm(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SetGrapheme(info.GetString("Grapheme"));
            SetProblematicCharacter(info.GetChar("ProblematicCharacter"));
        }

        /// <summary>
        /// Writes both values so the serialization constructor can restore them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Grapheme", Grapheme);
            info.AddValue("ProblematicCharacter", ProblematicCharacter);
        }
    }
}
