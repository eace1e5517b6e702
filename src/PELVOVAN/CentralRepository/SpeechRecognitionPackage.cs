using System;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Defines a Speech Recognition package in the SR document store.
    /// Read only class. All modifications must be done to the SR package in the external system and then the package must installed to the SR document store.
    /// The package name is the unique identifier. 
    /// </summary>
    public sealed class SpeechRecognitionPackage
    {
        /// <summary>
        /// The wrapped internal package. Every public property reads straight from it, and the
        /// class exposes no setters, so it is read-only.
        /// </summary>
        private PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage m_speechRecognitionPackage;


        /// <summary>
        /// Initializes a new instance of the SpeechRecognitionPackage class.
        /// </summary>
        internal SpeechRecognitionPackage(PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage internalSpeechRecognitionPackage)
        {
            // The argument is stored as given. Instances are built only by the administration code
            // from packages the store returns.
            InitializeFromSpeechRecognitionPackage(internalSpeechRecognitionPackage);
        }

        /// <summary>
        /// Gets the installation date set in Central Repository.
        /// </summary>
        public DateTime InstallationDate
        {
            get { return InternalSpeechRecognitionPackage.InstallationDate; }
        }

        /// <summary>
        /// The product id is the key that UninstallSpeechRecognitionPackage takes, while
        /// QuerySpeechRecognitionPackage looks packages up by name.
        /// </summary>
        public System.Guid ProductId
        {
            get { return InternalSpeechRecognitionPackage.ProductId; }
        }

        /// <summary>
        /// Gets the unique identifier of the SR package in the PELVOVAN system.
        /// </summary>
        public string Name
        {
            get { return InternalSpeechRecognitionPackage.Name; }
        }

        /// <summary>
        /// Gets the Description of the SR package.
        /// </summary>
        public string Description
        {
            get { return InternalSpeechRecognitionPackage.Description; }
        }

        /// <summary>
        /// Gets the Language of the new package.
        /// </summary>
        public SpeechRecognitionLanguage Language
        {
            get { return (SpeechRecognitionLanguage)InternalSpeechRecognitionPackage.Language; }
        }
        
        /// <summary>
        /// Gets the version of the new SR package.
        /// </summary>
        public string Version
        {
            get { return InternalSpeechRecognitionPackage.Version; }
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage InternalSpeechRecognitionPackage
        {
            get { return m_speechRecognitionPackage; }
        }

        private void InitializeFromSpeechRecognitionPackage(PELVOVAN.Internal.DataManagement.SharedClasses.SpeechRecognitionPackage speechRecognitionPackage)
        {
            m_speechRecognitionPackage = speechRecognitionPackage;
        }

        /// <summary>
        /// Compares whether two packages are equal
        /// </summary>
        public bool Equals(SpeechRecognitionPackage other)
        {
            // This overload does not override Object.Equals, and the class does not implement
            // IEquatable. Collection lookups such as List.Contains therefore still compare
            // references.
            return InternalSpeechRecognitionPackage.Equals(other.InternalSpeechRecognitionPackage);
        }
    }
}
