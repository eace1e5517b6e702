// Stand-in for the exceptions SapiWrapperClr (the C++/CLI speech engine) throws: PELVOVANSapiException
// (an engine call failed, with its error code), the Clr grammar/runtime errors and
// PelvovanEnginePhoneticTranscriptionException.
using System;
using System.Runtime.Serialization;

namespace SapiWrapperClr
{
    [Serializable]
    public class PELVOVANSapiException : Exception
    {
        public PELVOVANSapiException(string message, int errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        protected PELVOVANSapiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ErrorCode = info.GetInt32("ErrorCode");
        }

        public int ErrorCode { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", this.ErrorCode);
        }
    }

    [Serializable]
    public class PELVOVANClrRuntimeException : Exception
    {
        public PELVOVANClrRuntimeException(string message) : base(message) { }

        protected PELVOVANClrRuntimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PELVOVANClrGrammarLoadException : Exception
    {
        public PELVOVANClrGrammarLoadException(string message) : base(message) { }

        protected PELVOVANClrGrammarLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PELVOVANClrGrammarCompileError : Exception
    {
        public PELVOVANClrGrammarCompileError(string message) : base(message) { }

        protected PELVOVANClrGrammarCompileError(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PelvovanEnginePhoneticTranscriptionException : Exception
    {
        public PelvovanEnginePhoneticTranscriptionException(string message) : base(message) { }

        protected PelvovanEnginePhoneticTranscriptionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
