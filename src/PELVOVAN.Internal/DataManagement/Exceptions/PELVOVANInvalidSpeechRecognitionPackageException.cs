/*
 * Reports a rejected speech recognition package and can carry the package itself for handlers to
 * inspect. The message-only constructors chain to one that uses a default text when the message is
 * null and leaves the package null. The package constructors instead build the message from the
 * package's name, language and version. During serialization the package is stored under the key
 * "SRPackage" by GetObjectData and read back from that key by the serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANInvalidSpeechRecognitionPackageException : PELVOVANExceptionBase
    {
        private SpeechRecognitionPackage sRPackage;
        public SpeechRecognitionPackage SRPackage { get { return sRPackage; } }

        internal PELVOVANInvalidSpeechRecognitionPackageException() : 
            this("Invalid SR package")
        { }

        internal PELVOVANInvalidSpeechRecognitionPackageException(string message): 
            this(message, null)
        { }

        internal PELVOVANInvalidSpeechRecognitionPackageException(string message, Exception innerException) :
            base((message != null) ? message : "Invalid SR package", innerException)
        {
            this.SetSRPackage(null);
        }

        internal PELVOVANInvalidSpeechRecognitionPackageException(SpeechRecognitionPackage sRPackage) :
            this(sRPackage, null)
        { }

        /// <summary>
        /// The package must not be null, because its Name, Language and Version are read to build
        /// the message. For example, name "cmd", language "en" and version 3 give "Invalid package:
        /// sr_cmd_en_(ver_3)".
        /// </summary>
        internal PELVOVANInvalidSpeechRecognitionPackageException(SpeechRecognitionPackage sRPackage, Exception innerException) :
            base(string.Format("Invalid package: sr_{0}_{1}_(ver_{2})", sRPackage.Name, sRPackage.Language, sRPackage.Version), innerException)
        {
            this.SetSRPackage(sRPackage);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        internal PELVOVANInvalidSpeechRecognitionPackageException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            this.SetSRPackage((SpeechRecognitionPackage)info.GetValue("SRPackage", typeof(SpeechRecognitionPackage)));
        }

        private void SetSRPackage(SpeechRecognitionPackage sRPackage)
        {
            this.sRPackage = sRPackage;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("SRPackage", SRPackage);
        }
    }
}
