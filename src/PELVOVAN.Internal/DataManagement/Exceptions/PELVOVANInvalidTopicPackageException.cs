/*
 * Reports a rejected topic package and keeps the package for handlers when one is supplied. The
 * package constructors build the message from the package name and language, while the message
 * constructors leave the package null. During serialization the package is written under the key
 * "TopicPackage" and restored from the same key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANInvalidTopicPackageException : PELVOVANExceptionBase
    {
        private TopicPackage topicPackage;
        public TopicPackage TopicPackage { get { return topicPackage; } }

        internal PELVOVANInvalidTopicPackageException(TopicPackage topicPackage) :
            this(topicPackage, null)
        { }

        /// <summary>
        /// Reading Name and Language requires a non-null package. A package named "weather" with
        /// language "de" gives "Invalid package: weather_de".
        /// </summary>
        internal PELVOVANInvalidTopicPackageException(TopicPackage topicPackage, Exception innerException) :
            base(string.Format("Invalid package: {0}_{1}", topicPackage.Name, topicPackage.Language), innerException)
        {
            this.SetTopicPackage(topicPackage);
        }

        internal PELVOVANInvalidTopicPackageException(string message) :
            this(message, null)
        { }

        internal PELVOVANInvalidTopicPackageException(string message, Exception innerException) :
            base(message, innerException)
        { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        internal PELVOVANInvalidTopicPackageException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // This key must match the one written in GetObjectData, or GetValue will not find the
            // entry.
            this.SetTopicPackage((TopicPackage)info.GetValue("TopicPackage", typeof(TopicPackage)));
        }

        private void SetTopicPackage(TopicPackage topicPackage)
        {
            this.topicPackage = topicPackage;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TopicPackage", TopicPackage);
        }
    }
}
