namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Where the calibration (volume, signal-to-noise ratio) of an audio device comes from.
    /// </summary>
    public enum CalibrationSources
    {
        None,
        Uncalibrated,
        StaticCalibration,
        HardcodedCalibration,
        StandaloneCalibration
    }
}
