/*
 * Reports that a speech recognition package is already installed and carries that package. The
 * public constructor names the package as name/language/version in the message; the internal one
 * takes a ready message and leaves the package null. GetObjectData writes the package under
 * "SRPackage" and the protected constructor reads it back.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANSpeechRecognitionPackageAlreadyInstalledException : PELVOVANExceptionBase
    {
        private SpeechRecognitionPackage _SRPackage;

        public SpeechRecognitionPackage SRPackage
        {
            get { return _SRPackage; }
            // With this public setter callers can replace the carried package after construction;
            // the message is not rebuilt.
            set { _SRPackage = value; }
        }

        /// <summary>
        /// A null package throws NullReferenceException while the message is formatted.
        /// </summary>
        public PELVOVANSpeechRecognitionPackageAlreadyInstalledException(SpeechRecognitionPackage SRPackage)
            : base(string.Format("Speech Recognition Package {0}/{1}/{2} already installed.", SRPackage.Name, SRPackage.Language, SRPackage.Version))
        {
            this.SRPackage = SRPackage;
        }

        internal PELVOVANSpeechRecognitionPackageAlreadyInstalledException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANSpeechRecognitionPackageAlreadyInstalledException(SerializationInfo info, StreamingContext context)
               : base(info, context)
        {
            this.SRPackage = (SpeechRecognitionPackage)info.GetValue("SRPackage", typeof(SpeechRecognitionPackage));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("SRPackage", SRPackage);
        }
    }
}
