/*
 * Reports that a topic package is already installed and carries that package. The public
 * constructor shows it as name/language in the message; the internal one takes a ready message and
 * leaves Topic null. GetObjectData writes the package under "Topic", and the protected constructor
 * reads it back after the base has restored its own state.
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
    class PELVOVANTopicAlreadyInstalledException : PELVOVANExceptionBase
    {
        private TopicPackage _Topic;
        public TopicPackage Topic
        {
            get { return _Topic; }
            set { _Topic = value; }
        }

        /// <summary>
        /// A null topic throws NullReferenceException while the message is built, before Topic is
        /// set.
        /// </summary>
        public PELVOVANTopicAlreadyInstalledException(TopicPackage topic)
            : base(string.Format("Topic {0}/{1} already installed.", topic.Name, topic.Language))
        {
            Topic = topic;
        }

        internal PELVOVANTopicAlreadyInstalledException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANTopicAlreadyInstalledException(SerializationInfo info, StreamingContext context)
               : base(info, context)
        {
            Topic = (TopicPackage)info.GetValue("Topic", typeof(TopicPackage));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Topic", Topic);
        }
    }
}
