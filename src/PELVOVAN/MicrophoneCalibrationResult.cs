namespace PELVOVAN
{
    /// <summary>
    /// Represents the result of an microphone calibration or adjustment
    /// </summary>
    /// 
    public enum MicrophoneCalibrationResult
    {
        /// <summary>
        /// Microphone calibration failed because of an error or a signal to noise ratio measured that is below a minimum threshold.
        /// </summary>
        /// 
        Failed,
        /// <summary>
        /// Microphone is calibrated. Automatic adjustment of microphone settings was successful and a signal to noise ratio measured greater than the PelvoVan optimum threshold.
        /// </summary>
        Calibrated,
        /// <summary>
        /// Microphone is not calibrated. Automatic adjustment of microphone settings was successful but signal to noise ratio measured is less than the PELVOVAN optimum threshold.
        /// </summary>
        NotCalibrated,
        /// <summary>
        /// Microphone settings are set manually.
        /// </summary>
        ManuallySet,
        /// <summary>
        /// Microphone calibration has been canceled by user.
        /// </summary>
        CanceledByUser,
        /// <summary>
        /// Microphone calibration has been aborted by the CalibrationAbortFunctor you provided.
        /// </summary>
        Aborted,
        /// <summary>
        /// Recommended microphone settings are applied because automatic adjustment is no model available for the Microphone being used.
        /// </summary>
        RecommendedSetting,
        /// <summary>
        /// No recommended microphone settings are available because automatic adjustment is no model available for the Microphone being used.
        /// </summary>
        RecommendedSettingNotAvailable
    }
}
