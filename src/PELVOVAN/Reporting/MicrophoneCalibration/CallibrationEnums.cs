namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    /// <summary>
    /// The final states of the microphone calibration
    /// </summary>
    public enum CalibrationFinishStates
    {
        /// <summary>
        /// The calibration was aborted
        /// </summary>
        Aborted,

        /// <summary>
        /// Calibration couldn't finish
        /// </summary>
        Failed,

        /// <summary>
        /// The calibration successfully finished
        /// </summary>
        Succeeded,

        /// <summary>
        /// The calibration finished with a step skipped
        /// </summary>
        FinishedSkipped
    }

    /// <summary>
    /// Possible error types within the calibration process
    /// </summary>
    public enum CalibrationErrors
    {
        /// <summary>
        /// No error
        /// </summary>
        NoError,

        /// <summary>
        /// Calibration aborted
        /// </summary>
        Aborted,

        /// <summary>
        /// No signal was detected
        /// </summary>
        NoSignal,

        /// <summary>
        /// silence detection failed
        /// </summary>
        SilenceDetectionFailure,

        /// <summary>
        /// level detection failed 
        /// </summary>
        LevelDetectionFailure
    }

    /// <summary>
    /// The results for the application when performing the calibration
    /// </summary>
    public enum MicrophoneCalibrationResult
    {
        /// <summary>
        /// Microphone not calibrated
        /// </summary>
        NotCalibrated,

        /// <summary>
        /// The calibration was aborted
        /// </summary>
        Aborted,

        /// <summary>
        /// The microphone was calibrated successfully
        /// </summary>
        Calibrated,

        /// <summary>
        /// Cancel button was pressed
        /// </summary>
        Canceled,
        
        /// <summary>
        /// Manual setting
        /// </summary>
        ManuallySet,

        /// <summary>
        /// Calibration failed
        /// </summary>
        Failed,

        /// <summary>
        /// Recommended setting
        /// </summary>
        RecommendedSetting,

        /// <summary>
        /// Recommended setting not available
        /// </summary>
        RecommendedSettingNotAvailable,

        /// <summary>
        /// No result yet
        /// </summary>
        None,

        /// <summary>
        /// The wizard was closed without a calibration
        /// </summary>
        Closed,

        /// <summary>
        /// The calibration could not bring the microphone into range
        /// </summary>
        ImpedanceOutOfRange,

        /// <summary>
        /// The microphone could not be reached
        /// </summary>
        ConnectionError

    }
}
