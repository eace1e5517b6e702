// Stand-in for the native (C++/CLI, winmm) half of PELVOVAN.MmWrapper.AudioDevice, which is lost.
// There are no devices: no default device, no wave-in index, no DirectSound id.
using System;
using PELVOVAN.Common;

namespace PELVOVAN.MmWrapper
{
  public partial class AudioDevice
  {
    /// <summary>
    /// The default device of the type; null, as there are no devices.
    /// </summary>
    public static IAudioDevice GetDefaultDevice(AudioDeviceTypes type)
    {
      return null;
    }

    public virtual int GetWaveInIndex()
    {
      return -1;
    }

    public virtual Guid GetDirectSoundId()
    {
      return Guid.Empty;
    }
  }
}
