// The texts and setup scripts of the datasites (Properties/Resources.resx), read through a ResourceManager.
namespace PELVOVAN.Internal.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Properties/Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PELVOVAN.Internal.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return resourceManager.GetString(name, Culture);
        }

        internal static string CeConnectionInitCreatingANewDb => Get(nameof(CeConnectionInitCreatingANewDb));
        internal static string CeConnectionInitFailedToCreateDbForPath => Get(nameof(CeConnectionInitFailedToCreateDbForPath));
        internal static string CeDsInit => Get(nameof(CeDsInit));
        internal static string CertainDbEnginesDontLikeBeingAccessedInQuickSuccession => Get(nameof(CertainDbEnginesDontLikeBeingAccessedInQuickSuccession));
        internal static string ChangeDatabaseNotThinkableWithSqlCeConnection => Get(nameof(ChangeDatabaseNotThinkableWithSqlCeConnection));
        internal static string ConnectionCannotBeginTransaction => Get(nameof(ConnectionCannotBeginTransaction));
        internal static string ConnectionFailedSqlCeConnectionTryToOpenConnection => Get(nameof(ConnectionFailedSqlCeConnectionTryToOpenConnection));
        internal static string ConnectionToSqlServerCeDatabaseFailedWithNativeError => Get(nameof(ConnectionToSqlServerCeDatabaseFailedWithNativeError));
        internal static string ConveyorOverwritesDbWithoutStoppingIt => Get(nameof(ConveyorOverwritesDbWithoutStoppingIt));
        internal static string CouldNotTransferBinaryFile => Get(nameof(CouldNotTransferBinaryFile));
        internal static string DatabaseConnectionOnlyAllowedFromPELVOVANDataCeSite => Get(nameof(DatabaseConnectionOnlyAllowedFromPELVOVANDataCeSite));
        internal static string DatabasePlaceholder => Get(nameof(DatabasePlaceholder));
        internal static string DbConnectionFailedDisposingAllResourcesMarkedWithSqlCe => Get(nameof(DbConnectionFailedDisposingAllResourcesMarkedWithSqlCe));
        internal static string DbFilenamePlaceholder => Get(nameof(DbFilenamePlaceholder));
        internal static string DefaultMasterDbName => Get(nameof(DefaultMasterDbName));
        internal static string DifferentDataSourcesNotAllowed => Get(nameof(DifferentDataSourcesNotAllowed));
        internal static string ErrorCreatingConnection => Get(nameof(ErrorCreatingConnection));
        internal static string ErrorNoResultFromDbExistenceQuery => Get(nameof(ErrorNoResultFromDbExistenceQuery));
        internal static string ErrorOccurredWhenCreatingADatabaseWithErrorCode => Get(nameof(ErrorOccurredWhenCreatingADatabaseWithErrorCode));
        internal static string ErrorRestoringConnectionToCorruptedSqlServerCeDatabase => Get(nameof(ErrorRestoringConnectionToCorruptedSqlServerCeDatabase));
        internal static string ErrorWhileReleasingTheSqlCeManager => Get(nameof(ErrorWhileReleasingTheSqlCeManager));
        internal static string ExecutionContextMustHaveTheSameConnectionStringsForThePelvovanAndJtaServices => Get(nameof(ExecutionContextMustHaveTheSameConnectionStringsForThePelvovanAndJtaServices));
        internal static string FailedtoExecuteLocalDBSetupStatement => Get(nameof(FailedtoExecuteLocalDBSetupStatement));
        internal static string FinishBootstrappingANewCeDatabase => Get(nameof(FinishBootstrappingANewCeDatabase));
        internal static string HandlingDbFileCorruption => Get(nameof(HandlingDbFileCorruption));
        internal static string InfoSettingUpLocalSqlServerInstanceMessage => Get(nameof(InfoSettingUpLocalSqlServerInstanceMessage));
        internal static string InitialSetupScriptSeparator => Get(nameof(InitialSetupScriptSeparator));
        internal static string InvalidConnectionStringInSqlCeConnectionInfo => Get(nameof(InvalidConnectionStringInSqlCeConnectionInfo));
        internal static string MutexGlobalLocalDbSetup => Get(nameof(MutexGlobalLocalDbSetup));
        internal static string NoPelvovanConnectionFoundCreatingANewDatabase => Get(nameof(NoPelvovanConnectionFoundCreatingANewDatabase));
        internal static string ObjectCreationFailedWithoutException => Get(nameof(ObjectCreationFailedWithoutException));
        internal static string OutputInserted => Get(nameof(OutputInserted));
        internal static string PELVOVAN4Copyright => Get(nameof(PELVOVAN4Copyright));
        internal static string ParameterParent => Get(nameof(ParameterParent));
        internal static string ParameterSqlCeConnectionInfo => Get(nameof(ParameterSqlCeConnectionInfo));
        internal static string PelvovanConnectionMutexName => Get(nameof(PelvovanConnectionMutexName));
        internal static string PelvovanConnectionMutexNameDescription => Get(nameof(PelvovanConnectionMutexNameDescription));
        internal static string PelvovanDatasiteFilesDirectoryName => Get(nameof(PelvovanDatasiteFilesDirectoryName));
        internal static string PelvovanRegistryKeyForSqlCeNewDbInCreation => Get(nameof(PelvovanRegistryKeyForSqlCeNewDbInCreation));
        internal static string RequiredIsolationLevelCommand => Get(nameof(RequiredIsolationLevelCommand));
        internal static string RequiredIsolationLevelFailMessage => Get(nameof(RequiredIsolationLevelFailMessage));
        internal static string SelectDbExistenceQuery => Get(nameof(SelectDbExistenceQuery));
        internal static string SqlCeHasCorruptedBytesInHeader => Get(nameof(SqlCeHasCorruptedBytesInHeader));
        internal static string SqlCeParameterNameTag => Get(nameof(SqlCeParameterNameTag));
        internal static string SqlCeSetupScript => Get(nameof(SqlCeSetupScript));
        internal static string SqlLocalDbSetupScript => Get(nameof(SqlLocalDbSetupScript));
        internal static string Ssce_E_Corrupted => Get(nameof(Ssce_E_Corrupted));
        internal static string UnexpectedPelvovanWithCallAttempsCountcodeLogicError => Get(nameof(UnexpectedPelvovanWithCallAttempsCountcodeLogicError));
        internal static string UseridPlaceholder => Get(nameof(UseridPlaceholder));
        internal static string ValueCannotBeNull => Get(nameof(ValueCannotBeNull));
    }
}
