using System;
using PELVOVAN.Exceptions;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Defines a topic package in the Topic Package document store.
    /// Read only class. All modifications must be done to the package in the external system and then the package must installed to the TP document store.
    /// The package name is the unique identifier. 
    /// </summary>
    public sealed class TopicPackage
    {
        /// <summary>
        /// The wrapped internal package. All getters read from it and none write, so the class is
        /// read-only.
        /// </summary>
        private PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage m_topicPackage;

        /// <summary>
        /// Leaves the wrapped package unset. Only instances built by the internal constructor have
        /// a package for the getters to read.
        /// </summary>
        public TopicPackage()
        {
        }


        /// <summary>
        /// Initializes a new instance of the TopicPackage class.
        /// </summary>
        internal TopicPackage(PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage internalTopicPackage)
        {
            // The internal package is stored as given, with no copy made here.
            InitializeFromTopicPackage(internalTopicPackage);
        }

        /// <summary>
        /// Gets the installation date set in Central Repository.
        /// </summary>
        public DateTime InstallationDate
        {
            get { return InternalTopicPackage.InstallationDate; }
        }

        public Guid ProductId
        {
            get { return InternalTopicPackage.ProductId; }
        }
        /// <summary>
        /// Gets the Name of the new package.
        /// </summary>
        public string Name
        {
            get { return InternalTopicPackage.Name; }
        }

        /// <summary>
        /// Gets the Description of the new package.
        /// </summary>
        public string Description
        {
            get { return InternalTopicPackage.Description; }
        }

        /// <summary>
        /// Gets the Language of the new package.
        /// </summary>
        public SpeechRecognitionLanguage Language
        {
            get { return (SpeechRecognitionLanguage)InternalTopicPackage.Language; }
        }

        /// <summary>
        /// Gets the Product ID of the Speech Recognition Package that this Topic Package is linked to.
        /// </summary>
        public Guid SpeechRecognitionPackageProductId
        {
            // Exposes the internal SpeechRecognitionPackageProductionId under the public
            // product-id name. Compare it with SpeechRecognitionPackage.ProductId to find the
            // linked package.
            get { return InternalTopicPackage.SpeechRecognitionPackageProductionId; }
        }

        /// <summary>
        /// Gets the version of the new topic package.
        /// </summary>
        public string Version
        {
            get { return InternalTopicPackage.Version; }
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage InternalTopicPackage
        {
            get { return m_topicPackage; }
        }

        private void InitializeFromTopicPackage(PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage topicPackage)
        {
            m_topicPackage = topicPackage;
        }

        /// <summary>
        /// Compares whether two packages are equal
        /// </summary>
        public bool Equals(TopicPackage other)
        {
            // This overload does not override Object.Equals, and the class does not implement
            // IEquatable. Collection lookups therefore still compare references.
            return InternalTopicPackage.Equals(other.InternalTopicPackage);
        }
    }
}
