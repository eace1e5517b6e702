/*
 * Lists the reporting modes, each with a fixed integer value.
 */
namespace PELVOVAN.Reporting
{
    public enum ReportingModes
    {
        FrontendRecognition = 0,
        DigitalDictation = 1,
        Correction = 2,
        FrontendRecognitionRemote = 3
    }
}
