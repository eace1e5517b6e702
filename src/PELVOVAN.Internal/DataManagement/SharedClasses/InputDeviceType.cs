namespace PELVOVAN.Internal.Common
{
    using System;

    /// <summary>
    /// Kind of audio input an acoustic profile is trained for.
    /// </summary>
    [Serializable]
    public enum InputDeviceType
    {
        NotSpecified = 0,
        Default = NotSpecified,
        Unknown = NotSpecified,
        /// <summary>Wideband (16 kHz) microphone.</summary>
        Microphone = 1,
        Microphone16kHz = Microphone,
        /// <summary>Narrowband (8 kHz) telephone or mobile device.</summary>
        Telephony = 2,
        Telephone = Telephony,
        Narrowband = Telephony,
        TelephonyAtNarrowband = Telephony
    }
}
