/*
 * Holds a pointer to a native CAudioMixer together with a device name, and frees that native
 * object when disposed with true.
 */
using PELVOVAN.Common;
using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.MmWrapper
{ 
  [Serializable]
  public partial class AudioMixer : IAudioMixer, IDisposable
  {
    private unsafe CAudioMixer* _mixer;
    private string _name;

    /// <summary>
    /// Because the pointer is reset to null after delete, a second call finds null and does
    /// nothing.
    /// </summary>
    private unsafe void DestroyMixer() {
      CAudioMixer* mixer = _mixer;
      if (mixer != null)
      {
        Module1.delete((void*)mixer);
        _mixer = null;
      }
    }

    public virtual string DeviceName
    {
      get
      {
        return this._name;
      } 
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
      if (A_0)
      {
        DestroyMixer();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
