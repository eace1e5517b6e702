/*
 * Carries the settings and identities behind a recognition run, extending ContextMetadata with
 * audio input, author, engine and profile, language, topic, reporting group, grammar and
 * adaptation counters. The default constructor puts every property it sets into a sentinel state:
 * empty strings, Guid.Empty, -1 for ids and counters, and the NotSet, None or NotSpecified enum
 * members. The copy constructor transfers those same properties one by one from another instance.
 * The properties declared here are plain field accessors with no validation.
 */
using System;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Metadata object containing information on the settings that were used during recognizing the ranges as well
    /// as the author and topic used for the recognition process
    /// </summary>
    internal class RecognitionContextMetadata : ContextMetadata
    {
        /// <summary>
        /// The audio input and author id, name and Guid properties set here are not declared in
        /// this class and come from ContextMetadata.
        /// </summary>
        public RecognitionContextMetadata()
            : base()
        {
            // The audio input properties start with no input type, an unspecified device and an
            // empty file name.
            this.AudioInputType = AudioInputType.None;
            this.AudioInputDeviceType = InputDeviceType.NotSpecified;
            this.AudioInputFileName = string.Empty;

            // Author identity starts as Guid.Empty, id -1 and an empty name, with gender NotSet.
            this.AuthorGuid = Guid.Empty;
            this.AuthorId = -1;
            this.AuthorName = string.Empty;
            this.AuthorGender = UserGender.NotSet;

            // Engine and profile identifiers start empty, and the language starts as NotSpecified.
            this.EngineAndProfileId = Guid.Empty;
            this.ProfileId = string.Empty;
            this.EngineId = string.Empty;
            this.RecognizerName = string.Empty;
            this.Language = SRLanguage.NotSpecified;
            this.SRPackageVersion = string.Empty;

            // Topic fields start with an empty name and version and Guid.Empty as the package id.
            this.TopicName = string.Empty;
            this.TopicPackageId = Guid.Empty;
            this.TopicVersion = string.Empty;

            // Reporting group fields start with an empty name, Guid.Empty and id -1.
            this.ReportingGroupName = string.Empty; 
            this.ReportingGroupGuid = Guid.Empty;
            this.ReportingGroupId = -1;

            this.DefaultGrammarFileName = string.Empty;

            // These four counters start at -1 rather than 0, so an untouched instance can be told
            // apart from one holding a real zero.
            this.AcousticAdaptedAmountSeconds = -1;
            this.ReportingGroupAdaptationChars = -1;
            this.AddedUnknownWordCount = -1;
            this.UnhandledUnknownWordCount = -1;
        }

        /// <summary>
        /// Runs the base parameterless constructor implicitly, then copies the 24 properties the
        /// default constructor sets. Strings are shared by reference, which is harmless because
        /// strings are immutable.
        /// </summary>
        public RecognitionContextMetadata(RecognitionContextMetadata other)
        {
            this.AcousticAdaptedAmountSeconds = other.AcousticAdaptedAmountSeconds;
            this.AddedUnknownWordCount = other.AddedUnknownWordCount;
            this.AudioInputDeviceType = other.AudioInputDeviceType;
            this.AudioInputFileName = other.AudioInputFileName;
            this.AudioInputType = other.AudioInputType;

            this.AuthorGender = other.AuthorGender;
            this.AuthorGuid = other.AuthorGuid;
            this.AuthorId = other.AuthorId;
            this.AuthorName = other.AuthorName;

            this.DefaultGrammarFileName = other.DefaultGrammarFileName;

            this.EngineAndProfileId = other.EngineAndProfileId;
            this.ProfileId = other.ProfileId;
            this.EngineId = other.EngineId;
            this.Language = other.Language;

            this.ReportingGroupAdaptationChars = other.ReportingGroupAdaptationChars;
            this.RecognizerName = other.RecognizerName;
            this.ReportingGroupId = other.ReportingGroupId;
            this.ReportingGroupGuid = other.ReportingGroupGuid;
            this.ReportingGroupName = other.ReportingGroupName;
            
            this.TopicName = other.TopicName;
            this.TopicPackageId = other.TopicPackageId;
            this.TopicVersion = other.TopicVersion;
            this.SRPackageVersion = other.SRPackageVersion;

            this.UnhandledUnknownWordCount = other.UnhandledUnknownWordCount;
        }

        /// <summary>
        /// A single Guid for the engine and profile pair, kept alongside the separate EngineId and
        /// ProfileId strings.
        /// </summary>
        private Guid _engineAndProfileId;
        public Guid EngineAndProfileId
        {
            get { return _engineAndProfileId; }
            set { _engineAndProfileId = value; }
        }

        /// <summary>
        /// Set to NotSet by the default constructor and carried over by the copy constructor.
        /// </summary>
        private UserGender _authorGender;
        public UserGender AuthorGender
        {
            get { return _authorGender; }
            set { _authorGender = value; }
        }
        
        /// <summary>
        /// Name of the recognizer this context is used ( can be null).
        ///  a human readable name like "Annie" - or empty/null
        /// </summary>
        private string _recognizerName;
        /// <summary>
        /// Starts empty in the default constructor but may be null if a caller assigns it.
        /// </summary>
        public string RecognizerName
        {
            get { return _recognizerName; }
            set { _recognizerName = value; }
        }

        /// <summary>
        /// Name of the Topic this context is used ( can be null)
        /// </summary>
        private string _topicName;
        /// <summary>
        /// Starts empty in the default constructor but may be null if a caller assigns it.
        /// </summary>
        public string TopicName
        {
            get { return _topicName; }
            set { _topicName = value; }
        }

        private string _topicVersion;
        public string TopicVersion
        {
            get { return _topicVersion; }
            set { _topicVersion = value; }
        }

        /// <summary>
        /// Guid.Empty until a topic package is assigned.
        /// </summary>
        private Guid _topicPackageId; 
        public Guid TopicPackageId
        {
            get { return _topicPackageId; }
            set { _topicPackageId = value; }
        }

        /// <summary>
        /// Kept as a string, so it is never parsed or compared as a number here.
        /// </summary>
        private string _srPackageVersion;
        public string SRPackageVersion
        {
            get { return _srPackageVersion; }
            set { _srPackageVersion = value; }
        }

        private string _reportingGroupName;
        public string ReportingGroupName
        {
            get { return _reportingGroupName; }
            set { _reportingGroupName = value; }
        }

        /// <summary>
        /// Stored as a long, so it is wider than AuthorId's range check would need. It starts at
        /// -1.
        /// </summary>
        private long _reportingGroupId;
        public long ReportingGroupId
        {
            get { return _reportingGroupId; }
            set { _reportingGroupId = value; }
        }

        /// <summary>
        /// Starts at -1 in the default constructor.
        /// </summary>
        private int _reportingGroupAdaptationChars;
        public int ReportingGroupAdaptationChars
        {
            get { return _reportingGroupAdaptationChars; }
            set { _reportingGroupAdaptationChars = value; }
        }

        /// <summary>
        /// Starts at -1 and is tracked separately from UnhandledUnknownWordCount.
        /// </summary>
        private int _addedUnknownWordCount;
        public int AddedUnknownWordCount
        {
            get { return _addedUnknownWordCount; }
            set { _addedUnknownWordCount = value; }
        }

        private int _unhandledUnknownWordCount;
        public int UnhandledUnknownWordCount
        {
            get { return _unhandledUnknownWordCount; }
            set { _unhandledUnknownWordCount = value; }
        }

        private Guid _reportingGroupGuid;
        public Guid ReportingGroupGuid
        {
            get { return _reportingGroupGuid; }
            set { _reportingGroupGuid = value; }
        }



        /// <summary>
        /// Language used for recognition
        /// </summary>
        private SRLanguage _language;
        /// <summary>
        /// Starts as SRLanguage.NotSpecified until a recognition language is assigned.
        /// </summary>
        public SRLanguage Language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// File name of the default/fallback grammar used
        /// </summary>
        private string _defaultGrammarFileName;
        /// <summary>
        /// Starts as an empty string in the default constructor.
        /// </summary>
        public string DefaultGrammarFileName
        {
            get { return _defaultGrammarFileName; }
            set { _defaultGrammarFileName = value; }
        }

        /// <summary>
        /// Stored as a long count of seconds, starting at -1.
        /// </summary>
        private long _acousticAdaptedAmountSeconds;
        public long AcousticAdaptedAmountSeconds
        {
            get { return _acousticAdaptedAmountSeconds; }
            set { _acousticAdaptedAmountSeconds = value; }
        }

        /// <summary>
        /// Kept as a string, unlike the Guid in EngineAndProfileId.
        /// </summary>
        private string _profileId;
        public string ProfileId
        {
            get { return _profileId; }
            set { _profileId = value; }
        }

        private string _engineId;
        public string EngineId
        {
            get { return _engineId; }
            set { _engineId = value; }
        }
    }
}
