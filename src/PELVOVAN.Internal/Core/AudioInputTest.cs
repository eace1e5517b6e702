using System;

namespace PELVOVAN.Internal.Common.Testing
{
    /// <summary>
    /// The faults an audio input test definition can inject.
    /// </summary>
    public enum AudioInputTests
    {
        ErrorInHandleBuffer,
        DelayDataDelivery,
        CloseDevice
    }

    /// <summary>
    /// One test of an audio input definition: what to inject, when, and its parameter (for a delay,
    /// in milliseconds).
    /// </summary>
    public class AudioInputTest
    {
        public AudioInputTests Type { get; set; }

        public TimeSpan Time { get; set; }

        public int Parameter { get; set; }
    }
}
