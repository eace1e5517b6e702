/*
 * Transcription exception whose message names the failing application method and the numeric
 * language id. It passes true for the base's logException argument.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANApplicationLexiconLanguageException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANApplicationLexiconLanguageException(string method, UInt16 languageId, Exception innerException = null)
            : base(string.Format("The application method \"{0}\" failed for the LanguageId:{1}", method, languageId), innerException, true)
        { }
    }
}
