// Stand-in for the native (C++/CLI, winmm mixer and device) half of PELVOVAN.MmWrapper.AudioFactory,
// which is lost. It reports no audio devices. It is compiled into PELVOVAN.MmWrapper together with
// the managed half in src/PELVOVAN.MmWrapper (a partial class cannot span assemblies).
using System.Collections.Generic;
using PELVOVAN.Common;

namespace PELVOVAN.MmWrapper
{
  public partial class AudioFactory
  {
    /// <summary>
    /// Creates the factory; the log receives the messages of the audio layer.
    /// </summary>
    public AudioFactory(IPelvovanLog logger)
    {
      _logger = logger;
      _logger?.Info("Audio factory stand-in: no native audio layer, no audio devices.");
    }

    public virtual IEnumerable<IAudioDevice> GetPlaybackDevices()
    {
      return new List<IAudioDevice>();
    }

    public virtual IEnumerable<IAudioDevice> GetRecordingDevices()
    {
      return new List<IAudioDevice>();
    }

    private void DestroyFactory()
    {
      if (_logGCH.IsAllocated)
      {
        _logGCH.Free();
      }

      _logger = null;
    }
  }
}
