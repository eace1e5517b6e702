/*
 * Enum with two values that tell input audio devices from output ones.
 */
namespace PELVOVAN.Common
{
    public enum AudioDeviceTypes
    {
        AudioInput,

        AudioOutput
    }
}
