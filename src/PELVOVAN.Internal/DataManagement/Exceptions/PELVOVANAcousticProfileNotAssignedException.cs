/*
 * Carries the logon name, speech recognition language and input device for which no acoustic
 * profile was assigned, both in a formatted message and as read-only properties. The public
 * constructor builds the message from the three values and stores them. The string constructor
 * sets only the message and leaves the three fields at their defaults. GetObjectData and the
 * serialization constructor write and read the same three keys, so a round trip through a
 * formatter restores all of them.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANAcousticProfileNotAssignedException : PELVOVANExceptionBase
    {
        private string logonName;

        private SRLanguage language;

        private InputDeviceType device;

        /// <summary>
        /// Format puts logonName at {0}, language at {1} and device at {2}, so the language is
        /// named first in the text: for logon name alpha the message starts No &lt;language&gt;
        /// acoustic profile assigned to log alpha.
        /// </summary>
        public PELVOVANAcousticProfileNotAssignedException(string logonName, SRLanguage language, InputDeviceType device)
            : base(String.Format("No {1} acoustic profile assigned to log {0} while processing against {2} device", logonName, language, device), null, true)
        {            
            LogonName = logonName;
            Language = language;
            Device = device;
        }

        internal PELVOVANAcousticProfileNotAssignedException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANAcousticProfileNotAssignedException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            // These keys must match the ones written in GetObjectData, because GetValue throws a
            // SerializationException when a key is missing.
            LogonName = (string)info.GetValue("logonName", typeof(string));
            Language = (SRLanguage)info.GetValue("language", typeof(SRLanguage));
            Device = (InputDeviceType)info.GetValue("device", typeof(InputDeviceType));
        }

        public string LogonName
        {
            get { return logonName; }
            private set { logonName = value; }

        }

        public SRLanguage Language
        {
            get { return language; }
            private set { language = value; }
        }

        public InputDeviceType Device
        {
            get { return device; }
            private set { device = value; }
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("logonName", LogonName);
            info.AddValue("language", Language);
            info.AddValue("device", Device);
        }
    }
}
