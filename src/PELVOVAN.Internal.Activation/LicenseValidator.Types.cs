using System;

/// <summary>
/// Second half of the partial LicenseValidator: the key selection and the error codes that both
/// the validator and ActivationManager use.
/// </summary>
internal sealed partial class LicenseValidator
{
    /// <summary>
    /// Selects the key used to sign, verify or encrypt activation data.
    /// </summary>
    public enum KeyType
    {
        Production,
        Test
    }

    /// <summary>
    /// Reason for an unsuccessful operation (see LastErrorCode). The validator sets the first
    /// group; ActivationManager.ThrowActivationError reads the same codes under its own names,
    /// which stand for the same values where both mean the same condition.
    /// </summary>
    public enum ActivationErrorCode
    {
        Success = 0,
        DataGenerationError = 1,
        ActivationDisabled = 100,
        ActivationExpired = 101,
        MaxAuthorsExceeded = 102,
        MaxNodesExceeded = 103,
        SystemIdMismatch = 104,
        SystemNameMismatch = 105,
        SystemTimeMismatch = 106,
        ProviderMismatch = 107,
        DatabaseNameMismatch = 108,
        ActivationCounterMismatch = 109,
        VersionMismatch = 110,
        ActivationDateInvalid = 111,
        ChecksumError = 112,
        MachineConstraintsNotMet = 113,

        // the stored record still holds the "not activated" marker
        NoActivationDoneFound = ActivationDisabled,
        ExpirationDateExceeded = ActivationExpired,
        AuthorCountExceeded = MaxAuthorsExceeded,
        NodeCountExceeded = MaxNodesExceeded,
        SystemMovedException = SystemIdMismatch,
        MachineNameMismatch = SystemNameMismatch,
        MainVersionNumberMismatch = VersionMismatch,
        ActivationHasBeenExpired = ActivationDateInvalid,
        MalformedActivationException = ChecksumError,

        NoActivationFound = 200,
        UnknownActivationError = 201,
        ProductCodeMismatch = 202,
        MinorVersionNumberMismatch = 203,
        BuildVersionNumberMismatch = 204,
        PublicKeyTokenMismatch = 205,
        MacAddressMismatch = 206
    }
}
