/*
 * Transcription exception naming the illegal character of a spoken form and its index. If the
 * index lies outside the string, "EOL" is shown: for "ab" with index 2 the message reads Char
 * 'EOL' at position 2. The spoken form must not be null.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANIllegalSpokenFormException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANIllegalSpokenFormException(string spokenForm, int index)
            : base(string.Format("Error in SpokenForm \"{0}\", Char '{1}' at position {2} is illegal.", spokenForm, index > -1 && index < spokenForm.Length ? spokenForm[index].ToString() : "EOL", index), null, true)
        { }
    }
}
