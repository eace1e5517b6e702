// Stand-in for the hidden strings of the management administrations (UiText): each member returns its own key as text (no table, no decoder).
namespace PELVOVAN.Internal.Nls
{
    /// <summary>
    /// Hidden strings of the management administrations (UiText); each returns its key.
    /// </summary>
    internal static class UiText
    {
        internal static string CreateReportingGroupFileset_0 => nameof(CreateReportingGroupFileset_0);
        internal static string Ex_ReportingGroupNotFound => nameof(Ex_ReportingGroupNotFound);
        internal static string Msg_AnInstallationErrorOccurred => nameof(Msg_AnInstallationErrorOccurred);
        internal static string Msg_ErrorWhileAttemptingDeletionOfSRPackage => nameof(Msg_ErrorWhileAttemptingDeletionOfSRPackage);
        internal static string Msg_ErrorWhileAttemptingDeletionOfSapiConfigurationFile => nameof(Msg_ErrorWhileAttemptingDeletionOfSapiConfigurationFile);
        internal static string Msg_ExceptionRemovingReportingGroup => nameof(Msg_ExceptionRemovingReportingGroup);
        internal static string Msg_ExceptionRemovingReportingGroupFiles => nameof(Msg_ExceptionRemovingReportingGroupFiles);
        internal static string Msg_FoundInvalidReportingGroupInCreateReportingGroup => nameof(Msg_FoundInvalidReportingGroupInCreateReportingGroup);
        internal static string Msg_GlobalSRPackageInsertionFailed => nameof(Msg_GlobalSRPackageInsertionFailed);
        internal static string Msg_InstallSrPackage_0 => nameof(Msg_InstallSrPackage_0);
        internal static string Msg_OutdatedSrPackage_0_RequiredMinimumVersion_1 => nameof(Msg_OutdatedSrPackage_0_RequiredMinimumVersion_1);
        internal static string Msg_ProfileUnassigned => nameof(Msg_ProfileUnassigned);
        internal static string Msg_RemovedSRPackage => nameof(Msg_RemovedSRPackage);
        internal static string Msg_RemovingReportingGroup => nameof(Msg_RemovingReportingGroup);
        internal static string Msg_ReportingGroupAlreadyAssignedToUser => nameof(Msg_ReportingGroupAlreadyAssignedToUser);
        internal static string Msg_ReportingGroupCreated => nameof(Msg_ReportingGroupCreated);
        internal static string Msg_ReportingGroupIsNull => nameof(Msg_ReportingGroupIsNull);
        internal static string Msg_ReportingGroup_0_AssignedToUser_1 => nameof(Msg_ReportingGroup_0_AssignedToUser_1);
        internal static string Msg_SRPackageFileNotFoundOrReadable => nameof(Msg_SRPackageFileNotFoundOrReadable);
        internal static string Msg_SRPackageFilesetDescription_ReferenceName0_ProductId1 => nameof(Msg_SRPackageFilesetDescription_ReferenceName0_ProductId1);
        internal static string Msg_SRPackageSuccessfullyInstalled => nameof(Msg_SRPackageSuccessfullyInstalled);
        internal static string Msg_TransferFileSetContent => nameof(Msg_TransferFileSetContent);
        internal static string Msg_TransferSapiConfigurationInfoFileDescription => nameof(Msg_TransferSapiConfigurationInfoFileDescription);
        internal static string Msg_UnassignReportingGroupFromUser => nameof(Msg_UnassignReportingGroupFromUser);
        internal static string Msg_UninstallSrPackage_0 => nameof(Msg_UninstallSrPackage_0);
        internal static string Name_ReportingGroup => nameof(Name_ReportingGroup);
        internal static string PELVOVANDictationFileDescription_FileExtension_ProductId => nameof(PELVOVANDictationFileDescription_FileExtension_ProductId);
        internal static string SQLTransaction_ReportingGroupAssignment_0_1 => nameof(SQLTransaction_ReportingGroupAssignment_0_1);
        internal static string SRPackageFileset => nameof(SRPackageFileset);
        internal static string SrPackageNotFound => nameof(SrPackageNotFound);
        internal static string UnattachedFilesetDescription_0_PELVOVANReportingGroupFiles => nameof(UnattachedFilesetDescription_0_PELVOVANReportingGroupFiles);
    }
}
