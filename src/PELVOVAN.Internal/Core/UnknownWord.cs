using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
/// <summary>
/// The constructor copies the base word but never sets UnknownGrapheme. It stays null until
/// assigned separately.
/// </summary>
internal class UnknownWord : NormalizedDocumentWord
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UnknownWord" /> class.
    /// </summary>
    /// <param name="documentNormalizedWord"> <see cref="NormalizedDocumentWord">NormalizedDocumentWord</see> that is used
    /// copy-constructed.</param>
    /// <param name="isEligible"><see cref="UWEligibility">Eligibility status</see>.</param>
    public UnknownWord(NormalizedDocumentWord documentNormalizedWord, UWEligibility isEligible)
        : base(documentNormalizedWord)
    {
        this.IsEligible = isEligible;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="UnknownWord"/> is eligible for registration.
    /// </summary>
    public UWEligibility IsEligible { get; set; }

    /// <summary>
    /// Gets or sets the text of the unknown word.
    /// </summary>
    public string UnknownGrapheme { get; set; }
}
}
