/*
 * Reports that an acoustic model assignment referring to a speech recognition package was found in
 * the data layer, and keeps the package in SRPackage. The message names the package's Name,
 * Language and Version. GetObjectData and the serialization constructor share the SRPackage key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANReferringAcousticModelAssignmentExistsException: PELVOVANExceptionBase
    {
        private SpeechRecognitionPackage srPackage;

        /// <summary>
        /// Exception that references to speech recognition package when an acoustic model assignment referring to it exists
        /// </summary>
        public PELVOVANReferringAcousticModelAssignmentExistsException(SpeechRecognitionPackage srPackage)
            : base(String.Format("An Acoustic model assignment for package with Name: {0}, Language: {1}, Version: {2} was found in the Data Layer", srPackage.Name, srPackage.Language, srPackage.Version), null, true)
        {
            SRPackage = srPackage;
        }

        internal PELVOVANReferringAcousticModelAssignmentExistsException(string message)
            : base(message, null, true)
        {
        }

        #pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANReferringAcousticModelAssignmentExistsException(SerializationInfo info, StreamingContext context)
        #pragma warning restore 628
            : base(info, context)
        {
            SRPackage = (SpeechRecognitionPackage)info.GetValue("SRPackage", typeof(SpeechRecognitionPackage));
        }

        public SpeechRecognitionPackage SRPackage
        {
            get { return srPackage; }
            private set { srPackage = value; }

        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null info throws ArgumentNullException before any value is added and before the
            // base class is called.
            if (info == null) throw new ArgumentNullException("info");

            // This class adds its own value before calling the base. The order does not matter to
            // readers, because SerializationInfo looks values up by key.
            info.AddValue("SRPackage", SRPackage);
            base.GetObjectData(info, context);
        }
    }
}
