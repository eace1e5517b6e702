namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    // Column names of the mapped classes, as their [Column] attributes give them.

    public partial class TextBlock
    {
        internal static class Columns
        {
            internal const string Id = "id";
            internal const string Valid = "valid";
            internal const string Guid = "guid";
            internal const string InstallationDate = "installDate";
            internal const string Name = "name";
            internal const string Description = "description";
            internal const string SpokenAs = "spokenAs";
            internal const string ModificationTime = "modificationDate";
            internal const string Language = "languageId";
            internal const string CustomNumericField1 = "integrationDefinedLongValue1";
            internal const string CustomNumericField2 = "integrationDefinedLongValue2";
            internal const string CustomNumericField3 = "integrationDefinedLongValue3";
            internal const string CustomNumericField4 = "integrationDefinedLongValue4";
            internal const string CustomNumericField5 = "integrationDefinedLongValue5";
            internal const string CustomStringField1 = "integrationDefinedString1";
            internal const string CustomStringField2 = "integrationDefinedString2";
            internal const string CustomStringField3 = "integrationDefinedString3";
            internal const string CustomStringField4 = "integrationDefinedString4";
            internal const string CustomStringField5 = "integrationDefinedString5";
        }
    }

    internal partial class SystemSetting
    {
        internal static class Columns
        {
            internal const string Id = "id";
            internal const string Valid = "valid";
            internal const string Key = "key";
            internal const string Value = "value";
        }
    }

    internal partial class FileSetInfo
    {
        internal const string CreationTimePropertyName = "creationTime";
        internal const string FileCountPropertyName = "fileCount";
        internal const string DescriptionPropertyName = "description";
    }

    internal partial class DocumentInformation
    {
        internal const string SpeechDocumentIdPropertyName = "documentId";
        internal const string UnknownWordCountPropertyName = "unknownWordCount";
    }
}
