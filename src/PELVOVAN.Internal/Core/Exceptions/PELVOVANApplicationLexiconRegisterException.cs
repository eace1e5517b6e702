/*
 * Transcription exception for a failed application lexicon registration. Its message combines the
 * validation error count, the error code and the lexicon Guid, and it passes true for logException
 * to its base.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANApplicationLexiconRegisterException : PELVOVANPhoneticTranscriptionException
    {
        /// <summary>
        /// Generic application lexicon exception
        /// </summary>
        public PELVOVANApplicationLexiconRegisterException(long validationErrors, short error, Guid lexiconGuid, Exception innerException = null)
            : base(string.Format("Registering an application lexicon failed. Errors/Validation was {0}, error {1}, Lexicon-ID {2}", validationErrors, error, lexiconGuid), innerException, true)
        { }
    }
}
