/*
 * Exposes an audio device's identity, name, description, activity flag, sampling rate and type as
 * read-only virtual properties backed by private fields. GetMixer builds an AudioMixer for this
 * device.
 */
using PELVOVAN.Common;
using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.MmWrapper
{
  [Serializable]
  public partial class AudioDevice : IAudioDevice
  {
    private AudioDeviceTypes _type;
    private string _id;
    private string _wavePname;
    private string _name;

    private string _description;

    private bool _isActive;
    private int _samplingRate;

    public virtual string Id
    {
      get
      {
        return this._id;
      }
    }

    public virtual string WavePname
    {
      get
      {
        return this._wavePname;
      }
    }

    public virtual string Name
    {
      get
      {
        return this._name;
      }
    }

    public virtual string Description
    {
      get
      {
        return this._description;
      }
    }

    public virtual bool IsActive
    {
      // The return value is marshaled as a single byte when the getter is called across a native
      // boundary.
      [return: MarshalAs(UnmanagedType.U1)] get
      {
        return this._isActive;
      }
    }

    public virtual int SamplingRate
    {
      get
      {
        return this._samplingRate;
      }
    }

    public virtual AudioDeviceTypes Type
    {
      get
      {
        return this._type;
      }
    }

    /// <summary>
    /// Each call creates a new AudioMixer. Since AudioMixer holds a native pointer and is
    /// IDisposable, the caller should dispose the result.
    /// </summary>
    public virtual IAudioMixer GetMixer()
    {
      IAudioMixer newMixer = new AudioMixer(this);
      return newMixer;
    }
  }
}
