/*
 * Defines the exceptions raised by the reporting layer. Most derive from PELVOVANExceptionBase and
 * are marked [Serializable]. A type that carries extra data keeps it in properties, writes each
 * one in GetObjectData under a string key, and reads the same keys back in its protected
 * constructor that takes SerializationInfo. Messages are built with string.Format from the
 * constructor arguments, so enum reasons show up by their names. The final type derives from
 * Exception directly and only writes its extra field when it is serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.ReportingInternal.Exceptions
{
    /// <summary>
    /// Only wraps a message and an inner exception; it adds no fields and declares no
    /// deserialization constructor of its own.
    /// </summary>
    [Serializable]
    internal class PELVOVANAdaptationContextInitializationException : PELVOVANExceptionBase
    {
        public PELVOVANAdaptationContextInitializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Carries the logon name, the authentication result and a cache flag, and all three survive
    /// serialization.
    /// </summary>
    [Serializable]
    internal class PELVOVANInternalUserLogonException : PELVOVANExceptionBase
    {
        #region Constructors

        /// <summary>
        /// LocalCacheOutdated is always true when this constructor is used. Only the
        /// deserialization constructor can restore a false value.
        /// </summary>
        internal PELVOVANInternalUserLogonException(string logonName, AuthenticationResult authenticationResult)
            : base(string.Format("The logon attempt for user {0} was not successful.", logonName))
        {
            LocalCacheOutdated = true;
            LogonName = logonName;
            AuthenticationResult = authenticationResult;
        }

        #endregion


        /// <summary>
        /// The keys read here must match the ones written in GetObjectData. Renaming either side
        /// breaks deserialization.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANInternalUserLogonException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            LogonName = (string)info.GetValue("LogonName", typeof(string));
            // The stored value is cast back to AuthenticationResult; GetObjectData writes the
            // property itself under this key, so the stored value has that type.
            AuthenticationResult = (AuthenticationResult)info.GetValue("AuthenticationResult", typeof(AuthenticationResult));
            LocalCacheOutdated = (bool)info.GetValue("LocalCacheOutdated", typeof(bool));
        }

        #region Properties

        public string LogonName { get; private set; }

        public AuthenticationResult AuthenticationResult { get; private set; }

        public bool LocalCacheOutdated { get; private set; }
        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call comes first so the data of the base type is written next to the keys
            // added below.
            base.GetObjectData(info, context);

            info.AddValue("LogonName", LogonName);
            info.AddValue("AuthenticationResult", AuthenticationResult);
            info.AddValue("LocalCacheOutdated", LocalCacheOutdated);
        }
    }

    /// <summary>
    /// Public, unlike most types here, so code outside the assembly can catch it and read
    /// ArgumentName and Reason.
    /// </summary>
    [Serializable]
    public class PELVOVANInvalidArgumentException : PELVOVANExceptionBase
    {
        #region Constructors

        /// <summary>
        /// The message embeds the enum name. For example, ("id", OutOfRange) gives "Invalid
        /// idArgument: id.Reason: OutOfRange".
        /// </summary>
        internal PELVOVANInvalidArgumentException(string argumentName, InvalidArgumentExceptionReasons reason)
            : base(string.Format("Invalid idArgument: {0}.Reason: {1}", argumentName, reason))
        {
            ArgumentName = argumentName;
            Reason = reason;
        }

        #endregion


        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANInvalidArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ArgumentName = (string)info.GetValue("ArgumentName", typeof(string));
            // Reason is read back with a cast to the nested enum, and the key must match the one
            // used in GetObjectData.
            Reason = (InvalidArgumentExceptionReasons)info.GetValue("Reason", typeof(InvalidArgumentExceptionReasons));
        }

        #region Properties

        /// <summary>
        /// The setters are internal, so code in this assembly can adjust the name or reason after
        /// construction, while outside callers can only read them.
        /// </summary>
        public string ArgumentName { get; internal set; }

        public InvalidArgumentExceptionReasons Reason { get; internal set; }
        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("ArgumentName", ArgumentName);
            info.AddValue("Reason", Reason);
        }

        /// <summary>
        /// Nested in the exception, so outside code names it
        /// PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons. A value appears by
        /// name in the message and is stored as the enum itself under the Reason key.
        /// </summary>
        public enum InvalidArgumentExceptionReasons
        {
            OutOfRange,
            UnknownObject,
            UnsupportedType,
            NullOrEmpty,
        }
    }

    [Serializable]
    internal class PELVOVANMissingUIElementException : PELVOVANExceptionBase
    {
        /// <summary>
        /// UIElementType and UIElementName are not set by this constructor, so they stay null
        /// unless assigned afterwards.
        /// </summary>
        internal PELVOVANMissingUIElementException()
            : base("AddUIElement has to be used so add any UI elements with adaption contexts. Use RwC2010AddIn to do this for COM Compatibility. ")
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANMissingUIElementException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // If the properties were never assigned, GetObjectData wrote nulls, and both values
            // come back as null here.
            UIElementType = (Type)info.GetValue("UIElementType", typeof(Type));
            UIElementName = (string)info.GetValue("UIElementName", typeof(string));
        }

        #region Properties

        /// <summary>
        /// Internal setters are the only way to fill these after the parameterless constructor.
        /// </summary>
        public Type UIElementType { get; internal set; }

        public string UIElementName { get; internal set; }
        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("UIElementType", UIElementType);
            info.AddValue("UIElementName", UIElementName);
        }
    }

    [Serializable]
    internal class PELVOVANNotAllowedException : PELVOVANExceptionBase
    {
        #region Constructors

        /// <summary>
        /// The reason is stored and also appears in the message.
        /// </summary>
        internal PELVOVANNotAllowedException(NotAllowedReasons reason)
            : base(string.Format("A not allowed exception occurred. Reason: {0}", reason))
        {
            Reason = reason;
        }

        /// <summary>
        /// Puts the caller's message first, so a message "Save failed" gives "Save failed. Reason:
        /// " followed by the enum name.
        /// </summary>
        internal PELVOVANNotAllowedException(string message, NotAllowedReasons reason)
            : base(string.Format("{0}. Reason: {1}", message, reason))
        {
            Reason = reason;
        }

        #endregion


        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANNotAllowedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Reason = (NotAllowedReasons)info.GetValue("Reason", typeof(NotAllowedReasons));
        }

        #region Properties

        /// <summary>
        /// Holds the same value that the constructors formatted into the message, so the two always
        /// agree after construction.
        /// </summary>
        public NotAllowedReasons Reason { get; internal set; }
        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("Reason", Reason);
        }
    }

    [Serializable]
    internal class PELVOVANReportingGroupNotSetException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Takes no arguments; the message is fixed, the inner exception is null, and a third
        /// argument of true goes to the base constructor.
        /// </summary>
        internal PELVOVANReportingGroupNotSetException()
            : base("The reporting group is not set.", null, true)
        {
        }
    }

    /// <summary>
    /// Derives from Exception rather than PELVOVANExceptionBase and is public, so callers outside
    /// the assembly can catch it.
    /// </summary>
    [Serializable]
    public class PELVOVANSpeechDocumentNotValidForReportingAdaptation : Exception, ISerializable
    {
        /// <summary>
        /// The message goes to AdditionalInformation, not to Exception.Message, so Message stays
        /// the framework default. There is no deserialization constructor, so AdditionalInformation
        /// is not restored after a round trip.
        /// </summary>
        public PELVOVANSpeechDocumentNotValidForReportingAdaptation(string message)
        {
            AdditionalInformation = message;
        }

        public string AdditionalInformation { get; set; }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Exception's own data is written first, then AdditionalInformation is added under a
            // key of the same name.
            base.GetObjectData(info, context);

            info.AddValue("AdditionalInformation", AdditionalInformation);
        }
    }
}
