/// <summary>
/// Texts of the data sources.
/// </summary>
internal static class Localization
{
    /// <summary>Followed by the source name.</summary>
    public static readonly string Composite_FailedWarning = "The source failed: ";

    /// <summary>{0} is the file.</summary>
    public static readonly string FileInfo_FileHashFailedWarning = "The checksum of {0} could not be computed.";

    /// <summary>{0} is the file count, {1} the folder.</summary>
    public static readonly string FileInfo_FilesInfo = "{0} files in {1}:\r\n";

    public static readonly string FileInfo_NA = "n/a";

    public static readonly string Report_Title = "Report";

    /// <summary>{0} is the entry count, {1} the folder.</summary>
    public static readonly string ZipFile_DescriptionExisting = "{0} entries of the folder {1}, zipped.";

    /// <summary>Followed by the folder.</summary>
    public static readonly string ZipFile_DescriptionNonExisting = "The folder does not exist: ";

    /// <summary>{0} is the folder.</summary>
    public static readonly string ZipFile_DirectoryNotFoundWarning = "The folder {0} was not found.";
}
