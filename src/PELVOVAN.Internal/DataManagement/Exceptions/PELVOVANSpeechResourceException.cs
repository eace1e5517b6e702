/*
 * Reports that a named speech recognition resource cannot be used, giving the reason as a member
 * of the nested enum and saying whether the local cache is outdated. The reason-based constructor
 * puts the enum name into the message and sets all three properties. The message-only constructor
 * leaves them at their defaults (null name, NotInstalled, false). Only code inside the assembly
 * can set Reason and LocalCacheOutdated, while any caller can set ResourceName. GetObjectData
 * writes the three values and the protected constructor restores them.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANSpeechResourceException : PELVOVANExceptionBase
    {
        private string _ResourceName;
        public string ResourceName
        {
            get { return _ResourceName; }
            set { _ResourceName = value; }
        }

        public enum SpeechResourceExceptionReasons
        {
            NotInstalled,
            NotAssigned,
            NotAvailable
        }

        private SpeechResourceExceptionReasons _Reason;
        public SpeechResourceExceptionReasons Reason
        {
            get
            {
                return _Reason;
            }
            internal set
            {
                _Reason = value;
            }

        }

        /// <summary>
        /// Kept on this class and not passed to the base constructor.
        /// </summary>
        private bool _LocalCacheOutdated;
        public bool LocalCacheOutdated
        {
            get
            {
                return _LocalCacheOutdated;
            }
            internal set
            {
                _LocalCacheOutdated = value;
            }
        }

        /// <summary>
        /// reason.ToString() yields the member name, so resource 'X' with NotAssigned gives "Speech
        /// Recognition Resource 'X' is NotAssigned at the data controller."
        /// </summary>
        internal PELVOVANSpeechResourceException(string resourceName, SpeechResourceExceptionReasons reason, bool localCacheOutdated)
            : base(string.Format("Speech Recognition Resource '{0}' is {1} at the data controller.", resourceName, reason.ToString()))
        {
            this.ResourceName = resourceName;
            this.Reason = reason;
            this.LocalCacheOutdated = localCacheOutdated;
        }

        internal PELVOVANSpeechResourceException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANSpeechResourceException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            this.ResourceName = (string)info.GetValue("ResourceName", typeof(string));
            // The enum is stored as its own type, so the cast restores the same member.
            this.Reason = (SpeechResourceExceptionReasons)info.GetValue("Reason", typeof(SpeechResourceExceptionReasons));
            this.LocalCacheOutdated = (bool)info.GetValue("LocalCacheOutdated", typeof(bool));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ResourceName", ResourceName);
            info.AddValue("Reason", Reason);
            info.AddValue("LocalCacheOutdated", LocalCacheOutdated);
        }
    }
}
