/*
 * Contract that lists playback and recording devices, returns the default device for an
 * AudioDeviceTypes value, and declares Dispose.
 */
using System.Collections.Generic;

namespace PELVOVAN.Common
{
    public interface IAudioFactory
    {
        IEnumerable<IAudioDevice> GetPlaybackDevices();

        IEnumerable<IAudioDevice> GetRecordingDevices();

        IAudioDevice GetDefaultDevice(AudioDeviceTypes type);

        void Dispose();
    }
}
