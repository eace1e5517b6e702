using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.Core.Interfaces;


namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Binary-serializable record of one edit or recognition session. Equality compares field by
    /// field, including list order, but GetHashCode is not overridden, so instances are not meant
    /// to be used as hash keys.
    /// </summary>
    [Serializable]
    internal sealed class SpeechDocumentEditInfo : IEquatable<SpeechDocumentEditInfo>
    {
        private const string NotSetNotAvailableNull = "n/a";

        /// <summary>
        /// Every string field starts as empty rather than null, because Equals calls .Equals on
        /// these strings without a null check. A record with a null string throws when it is
        /// compared.
        /// </summary>
        public SpeechDocumentEditInfo()
        {
            // The zipped logs stay null until a caller attaches them. Equals ignores them.
            ApplicationLog = null;
            ApplicationDebugLog = null;

            this.EditReason = SpeechDocumentEditReason.Unspecified;

            this.WaveFilePath = string.Empty;
            this.AudioFormat = string.Empty;

            // DateTime.MinValue means the time was never set. Two unset records therefore still
            // compare equal on dates.
            this.StartDate = DateTime.MinValue;
            this.EndDate = DateTime.MinValue;
            this.AuthorName = string.Empty;
            this.AuthorGender = UserGender.NotSet;
            // Both ids start as the shared "not initialized" Guid instead of Guid.Empty. Code that
            // checks whether an id is set should compare against that value.
            this.AuthorId = InstalledObjectWithIntAndExtraGuid.NotInitializedGuidValue;
            this.RecognizerName = string.Empty;
            this.TopicName = string.Empty;
            this.TopicVersion = string.Empty;
            this.SRPackageVersion = string.Empty;
            this.ReportingGroupName = string.Empty;
            this.ReportingGroupId = InstalledObjectWithIntAndExtraGuid.NotInitializedGuidValue;

            this.Language = SRLanguage.NotSpecified;
            this.AudioInputDeviceType = InputDeviceType.NotSpecified;
            // A value of -1 means the metric is not available. Consumers must test for a negative
            // value before doing arithmetic, for example before dividing EditDistance by a length.
            this.AudioLength = -1;
            this.CorrectedTextLength = -1;
            this.RecognizedTextLength = -1;
            this.EditDistance = -1;
            this.EditRate = -1;
            this.TextChanged = TextTypes.None;
            this.AudioChanged = false;

            this.ModuleName = string.Empty;
            this.FullyQualifiedPath = string.Empty;
            this.MachineName = string.Empty;
            this.WTSClientName = string.Empty;
            this.UserDomainName = string.Empty;
            this.MachineSecurityIdentifier = string.Empty;
            this.OperatingSystemVersion = string.Empty;
            this.WTSClientOperatingSystemVersion = string.Empty;
            this.ClrVersion = string.Empty;
            // Null means no interference data was collected, which is different from an empty
            // queue. Equals treats null and empty as unequal.
            this.InterferenceEventsCount = null;
            this.FalseRecognitionEventsCount = -1;
            this.PelvovanVersion = string.Empty;
            this.ActiveSessionVolume = -1;
            this.ActiveSessionSNR = -1;
            this.ActiveRecordingDeviceName = string.Empty;
            this.ActivePlaybackDeviceName = string.Empty;
            this.RecordingAudioEndpointVolumeInfo = string.Empty;
            this.PlaybackAudioEndpointVolumeInfo = string.Empty;


            // The v6 edit-control info stays null by default and is not part of Equals.
            this.EditControlInfo = null;

            this.TotalCorrectedTextLength = -1;
            this.UnhandledUnknownWordCount = -1;
            this.AdaptedUnknownWordCount = -1;
            this.MaterialUsedForAdaptation = -1;
            this.AcousticAdaptationMaterialSeconds = -1;
            // UnknownWords and RegisteredAudioRecorderEvents stay null and are never compared, so
            // records that differ only in these lists still compare equal.
            this.UnknownWords = null;
            this.UnknownWordsFoundInSD = -1;
            this.RegisteredAudioRecorderEvents = null;
        }

        /// <summary>
        /// Recognition session result edit reason
        /// </summary>
        public SpeechDocumentEditReason EditReason { get; set; }

        /// <summary>
        /// File path to the WAV file associated with this session
        /// </summary>
        public string WaveFilePath { get; set; }

        /// <summary>
        /// Session start time
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Session end time
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The user name
        /// </summary>
        public string AuthorName { get; set; }

        /// <summary>
        /// The user ID
        /// </summary>
        public Guid AuthorId { get; set; }

        /// <summary>
        /// User gender
        /// </summary>
        public UserGender AuthorGender { get; set; }

        /// <summary>
        /// Recognizer name in the dictation document
        /// </summary>
        public string RecognizerName { get; set; }

        /// <summary>
        /// Topic name in the dictation document
        /// </summary>
        public string TopicName { get; set; }

        /// <summary>
        /// Topic version in the dictation document
        /// </summary>
        public string TopicVersion { get; set; }

        /// <summary>
        /// SR package version in the dictation document
        /// </summary>
        public string SRPackageVersion { get; set; }

        /// <summary>
        /// Reporting group name
        /// </summary>
        public string ReportingGroupName { get; set; }

        /// <summary>
        /// Reporting group id
        /// </summary>
        public Guid ReportingGroupId { get; set; }
        
        /// <summary>
        /// Material used for adaptation in seconds
        /// </summary>
        public int MaterialUsedForAdaptation { get; set; }

        /// <summary>
        /// List of unknown words
        /// </summary>
        public List<UnknownWordInfoForSpeechDocumentEditInfo> UnknownWords { get; set; }

        /// <summary>
        /// List of recorded audio events
        /// </summary>
        public List<AudioRecorderEventDisplay> RegisteredAudioRecorderEvents { get; set; }

        /// <summary>
        /// The number of words adapted from those unknown word for helping acoustic model adaptation
        /// </summary>
        public int AdaptedUnknownWordCount { get; set; }

        /// <summary>
        /// Amount of audio used to perform an acoustic adaptation in this session (seconds)
        /// </summary>
        public long AcousticAdaptationMaterialSeconds { get; set; }

        /// <summary>
        /// Amount of audio used to perform an acoustic adaptation in this session (seconds) - alias
        /// </summary>
        public int ActiveSessionAcousticModelAdaptedAmountSeconds
        {
            // Narrowing cast from long to int. An amount above int.MaxValue seconds wraps, because
            // the project default is unchecked arithmetic.
            get { return (int)this.AcousticAdaptationMaterialSeconds; }
            set { this.AcousticAdaptationMaterialSeconds = value; }
        }

        /// <summary>
        /// Language used for this session.
        /// </summary>
        public SRLanguage Language { get; set; }

        /// <summary>
        /// Input device type used for this session.
        /// E.g., whether this session used a microphone, a phone, etc.
        /// </summary>
        public InputDeviceType AudioInputDeviceType { get; set; }

        /// <summary>
        /// Names of the grammars used in this session.
        /// </summary>
        public List<string> Grammars { get; set; }

        /// <summary>
        /// Identifiers of the text blocks used in this session.
        /// </summary>
        public List<Guid> UsedTextBlocks { get; set; }

        /// <summary>
        /// Corrected text length (in characters).
        /// </summary>
        public int CorrectedTextLength { get; set; }

        /// <summary>
        /// Length of the audio (in milliseconds).
        /// </summary>
        public long AudioLength { get; set; }

        /// <summary>
        /// Recognized text length (in characters).
        /// </summary>
        public int RecognizedTextLength { get; set; }

        /// <summary>
        /// Edit distance between the corrected and recognized text.
        /// </summary>
        public int EditDistance { get; set; }

        /// <summary>
        /// Edit rate between the corrected and recognized text.
        /// </summary>
        public double EditRate { get; set; }

        /// <summary>
        /// Text type that has been modified during this edit.
        /// </summary>
        public TextTypes TextChanged { get; set; }

        /// <summary>
        /// Whether the audio has been modified during this edit.
        /// </summary>
        public Boolean AudioChanged { get; set; }

        /// <summary>
        /// Name of the client module generating this session result.
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Fully qualified path of the client module generating this session result.
        /// </summary>
        public string FullyQualifiedPath { get; set; }

        /// <summary>
        /// Name of the local machine
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Name of the remote client machine if available
        /// </summary>
        public string WTSClientName { get; set; }

        /// <summary>
        /// Unique local machine identifier
        /// </summary>
        public string MachineSecurityIdentifier { get; set; }

        /// <summary>
        /// Name of the domain
        /// </summary>
        public string UserDomainName { get; set; }

        /// <summary>
        /// Operating system version of the local machine
        /// </summary>
        public string OperatingSystemVersion { get; set; }

        /// <summary>
        /// Operating system version of the remote client machine
        /// </summary>
        public string WTSClientOperatingSystemVersion { get; set; }

        /// <summary>
        /// Managed runtime version
        /// </summary>
        public string ClrVersion { get; set; }

        /// <summary>
        /// PELVOVAN version
        /// </summary>
        public string PelvovanVersion { get; set; }

        /// <summary>
        /// Number of interference events in a session
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
#pragma warning disable CS0618
        [System.Web.Script.Serialization.ScriptIgnore]
#pragma warning restore CS0618
        public Queue<SpeechInterferenceType> InterferenceEventsCount { get; set; }

        /// <summary>
        /// InterferenceEventsCount property view. Used for the binary serialization.
        /// </summary>
        public SpeechInterferenceType[] InterferenceEvents
        {
            // XML and script serializers skip the queue itself and see this array instead. The
            // array is a snapshot, so changing it does not change the queue.
            get
            { return InterferenceEventsCount == null ? null : InterferenceEventsCount.ToArray(); }
            // Assigning replaces the whole queue with a new one in array order. A null array gives
            // a null queue, not an empty one.
            set
            { InterferenceEventsCount = value == null ? null : new Queue<SpeechInterferenceType>(value); }
        }

        /// <summary>
        /// Over-dictation intervals
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
#pragma warning disable CS0618
        [System.Web.Script.Serialization.ScriptIgnore]
#pragma warning restore CS0618
        public List<OverDictation> OverDictationList { get; set; }

        /// <summary>
        /// OverDictationList property view. Used for the binary serialization.
        /// </summary>
        public OverDictation[] OverDictations
        {
            // The list is exposed as an array for serializers. Null passes through as null in both
            // directions.
            get { return OverDictationList == null ? null : OverDictationList.ToArray(); }
            set { OverDictationList = value == null ? null : new List<OverDictation>(value); }
        }

        /// <summary>
        /// Overlapping result audio event timestamps
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
#pragma warning disable CS0618
        [System.Web.Script.Serialization.ScriptIgnore]
#pragma warning restore CS0618
        public List<string> OverlappingResultAudioIncidents { get; set; }

        /// <summary>
        /// OverlappingResultAudioIncidents property view. Used for the binary serialization.
        /// </summary>
        public string[] OverlappingResultAudioArray
        {
            // The list is exposed as an array for serializers. Setting builds a new list, so the
            // caller's array is not shared.
            get { return OverlappingResultAudioIncidents == null ? null : OverlappingResultAudioIncidents.ToArray(); }
            set { OverlappingResultAudioIncidents = value == null ? null : new List<string>(value); }
        }

        /// <summary>
        /// Number of false recognition events in a session
        /// </summary>
        public int FalseRecognitionEventsCount { get; set; }

        /// <summary>
        /// Speech input volume value of the active session
        /// </summary>
        public int ActiveSessionVolume { get; set; }

        /// <summary>
        /// Signal to noise ratio of the active session
        /// </summary>
        public int ActiveSessionSNR { get; set; }

        /// <summary>
        /// Recording device friendly name
        /// </summary>
        public string ActiveRecordingDeviceName { get; set; }

        /// <summary>
        /// Playback device friendly name
        /// </summary>
        public string ActivePlaybackDeviceName { get; set; }

        /// <summary>
        /// Sheet audio format
        /// </summary>
        public string AudioFormat { get; set; }

        /// <summary>
        /// Corrected text length across all blocks. Total length of the sheet (in characters).
        /// </summary>
        public int TotalCorrectedTextLength { get; set; }

        /// <summary>
        /// Zipped application log
        /// </summary>
        public byte[] ApplicationLog { get; set; }

        /// <summary>
        /// Zipped application debug log
        /// </summary>
        public byte[] ApplicationDebugLog { get; set; }

        /// <summary>
        /// Missed unknown word count because of problems submitting the session or other specifics.
        /// </summary>
        public int UnhandledUnknownWordCount { get; set; }

        /// <summary>
        /// UnknownWordsFoundInSD property view
        /// </summary>
        public int UnknownWordCount
        {
            // This is an alias of UnknownWordsFoundInSD, so both names read and write the same
            // field.
            get { return UnknownWordsFoundInSD; }
            set { UnknownWordsFoundInSD = value; }
        }

        /// <summary>
        /// Number of unknown words found in SD
        /// </summary>
        private int UnknownWordsFoundInSDField;

        /// <summary>
        /// Number of unknown words found in SD
        /// </summary>
        public int UnknownWordsFoundInSD
        {
            // Reads and writes go through private helpers. Both return or store the value
            // unchanged.
            get { return GetUnknownWordsCount(); }
            set { SetUnknownWordsCount(value); }
        }

        #region Speech document v6

        /// <summary>
        /// Recording audio endpoint volume information
        /// </summary>
        public string RecordingAudioEndpointVolumeInfo { get; set; }

        /// <summary>
        /// Playback audio endpoint volume information
        /// </summary>
        public string PlaybackAudioEndpointVolumeInfo { get; set; }

        /// <summary>
        /// Edit control information
        /// </summary>
        public DocumentInfo EditControlInfo { get; set; }
        #endregion Speech document v6

        /// <summary>
        /// Returns true only if this edit record represents a recognition session or a training session.
        /// </summary>
        /// <returns></returns>
        public bool IsRecognitionOrTrainingSession()
        {
            // Other edit reasons, such as manual edits or Unspecified, return false.
            return ((this.EditReason == SpeechDocumentEditReason.FrontEndRecognition)
                || (this.EditReason == SpeechDocumentEditReason.DeferredRecognition)
                || (this.EditReason == SpeechDocumentEditReason.FrontendRemote)
                || (this.EditReason == SpeechDocumentEditReason.Training));
        }

        /// <summary>
        /// Temporary shim to set values directly. Eventually this should be redone, and the properties should be all directly set.
        /// </summary>
        /// <param name="flexApplication">flex application</param>
        /// <param name="propertyName">name of the property to set</param>
        /// <param name="value">the value to set</param>
        public void TmpShimSetPropertyValue(int flexApplication, string propertyName, object value)
        {
            // Only application id 220 is handled. For any other id the call does nothing and
            // reports no error.
            if (flexApplication == 220)
            {
                // Keys match ordinal-like and case-sensitively under the invariant culture. An
                // unknown key is ignored without an error.
                if (string.Compare(propertyName, RdkConstants.PropertyNames.StartDate, StringComparison.InvariantCulture) == 0)
                {
                    // Each branch unboxes with a direct cast. A value of the wrong boxed type
                    // throws InvalidCastException, and a null value throws for value types.
                    StartDate = (DateTime)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.EndDate, StringComparison.InvariantCulture) == 0)
                {
                    EndDate = (DateTime)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.UserName, StringComparison.InvariantCulture) == 0)
                {
                    AuthorName = (string)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.RecognizerName, StringComparison.InvariantCulture) == 0)
                {
                    RecognizerName = (string)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.TopicName, StringComparison.InvariantCulture) == 0)
                {
                    TopicName = (string)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.ReportingGrpName, StringComparison.InvariantCulture) == 0)
                {
                    ReportingGroupName = (string)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.ReportingGrpId, StringComparison.InvariantCulture) == 0)
                {
                    ReportingGroupId = (Guid)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.AudioLanguage, StringComparison.InvariantCulture) == 0)
                {
                    Language = (SRLanguage)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.AudioInputType, StringComparison.InvariantCulture) == 0)
                {
                    AudioInputDeviceType = (InputDeviceType)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.GrammarNames, StringComparison.InvariantCulture) == 0)
                {
                    // The list reference is stored as given, not copied, so later changes by the
                    // caller show up here.
                    Grammars = (List<string>)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.TopicTextBlockIds, StringComparison.InvariantCulture) == 0)
                {
                    UsedTextBlocks = (List<Guid>)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.AudioLength, StringComparison.InvariantCulture) == 0)
                {
                    // The value must be a boxed int, even though AudioLength is a long. A boxed
                    // long throws InvalidCastException.
                    AudioLength = (int)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.TextLength, StringComparison.InvariantCulture) == 0)
                {
                    CorrectedTextLength = (int)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.SessionEditReason, StringComparison.InvariantCulture) == 0)
                {
                    EditReason = (SpeechDocumentEditReason)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.SessionInterferenceEvents, StringComparison.InvariantCulture) == 0)
                {
                    // The queue is stored by reference, and the InterferenceEvents view reflects
                    // it.
                    InterferenceEventsCount = (Queue<SpeechInterferenceType>)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.FalseRecognitionEventsCountDMName, StringComparison.InvariantCulture) == 0)
                {
                    FalseRecognitionEventsCount = (int)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.ActiveSessionVolumeDMName, StringComparison.InvariantCulture) == 0)
                {
                    ActiveSessionVolume = (int)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.ActiveSessionSNRDMName, StringComparison.InvariantCulture) == 0)
                {
                    ActiveSessionSNR = (int)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.ActiveSessionAcousticModelAdaptedAmountInSeconds, StringComparison.InvariantCulture) == 0)
                {
                    // The value passes through the int alias and ends up in
                    // AcousticAdaptationMaterialSeconds.
                    ActiveSessionAcousticModelAdaptedAmountSeconds = (int)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.ActiveRecordingDeviceNameDMName, StringComparison.InvariantCulture) == 0)
                {
                    ActiveRecordingDeviceName = (string)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.ActivePlaybackDeviceNameDMName, StringComparison.InvariantCulture) == 0)
                {
                    ActivePlaybackDeviceName = (string)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.RecordingAudioEndpointVolumeInfoDMName, StringComparison.InvariantCulture) == 0)
                {
                    this.RecordingAudioEndpointVolumeInfo = (string)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.PlaybackAudioEndpointVolumeInfoDMName, StringComparison.InvariantCulture) == 0)
                {
                    this.PlaybackAudioEndpointVolumeInfo = (string)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.MissedUnknownWordCount, StringComparison.InvariantCulture) == 0)
                {
                    this.UnhandledUnknownWordCount = (int)value;
                }
                else if (string.Compare(propertyName, iFlexMetrics.UnknownWordCountDMName, StringComparison.InvariantCulture) == 0)
                {
                    // Two different keys both set the same unknown-word count.
                    UnknownWordsFoundInSD = (int)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.UnknownWords, StringComparison.InvariantCulture) == 0)
                {
                    // The UnknownWords key sets the count, not the UnknownWords list, so the value
                    // must be an int.
                    UnknownWordsFoundInSD = (int)value;
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.AuthorGender, StringComparison.InvariantCulture) == 0)
                {
                    // Gender arrives as the enum member name in a string and is parsed
                    // case-sensitively. An unknown name throws ArgumentException.
                    AuthorGender = (UserGender)Enum.Parse(typeof(UserGender), (string)value);
                }
                else if (string.Compare(propertyName, RdkConstants.PropertyNames.EditDistance, StringComparison.InvariantCulture) == 0)
                {
                    EditDistance = (int)value;
                }
            }
        }

        /// <summary>
        /// Customized comparison.
        /// </summary>
        /// <param name="other">Comparison target.</param>
        /// <returns></returns>
        public bool Equals(SpeechDocumentEditInfo other)
        {
            // other is dereferenced without a null check, so Equals(null) throws. Several fields
            // are left out of the comparison, including TopicVersion, SRPackageVersion,
            // WaveFilePath, TextChanged, AudioChanged, the WTS client OS version, the playback
            // device name and the v6 edit control. Records that differ only in those fields
            // compare equal.
            if (this.EditReason == other.EditReason
                && this.StartDate.Equals(other.StartDate)
                && this.EndDate.Equals(other.EndDate)
                && this.AuthorName.Equals(other.AuthorName)
                && this.AuthorId == other.AuthorId
                && this.AuthorGender == other.AuthorGender
                && this.RecognizerName.Equals(other.RecognizerName)
                && this.TopicName.Equals(other.TopicName)
                && this.ReportingGroupName.Equals(other.ReportingGroupName)
                && this.ReportingGroupId == other.ReportingGroupId
                && this.Language == other.Language
                && this.AudioInputDeviceType == other.AudioInputDeviceType
                && this.CorrectedTextLength == other.CorrectedTextLength
                && this.AudioLength == other.AudioLength
                && this.RecognizedTextLength == other.RecognizedTextLength
                && this.EditDistance == other.EditDistance
                && this.EditRate == other.EditRate
                && this.ModuleName.Equals(other.ModuleName)
                && this.FullyQualifiedPath.Equals(other.FullyQualifiedPath)
                && this.MachineName.Equals(other.MachineName)
                && this.WTSClientName.Equals(other.WTSClientName)
                && this.MachineSecurityIdentifier.Equals(other.MachineSecurityIdentifier)
                && this.UserDomainName.Equals(other.UserDomainName)
                && this.OperatingSystemVersion.Equals(other.OperatingSystemVersion)
                && this.ClrVersion.Equals(other.ClrVersion)
                && this.PelvovanVersion.Equals(other.PelvovanVersion)
                && this.FalseRecognitionEventsCount == other.FalseRecognitionEventsCount
                && this.ActiveSessionVolume==other.ActiveSessionVolume
                && this.ActiveSessionSNR==other.ActiveSessionSNR
                && this.ActiveRecordingDeviceName.Equals(other.ActiveRecordingDeviceName)
                && this.AudioFormat.Equals(other.AudioFormat)
                && this.TotalCorrectedTextLength == other.TotalCorrectedTextLength
                && this.UnknownWordsFoundInSD == other.UnknownWordsFoundInSD
                && this.UnhandledUnknownWordCount == other.UnhandledUnknownWordCount
                && this.RecordingAudioEndpointVolumeInfo.Equals(other.RecordingAudioEndpointVolumeInfo)
                && this.PlaybackAudioEndpointVolumeInfo.Equals(other.PlaybackAudioEndpointVolumeInfo))
                {
                    // Compare subcontainers
                    if (Grammars != null && other.Grammars != null)
                    {
                        // Lists are compared element by element in order. For example, ["a","b"]
                        // and ["b","a"] are not equal.
                        if (Grammars.Count != other.Grammars.Count)
                        {
                            return false;
                        }

                        for (int i = 0; i < Grammars.Count; ++i)
                        {
                            if (Grammars[i] != other.Grammars[i])
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // Exactly one side is null, and a null list never equals an empty list.
                        if (Grammars != null || other.Grammars != null)
                        {
                            return false;
                        }
                    }

                    if (UsedTextBlocks != null && other.UsedTextBlocks != null)
                    {
                        if (UsedTextBlocks.Count != other.UsedTextBlocks.Count)
                        {
                            return false;
                        }

                        for (int i = 0; i < UsedTextBlocks.Count; ++i)
                        {
                            if (UsedTextBlocks[i] != other.UsedTextBlocks[i])
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        if (UsedTextBlocks != null || other.UsedTextBlocks != null)
                        {
                            return false;
                        }
                    }

                    if (InterferenceEventsCount != null && other.InterferenceEventsCount != null)
                    {
                        if (InterferenceEventsCount.Count != other.InterferenceEventsCount.Count)
                        {
                            return false;
                        }

                        Queue<SpeechInterferenceType>.Enumerator thisEnumerator =
                                InterferenceEventsCount.GetEnumerator();
                        Queue<SpeechInterferenceType>.Enumerator otherEnumerator =
                                other.InterferenceEventsCount.GetEnumerator();
                        int currentItemIndex = 0;
                        // The walk stops at the first mismatch. Both queues have the same count
                        // here, so the index reaches Count only if every element matched in
                        // dequeue order.
                        while (thisEnumerator.MoveNext() && otherEnumerator.MoveNext() &&
                            thisEnumerator.Current == otherEnumerator.Current)
                        {
                            currentItemIndex++;
                        }

                        if (currentItemIndex != InterferenceEventsCount.Count)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Null and empty queues are treated as different, the same rule as for the
                        // lists.
                        if (InterferenceEventsCount != null || other.InterferenceEventsCount != null)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Stores the number of unknown words found in SD <see cref="UnknownWordsFoundInSD"/>
        /// </summary>
        /// <param name="unknownWordsCount"></param>
        private void SetUnknownWordsCount(int unknownWordsCount)
        {
            this.UnknownWordsFoundInSDField = unknownWordsCount;
        }

        /// <summary>
        /// Number of unknown words found in SD <see cref="UnknownWordsFoundInSD"/>
        /// </summary>
        private int GetUnknownWordsCount()
        {
            return this.UnknownWordsFoundInSDField;
        }
    }
}
