/*
 * Reports a topic package that could not be found by GUID or by name, as a specialization of the
 * general object-not-found exception. Each lookup constructor passes the base the message, the
 * TopicPackage type, the key property's name and value, no inner exception and a cache flag, and
 * stores only its own key here. The other key keeps its default (Guid.Empty or null).
 * GetObjectData writes both keys, so the protected constructor can always read them.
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
    class PELVOVANTopicPackageNotFoundException : PELVOVANObjectNotFoundException
    {
        private Guid _TopicGuid;
        public Guid TopicGuid { get { return _TopicGuid; } }
        private void SetTopicGuid(Guid TopicGuid) { _TopicGuid = TopicGuid; }

        private string _Name;
        public string Name { get { return _Name; } }
        private void SetName(string name) { _Name = name; }

        /// <summary>
        /// localCacheOutdated defaults to true when the caller omits it.
        /// </summary>
        public PELVOVANTopicPackageNotFoundException(Guid TopicGuid, bool localCacheOutdated = true)
            : base("Could not find Topic with ID: " + TopicGuid.ToString(), typeof(TopicPackage), "TopicGuid", TopicGuid, null, localCacheOutdated)
        {
            SetTopicGuid(TopicGuid);
        }

        /// <summary>
        /// With a null name the message ends in "name: ", because string concatenation treats null
        /// as empty.
        /// </summary>
        public PELVOVANTopicPackageNotFoundException(string name, bool localCacheOutdated = true)
            : base("Could not find Topic with name: " + name, typeof(TopicPackage), "Name", name, null, localCacheOutdated)
        {
            SetName(name);
        }

        internal PELVOVANTopicPackageNotFoundException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANTopicPackageNotFoundException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            SetTopicGuid((Guid)info.GetValue("TopicGuid", typeof(Guid)));
            SetName((string)info.GetValue("Name", typeof(string)));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TopicGuid", TopicGuid);
            info.AddValue("Name", Name);
        }
    }
}
