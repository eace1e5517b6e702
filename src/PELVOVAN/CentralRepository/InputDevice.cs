namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Audio input that is supported by the cursor API
    /// </summary>
    public enum InputDevice
    {
        /// <summary>
        /// Microphone (16 kHz)
        /// </summary>
        Microphone16kHz,
        /// <summary>
        /// Telephone line (8 kHz)
        /// </summary>
        Telephone8kHz,
        /// <summary>
        /// Mobile device (8 kHz)
        /// </summary>
        MobileDevice8kHz
    }
}
