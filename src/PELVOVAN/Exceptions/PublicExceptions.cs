using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PELVOVAN.CentralRepository;
using PELVOVAN.Reporting;

namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// The base of all exceptions the public API throws. It does not derive from the internal
    /// exception base: the API converts internal exceptions to these at its boundary
    /// (ObjectConverter.ConvertInternalExceptionToPublic).
    /// </summary>
    [Serializable]
    public class PELVOVANException : Exception
    {
        public PELVOVANException()
        {
        }

        public PELVOVANException(string message)
            : base(message)
        {
        }

        public PELVOVANException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An error inside the SDK that the caller cannot mend.
    /// </summary>
    [Serializable]
    public class PELVOVANInternalErrorException : PELVOVANException
    {
        public PELVOVANInternalErrorException(string message)
            : base(message)
        {
        }

        public PELVOVANInternalErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PELVOVANInternalErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The called method is not allowed now; <see cref="Reason"/> tells why.
    /// </summary>
    [Serializable]
    public partial class PELVOVANNotAllowedException : PELVOVANException
    {
        public PELVOVANNotAllowedException(NotAllowedReasons reason)
            : base(string.Format("A not allowed exception occurred. Reason: {0}", reason))
        {
            Reason = reason;
        }

        public PELVOVANNotAllowedException(string message, NotAllowedReasons reason)
            : base(string.Format("{0}. Reason: {1}", message, reason))
        {
            Reason = reason;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANNotAllowedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Reason = (NotAllowedReasons)info.GetValue("Reason", typeof(NotAllowedReasons));
        }

        public NotAllowedReasons Reason { get; private set; }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Reason", Reason);
        }
    }

    /// <summary>
    /// An argument is not valid; <see cref="Reason"/> tells why.
    /// </summary>
    [Serializable]
    public class PELVOVANInvalidArgumentException : PELVOVANException
    {
        public PELVOVANInvalidArgumentException(string argumentName, InvalidArgumentExceptionReasons reason)
            : this(argumentName, reason, null)
        {
        }

        public PELVOVANInvalidArgumentException(string argumentName, InvalidArgumentExceptionReasons reason, Exception innerException)
            : base(string.Format("Invalid argument: {0}. Reason: {1}", argumentName, reason), innerException)
        {
            ArgumentName = argumentName;
            Reason = reason;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANInvalidArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ArgumentName = (string)info.GetValue("ArgumentName", typeof(string));
            Reason = (InvalidArgumentExceptionReasons)info.GetValue("Reason", typeof(InvalidArgumentExceptionReasons));
        }

        public string ArgumentName { get; private set; }

        public InvalidArgumentExceptionReasons Reason { get; private set; }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ArgumentName", ArgumentName);
            info.AddValue("Reason", Reason);
        }
    }

    /// <summary>
    /// The action is not possible in the current reporting state.
    /// </summary>
    [Serializable]
    public class PELVOVANInvalidStateException : PELVOVANException
    {
        public PELVOVANInvalidStateException(string message)
            : base(message)
        {
        }

        public PELVOVANInvalidStateException(string message, string action, ReportingStates state)
            : base(string.Format("{0} Action: {1}, state: {2}", message, action, state))
        {
            Action = action;
            State = state;
        }

        protected PELVOVANInvalidStateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Action { get; private set; }

        public ReportingStates State { get; private set; }
    }

    /// <summary>
    /// An audio device cannot be used; <see cref="Reason"/> tells why.
    /// </summary>
    [Serializable]
    public class PELVOVANAudioDeviceException : PELVOVANException
    {
        public PELVOVANAudioDeviceException(string message)
            : base(message)
        {
            Reason = AudioDeviceExceptionReasons.Error;
        }

        public PELVOVANAudioDeviceException(AudioDeviceExceptionReasons reason, string name, string description, DeviceTypes deviceType)
            : this(reason, name, description, deviceType, (Exception)null)
        {
        }

        public PELVOVANAudioDeviceException(AudioDeviceExceptionReasons reason, string name, string description, DeviceTypes deviceType, Exception innerException)
            : base(string.Format("Audio device '{0}' ({1}, {2}): {3}", name, description, deviceType, reason), innerException)
        {
            Reason = reason;
            DeviceName = name;
            DeviceDescription = description;
            DeviceType = deviceType;
        }

        public PELVOVANAudioDeviceException(AudioDeviceExceptionReasons reason, string name, string description, DeviceTypes deviceType, string additionalInformation)
            : this(reason, name, description, deviceType, (Exception)null)
        {
            AdditionalInformation = additionalInformation;
        }

        protected PELVOVANAudioDeviceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public AudioDeviceExceptionReasons Reason { get; private set; }

        public string DeviceName { get; internal set; }

        public string DeviceDescription { get; internal set; }

        public DeviceTypes DeviceType { get; internal set; }

        public string AdditionalInformation { get; private set; }
    }

    /// <summary>
    /// The connection to a remote recognizer failed; <see cref="Reason"/> tells why.
    /// </summary>
    [Serializable]
    public class PELVOVANRemoteConnectionException : PELVOVANException
    {
        public PELVOVANRemoteConnectionException(ConnectionFailures reason, string message, Exception innerException)
            : base(message, innerException)
        {
            Reason = reason;
        }

        protected PELVOVANRemoteConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ConnectionFailures Reason { get; private set; }
    }

    /// <summary>
    /// A component the SDK depends on is not installed.
    /// </summary>
    [Serializable]
    public class PELVOVANComponentNotInstalledException : PELVOVANException
    {
        public PELVOVANComponentNotInstalledException(string message, ComponentDependency dependentComponent)
            : base(message)
        {
            DependentComponent = dependentComponent;
        }

        protected PELVOVANComponentNotInstalledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ComponentDependency DependentComponent { get; private set; }
    }

    /// <summary>
    /// A speech recognition resource cannot be used; <see cref="Reason"/> tells why.
    /// </summary>
    [Serializable]
    public class PELVOVANSpeechResourceException : PELVOVANException
    {
        public PELVOVANSpeechResourceException(string resourceName, SpeechResourceExceptionReasons reason, Exception innerException)
            : base(string.Format("Speech Recognition Resource '{0}' is {1} at the data controller.", resourceName, reason), innerException)
        {
            ResourceName = resourceName;
            Reason = reason;
        }

        protected PELVOVANSpeechResourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string ResourceName { get; private set; }

        public SpeechResourceExceptionReasons Reason { get; private set; }
    }

    /// <summary>
    /// The logon of a user failed; <see cref="AuthenticationResult"/> tells why.
    /// </summary>
    [Serializable]
    public class PELVOVANUserLogonException : PELVOVANException
    {
        public PELVOVANUserLogonException(string logonName, AuthenticationResult authenticationResult)
            : base(string.Format("The logon attempt for user {0} was not successful ({1}).", logonName, authenticationResult))
        {
            LogonName = logonName;
            AuthenticationResult = authenticationResult;
        }

        protected PELVOVANUserLogonException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string LogonName { get; private set; }

        public AuthenticationResult AuthenticationResult { get; private set; }
    }

    /// <summary>
    /// An object of that name already exists.
    /// </summary>
    [Serializable]
    public class PELVOVANAlreadyExistsException : PELVOVANException
    {
        public PELVOVANAlreadyExistsException(string message, string objectName)
            : base(message)
        {
            ObjectName = objectName;
        }

        protected PELVOVANAlreadyExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string ObjectName { get; private set; }
    }

    /// <summary>
    /// A stored document or data set has a version the SDK does not support.
    /// </summary>
    [Serializable]
    public class PELVOVANUnsupportedVersionException : PELVOVANException
    {
        public PELVOVANUnsupportedVersionException(string supportedVersion, string actualVersion)
            : base(string.Format("The version {0} is not supported, supported is {1}.", actualVersion, supportedVersion))
        {
            SupportedVersion = supportedVersion;
            ActualVersion = actualVersion;
        }

        protected PELVOVANUnsupportedVersionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string SupportedVersion { get; private set; }

        public string ActualVersion { get; private set; }
    }

    /// <summary>
    /// Given data (audio, document, model) is not in a supported format.
    /// </summary>
    [Serializable]
    public class PELVOVANUnsupportedDataFormatException : PELVOVANException
    {
        public PELVOVANUnsupportedDataFormatException(Exception innerException)
            : base("The data format is not supported.", innerException)
        {
        }

        protected PELVOVANUnsupportedDataFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The UI elements bound to the reporting do not match those the opened document was made with.
    /// </summary>
    [Serializable]
    public class PELVOVANBoundUIElementMismatchException : PELVOVANException
    {
        public PELVOVANBoundUIElementMismatchException(string message)
            : base(message)
        {
        }

        protected PELVOVANBoundUIElementMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The current dictation position in the text control is not valid for the action.
    /// </summary>
    [Serializable]
    public class PELVOVANInvalidDictationPositionException : PELVOVANException
    {
        public PELVOVANInvalidDictationPositionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PELVOVANInvalidDictationPositionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A grammar was made for another language than the current speech recognition language.
    /// </summary>
    [Serializable]
    public class PELVOVANGrammarLanguageMismatchException : PELVOVANException
    {
        public PELVOVANGrammarLanguageMismatchException(string grammarName, SpeechRecognitionLanguage language)
            : base(string.Format("The grammar '{0}' does not match the speech recognition language {1}.", grammarName, language))
        {
            GrammarName = grammarName;
            Language = language;
        }

        protected PELVOVANGrammarLanguageMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string GrammarName { get; private set; }

        public SpeechRecognitionLanguage Language { get; private set; }
    }

    /// <summary>
    /// The microphone has not been calibrated.
    /// </summary>
    [Serializable]
    public class PELVOVANUncalibratedMicrophoneException : PELVOVANException
    {
        public PELVOVANUncalibratedMicrophoneException(string message, MicrophoneCalibrationResult reason)
            : base(message)
        {
            Reason = reason;
        }

        protected PELVOVANUncalibratedMicrophoneException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public MicrophoneCalibrationResult Reason { get; private set; }
    }

    /// <summary>
    /// No user of that name exists.
    /// </summary>
    [Serializable]
    public class PELVOVANUserNotFoundException : PELVOVANException
    {
        public PELVOVANUserNotFoundException(string logonName, Exception innerException)
            : base(string.Format("User '{0}' does not exist.", logonName), innerException)
        {
            LogonName = logonName;
        }

        protected PELVOVANUserNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string LogonName { get; private set; }
    }

    /// <summary>
    /// No reporting group of that name exists.
    /// </summary>
    [Serializable]
    public class PELVOVANReportingGroupNotFoundException : PELVOVANException
    {
        public PELVOVANReportingGroupNotFoundException(string name)
            : base(string.Format("Reporting group '{0}' does not exist.", name))
        {
            ReportingGroupName = name;
        }

        protected PELVOVANReportingGroupNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string ReportingGroupName { get; private set; }
    }

    /// <summary>
    /// No topic package of that name exists.
    /// </summary>
    [Serializable]
    public class PELVOVANTopicPackageNotFoundException : PELVOVANException
    {
        public PELVOVANTopicPackageNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PELVOVANTopicPackageNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The user is not assigned to the reporting group.
    /// </summary>
    [Serializable]
    public class PELVOVANUserIsNotAssignedToReportingGroupException : PELVOVANException
    {
        /// <summary>
        /// The form ObjectConverter uses for the data layer's exception, which does not tell
        /// whether the local cache was synchronized; it is treated as possibly outdated.
        /// </summary>
        public PELVOVANUserIsNotAssignedToReportingGroupException(string userName, string reportingGroupName)
            : this(userName, reportingGroupName, true)
        {
        }

        public PELVOVANUserIsNotAssignedToReportingGroupException(string userName, string reportingGroupName, bool localCacheOutdated)
            : base(string.Format("User '{0}' is not assigned to reporting group '{1}'.", userName, reportingGroupName))
        {
            UserName = userName;
            ReportingGroupName = reportingGroupName;
            LocalCacheOutdated = localCacheOutdated;
        }

        protected PELVOVANUserIsNotAssignedToReportingGroupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string UserName { get; private set; }

        public string ReportingGroupName { get; private set; }

        public bool LocalCacheOutdated { get; private set; }
    }

    /// <summary>
    /// No acoustic profile is assigned to the user for that language and input device.
    /// </summary>
    [Serializable]
    public class PELVOVANAcousticProfileNotAssignedException : PELVOVANException
    {
        public PELVOVANAcousticProfileNotAssignedException(string logonName, SpeechRecognitionLanguage language, InputDevice device)
            : base(string.Format("No {1} acoustic profile assigned to {0} for the {2} device.", logonName, language, device))
        {
            LogonName = logonName;
            Language = language;
            Device = device;
        }

        protected PELVOVANAcousticProfileNotAssignedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string LogonName { get; private set; }

        public SpeechRecognitionLanguage Language { get; private set; }

        public InputDevice Device { get; private set; }
    }

    /// <summary>
    /// An acoustic profile is already assigned to the user for that language and input device.
    /// </summary>
    [Serializable]
    public class PELVOVANAcousticProfileAlreadyAssignedException : PELVOVANException
    {
        public PELVOVANAcousticProfileAlreadyAssignedException(string message)
            : base(message)
        {
        }

        protected PELVOVANAcousticProfileAlreadyAssignedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A property was given a value it cannot take.
    /// </summary>
    [Serializable]
    public class PELVOVANInvalidPropertyValueException : PELVOVANException
    {
        public PELVOVANInvalidPropertyValueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PELVOVANInvalidPropertyValueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The gender of a user cannot be changed once acoustic data exists for the user.
    /// </summary>
    [Serializable]
    public class PELVOVANGenderChangeIsNotPossibleException : PELVOVANException
    {
        public PELVOVANGenderChangeIsNotPossibleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PELVOVANGenderChangeIsNotPossibleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The requested document does not exist.
    /// </summary>
    [Serializable]
    public class PELVOVANDocumentNotFoundException : PELVOVANException
    {
        public PELVOVANDocumentNotFoundException(string message)
            : base(message)
        {
        }

        protected PELVOVANDocumentNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A speech document cannot be used for the action (other document, wrong order, …).
    /// </summary>
    [Serializable]
    public class PELVOVANDocumentIsNotAppropriateException : PELVOVANException
    {
        public PELVOVANDocumentIsNotAppropriateException(Guid documentId, string reason)
            : base(string.Format("The document {0} is not appropriate: {1}", documentId, reason))
        {
            SpeechDocumentId = documentId;
        }

        protected PELVOVANDocumentIsNotAppropriateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Guid SpeechDocumentId { get; private set; }
    }

    /// <summary>
    /// A field of a speech document holds only its corrected text, no formatted text.
    /// </summary>
    [Serializable]
    public class PELVOVANNoFormattedTextInDocument : PELVOVANException
    {
        public PELVOVANNoFormattedTextInDocument(Guid documentId, string message)
            : base(message)
        {
            SpeechDocumentId = documentId;
        }

        protected PELVOVANNoFormattedTextInDocument(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Guid SpeechDocumentId { get; private set; }
    }

    /// <summary>
    /// No workflow item with that id exists.
    /// </summary>
    [Serializable]
    public class PELVOVANWorkflowItemNotFoundException : PELVOVANException
    {
        public PELVOVANWorkflowItemNotFoundException(Guid itemId)
            : base(string.Format("The workflow item {0} does not exist.", itemId))
        {
            ItemId = itemId;
        }

        protected PELVOVANWorkflowItemNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Guid ItemId { get; private set; }
    }

    /// <summary>
    /// No text block of that name exists.
    /// </summary>
    [Serializable]
    public class PELVOVANTextBlockNotFoundException : PELVOVANException
    {
        public PELVOVANTextBlockNotFoundException(string textBlockName)
            : base(string.Format("Text block '{0}' cannot be found.", textBlockName))
        {
            TextBlockName = textBlockName;
        }

        protected PELVOVANTextBlockNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string TextBlockName { get; private set; }
    }
}
