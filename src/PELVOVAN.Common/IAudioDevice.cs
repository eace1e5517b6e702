/*
 * Contract for one audio device, exposing identity strings, active state, sampling rate,
 * direction, a wave-in index, a DirectSound Guid and a mixer.
 */
using System;

namespace PELVOVAN.Common
{
    public interface IAudioDevice
    {
        string Id { get; }

        string WavePname { get; }

        string Name { get; }

        string Description { get; }

        bool IsActive { get; }

        int SamplingRate { get; }

        AudioDeviceTypes Type { get; }

        int GetWaveInIndex();

        Guid GetDirectSoundId();

        IAudioMixer GetMixer();
    }
}
