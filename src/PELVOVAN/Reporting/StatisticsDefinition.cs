/*
 * Supplies the fixed header rows of the tab-separated reports that Statistics writes, and the
 * ordered field names for its per-document statistics. It also declares an over-dictation
 * classification enum. Header properties return tab-joined literals. StatisticsFileHeader builds a
 * new array on every call, and its order sets both the first row of the text statistics file and
 * the XML element name for each value position.
 */
namespace PELVOVAN.Reporting
{
    using PELVOVAN.Internal.Common;
    using System;

    /// <summary>
    /// Every member is static or a nested type, so the instance constructor creates an object with
    /// no state.
    /// </summary>
    internal class StatisticsDefinition
    {
        public StatisticsDefinition()
        {
        }

        /// <summary>
        /// Its name matches the OverDictationClassification column that appears in both the
        /// over-dictation header and the statistics header.
        /// </summary>
        public enum OverDictationClassification
        {
            ODNone,
            ODLREqual,
            ODLorREmpty,
            ODLRTooDifferentContent,
            ODLRSimilarContent,
            ODShortR,
            ODLRSimilarLength,
            ODRNewline,
            ODRContainsDigit
        }

        /// <summary>
        /// Column layout of Error_patterns.txt, written once as the first line when the file is
        /// created.
        /// </summary>
        public static string ErrorPatternsFileHeader
        {
            get
            {
                return "LeftWordStartRef\tLeftWordEndRef\tRefError\tLeftWordStartHeard\tLeftWordEndHeard\tHeardError\tHeardMatch\tWER\tSEDistance";
            }
        }

        /// <summary>
        /// Three columns, matching the "{0}\t{1}\t{2}" rows written for each error-pattern count in
        /// CloseOutputFiles.
        /// </summary>
        public static string ErrorPatternsDistributionFileHeader
        {
            get
            {
                return "LeftWordStartRef\tLeftWordEndRef\tNB_occurences";
            }
        }

        /// <summary>
        /// First line of UnknownWordsFile.txt; the entries below it come from the unknown-words
        /// list.
        /// </summary>
        public static string UnknownWordsFileHeader
        {
            get
            {
                return "WordHeard\tSpeechdocID\tTopic";
            }
        }

        /// <summary>
        /// First line of Over_dictation.txt; the columns are grouped by the prefixes Recognition,
        /// Session, Comparison and Speech document.
        /// </summary>
        public static string OverDictationsFileHeader
        {
            get
            {
                return "Recognition: Speaker name\tRecognition: Speaker AdaptationMode\tRecognition: nOf\tRecognition: Client ComputerID\tRecognition: Client SoftwareVersion\tRecognition: Client PromptType\tRecognition: Client NetworkConditions\tRecognition: Client Type\tSession: Originator\tSession: NumberOfLeftContext\tSession: LeftWordStart\tSession: LeftWordEnd\tSession: LeftCorrectedText\tSession: LeftRecognizedText\tSession: NumberOfRightContext\tSession: RightWordStart\tSession: RightWordEnd\tSession: RightCorrectedText\tSession: RightRecognizedText\tSession: Content\tComparison: OverDictationClassification\tComparison: IntersectionLength\tComparison: JaccardDistance\tComparison: L/R_StartMatch\tSession: TimeOffset\tSpeech document: ID\tSession: RecognitionType\tSpeechDocument: language\tSpeechDocument: Custom1\tSpeechDocument: Custom2";
            }
        }

        /// <summary>
        /// Three columns, matching the rows written for each over-dictation count, sorted highest
        /// first.
        /// </summary>
        public static string OverDictationsDistributionFileHeader
        {
            get
            {
                return "LeftWordStart\tLeftWordEnd\tNB_occurences";
            }
        }

        /// <summary>
        /// A fresh array on each call, so callers cannot change the header seen by other callers.
        /// Each entry must stay a valid XML element name, because WriteXmlStatisticsFileLine uses
        /// it as one.
        /// </summary>
        public static string[] StatisticsFileHeader
        {
            get
            {
                // Order is significant: statistics values are matched to these names by index.
                // MaxNberOfAnchors, DictationTimestamp, TopicName and RSGName are also matched by
                // literal name for nil output.
                return new string[]
                {
                    // Speaker Metadata
                    "SpeakerName",
                    "SpeakerAdaptationMode",
                    "SpeakerStatisticsUsageMode",
                    "MaxNberOfAnchors",
                    "DictationTimestamp",

                    // Speech Document
                    "SpeechDocumentID",
                    "Custom1",
                    "Custom2",
                    "OriginalSpeechDocumentID",
                    "AbsoluteReferenceTime",
                    "CompositionDocumentID",
                    "CompositionLanguage",
                    "DictationEnvironment",
                    "NumberOfAnchors",
                    "NberOfAnchorsMissed",
                    "ListOfAnchors",
                    "ListOfAnchored",
                    "NumberOfTemplates",
                    "ListOfMlrTemplates",
                    "ListOfNonMlrTemplates",
                    "ClinicalContext",
                    "SessionIndex",
                    "DictationMode",
                    "DiscreteStatisticsUsageMode",
                    "MeasuredPauses",
                    "PerceivedPauses",
                    "ActiveDictationDuration",
                    "DeadAudioDuration",
                    "AverageSpeechRate",
                    "TopicName",
                    "RSGName",
                    "NumberOfWordsInFinalText",

                    // Reco Context
                    "UseIntentionsGrammar",
                    "TopicWeight",
                    "ClientWeight",
                    "SystemWeight",
                    "RecoParametersSetName",

                    // Recognition Context
                    "SerialNumber",
                    "AuthorName",
                    "AccessionNbr",
                    "PatientId",
                    "Language",
                    "ReportingGroup",
                    "OrganizationName",
                    "DivisionName",
                    "DepartmentName",
                    "AuthorProfessionalRole",
                    "AuthorGender",

                    // Document information
                    "HasBeenFormatted",
                    "HasBeenGenerated",
                    "HasBeenEvaluated",
                    "HasBeenEdited",
                    "NumberEditCommands",
                    "OverDictationClassification",
                    "ManuallyEditedWordsLocation",
                    "RecordedPartDuration",
                    "VerballyDictatedPunctuationRatio",
                    "ManuallyEditedTextRatio",
                    "TimestampsOffset",
                    "HierarchicalLevel",
                    "TextType",
                    "LongTextType",

                    // Bugtracker
                    "SDFileSize",
                    "WPMT",
                    "ADVT",
                    "WordCount",
                    "ErrorRatio",
                    "ASN",
                    "SDCreationTime",
                    "InternalNotes"
                };
            }
        }
    }
}
