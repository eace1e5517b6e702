/*
 * Contract for a mixer with a settable volume, a nullable read-only mute state and a device name.
 */
namespace PELVOVAN.Common
{
    public interface IAudioMixer
    {
        int Volume { get; set; }

        bool? Mute { get; }
        
        string DeviceName { get; }
    }
}
