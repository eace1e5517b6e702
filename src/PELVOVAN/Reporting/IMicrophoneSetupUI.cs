using PELVOVAN.Reporting.MicrophoneCalibration;

namespace PELVOVAN.Reporting
{
    // Inside PELVOVAN the name would find the public PELVOVAN.MicrophoneCalibrationResult first.
    using MicrophoneCalibrationResult = PELVOVAN.Reporting.MicrophoneCalibration.MicrophoneCalibrationResult;

    /// <summary>
    /// Callback interface for the calibration UI. This is designed to handle callbacks
    /// internally to create a natural API to get the UIS done by the application that's using 
    /// this microphone check.
    /// </summary>
    public interface IMicrophoneSetupUI
    {
        /// <summary>
        /// Start the calibration process
        /// </summary>
        /// <returns>The result of the calibration</returns>
        MicrophoneCalibrationResult PerformCalibration();
    }
}
