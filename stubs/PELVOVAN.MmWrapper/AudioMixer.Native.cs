// Stand-in for the native (C++/CLI, winmm mixer) half of PELVOVAN.MmWrapper.AudioMixer, which is
// lost: the mixer of a device has no native mixer behind it, its volume reads -1 (no mixer) and its
// mute state is unknown.
using System;
using System.Runtime.InteropServices;
using PELVOVAN.Common;

namespace PELVOVAN.MmWrapper
{
  public partial class AudioMixer
  {
    public AudioMixer(AudioDevice device)
    {
      _name = device.Name;
    }

    public virtual int Volume
    {
      get { return -1; }
      set { }
    }

    public virtual bool? Mute
    {
      get { return null; }
    }
  }

  /// <summary>
  /// The native mixer object (opaque).
  /// </summary>
  internal struct CAudioMixer
  {
  }

  /// <summary>
  /// The native heap of the lost C++ part.
  /// </summary>
  internal static class Module1
  {
    internal static unsafe void delete(void* pointer)
    {
      Marshal.FreeHGlobal((IntPtr)pointer);
    }
  }
}
