namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    /// <summary>
    /// Names of the MicrophoneCalibrator properties that raise PropertyChanged.
    /// </summary>
    internal static class CalibrationProperty
    {
        public const string Stage = nameof(MicrophoneCalibrator.Stage);
        public const string Error = nameof(MicrophoneCalibrator.Error);
        public const string NoiseLevel = nameof(MicrophoneCalibrator.NoiseLevel);
        public const string SoundLevel = nameof(MicrophoneCalibrator.SoundLevel);
        public const string SpeechLevel = nameof(MicrophoneCalibrator.SpeechLevel);
        public const string MaxLevel = nameof(MicrophoneCalibrator.MaxLevel);
        public const string Snr = nameof(MicrophoneCalibrator.SNR);
        public const string Volume = nameof(MicrophoneCalibrator.Volume);
    }
}
