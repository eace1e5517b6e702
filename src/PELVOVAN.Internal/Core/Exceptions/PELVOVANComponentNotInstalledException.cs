/*
 * Exception reporting a missing required component. It carries the dependent component, a
 * free-text AdditionalInformation and the ExceptionWasThrownOnce flag. All three are written to
 * serialization data in GetObjectData and read back by the protected constructor under the same
 * keys. ToString builds its own text from the component and the extra information instead of using
 * the base message.
 */
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANComponentNotInstalledException : PELVOVANExceptionBase
    {
        private ComponentDependency dependentComponent;
        private string additionalInformation;
        /// <summary>
        /// Only set and serialized in this class; callers decide what the flag means when they
        /// catch the exception.
        /// </summary>
        private bool exceptionWasThrownOnce;

        public PELVOVANComponentNotInstalledException(string message, ComponentDependency dependentComponent)
            : base(message)
        {
            // The message is kept as AdditionalInformation as well, so ToString shows it.
            this.AdditionalInformation = message;
            this.DependentComponent = dependentComponent;
            this.ExceptionWasThrownOnce = false;
        }

        /// <summary>
        /// With only a message, DependentComponent keeps its default value and
        /// AdditionalInformation stays null, so ToString prints an empty tail after the component.
        /// </summary>
        internal PELVOVANComponentNotInstalledException(string message)
            : base(message) { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANComponentNotInstalledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keys must match those written in GetObjectData.
            this.DependentComponent = (ComponentDependency)info.GetValue("DependentComponent", typeof(ComponentDependency));
            this.AdditionalInformation = (string)info.GetValue("AdditionalInformation", typeof(string));
            this.ExceptionWasThrownOnce = (bool)info.GetValue("ExceptionWasThrownOnce", typeof(bool));
        }

        public ComponentDependency DependentComponent
        {
            get { return this.dependentComponent; }
            set { this.dependentComponent = value; }
        }

        public string AdditionalInformation
        {
            get { return this.additionalInformation; }
            set { this.additionalInformation = value; }
        }

        /// <summary>
        /// Set if the exception was thrown once and the current thread knows that it can only be detected once throwing it on the main thread.
        /// This property exists for better user experience: not to confuse the user with multiple exception messages.
        /// </summary>
        public bool ExceptionWasThrownOnce
        {
            get
            {
                return exceptionWasThrownOnce;
            }
            set
            {
                exceptionWasThrownOnce = value;
            }
        }

        public override string ToString()
        {
            // Replaces the default exception text, so the base message, type name and stack trace
            // are not part of this string.
            return string.Format("One or more required PELVOVAN component is missing. Dependent component=({0}), {1}",
                DependentComponent, AdditionalInformation);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DependentComponent", this.DependentComponent);
            info.AddValue("AdditionalInformation", this.AdditionalInformation);
            // Written last. The deserializing constructor reads each key by name, so the order of
            // these calls does not matter.
            info.AddValue("ExceptionWasThrownOnce", ExceptionWasThrownOnce);
        }
    }
}
