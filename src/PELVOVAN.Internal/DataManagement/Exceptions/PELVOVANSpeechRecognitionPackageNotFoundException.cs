/*
 * Represents a failure to find a speech recognition package, looked up either by language or by
 * package Guid. Only the Guid constructor records the package id. The other constructors leave it
 * at its default value. The id survives serialization: GetObjectData writes it under
 * "SpeechRecognitionPackageID", and the protected constructor reads it back by that same name.
 */
using PELVOVAN.Internal.Common;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANSpeechRecognitionPackageNotFoundException : PELVOVANObjectNotFoundException
    {
        Guid speechRecognitionPackageId;
        /// <summary>
        /// Lookup-by-language case: the language goes into the formatted message and is passed on
        /// to the base, but the package id field is never set.
        /// </summary>
        public PELVOVANSpeechRecognitionPackageNotFoundException(SRLanguage language, bool log = true)
            : base(String.Format(p.ku(1367568449), language.ToString()),
            typeof(SharedClasses.SpeechRecognitionPackage),
            p.ku(1367378896),
            language,
            null,
            log)
        { }
        public PELVOVANSpeechRecognitionPackageNotFoundException(Guid packageId, bool log = true)
            : base(String.Format(p.ku(1367568390), packageId.ToString()),
            typeof(SharedClasses.SpeechRecognitionPackage),
            p.ku(1367568581),
            packageId,
            null,
            log)
        {
            this.SetSpeechRecognitionPackageID(packageId);
        }
        internal PELVOVANSpeechRecognitionPackageNotFoundException(string message)
            : base(message) { }
        [SecurityPermission(SecurityAction.LinkDemand, Flags =
        SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANSpeechRecognitionPackageNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Scanning the entries instead of calling GetValue means a payload without the id
            // entry leaves the field at its default rather than throwing.
            foreach (SerializationEntry entry in info)
                if (entry.Name == "SpeechRecognitionPackageID")
                    this.speechRecognitionPackageId = (Guid)entry.Value;
        }
        public Guid SpeechRecognitionPackageID => speechRecognitionPackageId;
        void SetSpeechRecognitionPackageID(Guid value)
        {
            this.speechRecognitionPackageId = value;
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The name here must match the one the serialization constructor looks for, or the id
            // is lost on a round trip.
            info.AddValue("SpeechRecognitionPackageID", this.speechRecognitionPackageId);
        }
    }
}
