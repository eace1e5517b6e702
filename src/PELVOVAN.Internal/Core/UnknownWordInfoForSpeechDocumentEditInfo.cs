using System;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
/// <summary>
///     This is a DTO for the ServiceHost to submit within a SpeechDocumentEditEventArgs instance when an unknown
///     word event is raised.
/// </summary>
[Serializable()]
internal sealed class UnknownWordInfoForSpeechDocumentEditInfo
{
    /// <summary>
    /// Defaults are EligibleFlagNotSet and an empty grapheme. The other constructor stores grapheme
    /// exactly as given, null included.
    /// </summary>
    public UnknownWordInfoForSpeechDocumentEditInfo()
    {
        this.IsEligible = UWEligibility.EligibleFlagNotSet;
        this.Grapheme = string.Empty;
    }

    public UnknownWordInfoForSpeechDocumentEditInfo(string grapheme, UWEligibility isEligible)
    {
        this.Grapheme = grapheme;
        this.IsEligible = isEligible;
    }

    /// <summary>
    ///     If this value is UWEligibility.Eligible then the unknown word is able to be registered.
    /// </summary>
    public UWEligibility IsEligible { get; set; }

    /// <summary>
    ///     The actual grapheme of the unknown word.
    /// </summary>
    public string Grapheme { get; set; }
}
}
