/*
 * Reports that a speech recognition package is still referenced by topic packages, and carries
 * that package with the exception, also across serialization. The public constructor builds the
 * message from the package's name, language and version, then stores the package. The internal
 * constructor takes a ready message and leaves the package null. GetObjectData writes the package
 * under the key "SRPackage", which the protected constructor reads back, so both must use the same
 * key.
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
    class PELVOVANReferringTopicPackageExistsExceptions : PELVOVANExceptionBase
    {
        private SpeechRecognitionPackage _SRPackage;

        public SpeechRecognitionPackage SRPackage
        {
            get { return _SRPackage; }
        }

        /// <summary>
        /// A null package throws NullReferenceException while the base message is formatted, before
        /// the field is ever set.
        /// </summary>
        public PELVOVANReferringTopicPackageExistsExceptions(SpeechRecognitionPackage SRPackage)
            : base(string.Format("Speech Recognition Package {0}/{1}/{2} is referenced by topic packages.", SRPackage.Name, SRPackage.Language, SRPackage.Version))
        {
            _SRPackage = SRPackage;
        }

        internal PELVOVANReferringTopicPackageExistsExceptions(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANReferringTopicPackageExistsExceptions(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            _SRPackage = (SpeechRecognitionPackage)info.GetValue("SRPackage", typeof(SpeechRecognitionPackage));
        }

        void SetSRTopicPackage(SpeechRecognitionPackage SRPackage)
        {
            _SRPackage = SRPackage;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Checked before anything is added, so a null info fails with a named argument.
            if (info == null) { throw new ArgumentNullException("info"); }
            info.AddValue("SRPackage", SRPackage);
            base.GetObjectData(info, context);
        }

    }
}
