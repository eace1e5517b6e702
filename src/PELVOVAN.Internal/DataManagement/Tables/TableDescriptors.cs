namespace PELVOVAN.Internal.DataManagement.Tables
{
    // Column names of the datasite tables, as the [Column] attributes of the mapped classes give them.

    /// <summary>Columns of PELVOVAN_System.</summary>
    internal static class DatasiteHeaderDescriptor
    {
        internal const string IdFieldName = "id";
        internal const string ValidFieldName = "valid";
        internal const string InstallationDateFieldName = "installDate";
        internal const string SystemGuidFieldName = "systemGuid";
        internal const string DatabaseNameFieldName = "dbName";
        internal const string DescriptionFieldName = "description";
        internal const string VersionFieldName = "version";
        internal const string ActivationDataFieldName = "activationData";
    }

    /// <summary>Columns of PELVOVAN_OpenConnections.</summary>
    internal static class OpenConnectionTableDescriptor
    {
        internal const string IdFieldName = "id";
        internal const string ValidFieldName = "valid";
        internal const string OpenTimeFieldName = "openTime";
        internal const string DescriptionFieldName = "description";
        internal const string ClientFieldName = "client";
        internal const string ExclusiveFieldName = "exclusive";
    }

    /// <summary>Columns of the job tables (PELVOVAN_RGAStore, PELVOVAN_AAStore, …).</summary>
    internal static class ReportingGroupAdaptationJobDescriptor
    {
        internal const string IdFieldName = "id";
        internal const string UserIdFieldName = "userId";
        internal const string ReportingGroupIdFieldName = "reportingGroupId";
        internal const string AcousticProfileIdFieldName = "acousticProfileId";
        internal const string NodeIdFieldName = "nodeId";
        internal const string SpeechDocumentIdFieldName = "speechDocumentId";
        internal const string LanguageFieldName = "language";
        internal const string DeviceTypeFieldName = "deviceType";
        internal const string StatusFieldName = "status";
        internal const string SubmitDateFieldName = "submitDate";
        internal const string LastStatusChangeFieldName = "lastStatusChange";
        internal const string CollectDataFieldName = "collectData";
    }

    /// <summary>Columns of PELVOVAN_ReportingGroupAssignment.</summary>
    internal static class ReportingGroupAssignmentDescriptor
    {
        internal const string IdFieldName = "id";
        internal const string ValidFieldName = "valid";
        internal const string AssignmentDateFieldName = "assignmentDate";
        internal const string ReportingGroupIdFieldName = "reportingGroupId";
        internal const string UserIdFieldName = "userId";
    }

    /// <summary>Columns of PELVOVAN_ReportingGroup.</summary>
    internal static class ReportingGroupDescriptor
    {
        internal const string IdFieldName = "id";
        internal const string InstallationDateFieldName = "installDate";
        internal const string GuidFieldName = "guid";
        internal const string NameFieldName = "name";
        internal const string DescriptionFieldName = "description";
        internal const string LanguageFieldName = "languageId";
        internal const string TopicPackageIdFieldName = "topicPackageId";
        internal const string UnhandledUnknownWordCountFieldName = "unhandledUnknownWordCount";
        internal const string ReportingGroupAdaptationCharsFieldName = "reportingGroupAdaptationChars";
        internal const string AddedUnknownWordCountFieldName = "addedUnknownWordCount";
    }

    /// <summary>The validity column every table with valid rows has.</summary>
    internal static class SpeechDocumentDescriptor
    {
        internal const string ValidFieldName = "valid";
    }
}

namespace PELVOVAN.Internal.DataManagement.Tables
{
    /// <summary>Columns of PELVOVAN_SpeechRecognitionPackage.</summary>
    internal static class SpeechRecognitionPackageDescriptor
    {
        internal const string IdFieldName = "id";
        internal const string ValidFieldName = "valid";
        internal const string InstallationDateFieldName = "installDate";
        internal const string NameFieldName = "name";
        internal const string DescriptionFieldName = "description";
        internal const string LanguageFieldName = "languageId";
        internal const string ProductIdFieldName = "productId";
        internal const string VersionFieldName = "version";
    }
}
