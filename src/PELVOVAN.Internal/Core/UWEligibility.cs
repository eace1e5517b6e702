using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Whether an unknown word may be added to the lexicon; tested bitwise against Eligible.
    /// </summary>
    [Flags]
    public enum UWEligibility
    {
        EligibleFlagNotSet = 0,
        Eligible = 1,
        NotEligibleTooShort = 2,
        NotEligibleUnsupportedSapiCharacter = 4
    }
}
