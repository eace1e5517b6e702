/*
 * Serializable recognition result that adds nothing to PELVOVANRecognitionResult beyond an empty
 * constructor.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    [Serializable]
    internal sealed class EmulateRecognitionResult: PELVOVANRecognitionResult
    {
        public EmulateRecognitionResult()
        {
        }

    }
}
