/*
 * Reports that a reporting group referring to a topic package was found in the data layer, and
 * keeps the topic in Topic. The message names the topic's Name and Language, and the topic
 * round-trips through serialization under the Topic key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANReferringReportingGroupExistsException : PELVOVANExceptionBase
    {
        private TopicPackage topic;

        /// <summary>
        /// Exception that references to topic when a reporting groups referring to it exists
        /// </summary>
        public PELVOVANReferringReportingGroupExistsException(TopicPackage topic)
            : base(String.Format("A reporting group for a topic with Name: {0}, Language: {1} was found in the Data Layer", topic.Name,topic.Language), null, true)
        {
            Topic = topic;
        }

        internal PELVOVANReferringReportingGroupExistsException(string message)
            : base(message, null, true)
        {
        }

        #pragma warning disable 628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANReferringReportingGroupExistsException(SerializationInfo info, StreamingContext context)
        #pragma warning restore 628
            : base(info, context)
        {
            Topic = (TopicPackage)info.GetValue("Topic", typeof(TopicPackage));
        }

        public TopicPackage Topic
        {
            get { return topic; }
            private set { topic = value; }

        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Rejects a null info with ArgumentNullException before Topic is written or the base
            // is called.
            if (info == null) throw new ArgumentNullException("info");

            info.AddValue("Topic", Topic);
            base.GetObjectData(info, context);
        }
    }
}
