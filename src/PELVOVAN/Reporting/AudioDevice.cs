using System;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// This class contains description of an audio device and access properties
  /// </summary>
  [Serializable]
  public class AudioDevice : IAudioEndpoint
  {
    /// <summary>
    /// Core lib device
    /// </summary>
    [NonSerialized]
    private readonly Internal.Core.AudioDeviceEx _device;

    /// <summary>
    /// Constructor
    /// </summary>
    public AudioDevice()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="device">Core lib device representation</param>
    internal AudioDevice(Internal.Core.AudioDeviceEx device)
    {
      // A null core device is rejected here, because every property dereferences it without a
      // check.
      if (null == device)
      {
        throw new PELVOVANInvalidArgumentException("Can not construct AudioDevice, argument is null",
          InvalidArgumentExceptionReasons.NullOrEmpty);
      }
      _device = device;
    }

    #region public properties

    /// <summary>
    /// Gets the friendly name of the device
    /// </summary>
    public string Name
    {
      // Instances built with the parameterless constructor, or after deserialization, have no core
      // device, so every property throws NullReferenceException on them.
      get
      {
        // for remote clients the device name is the remote device Id
        if (!string.IsNullOrEmpty(_device.RemoteClientDeviceId))
        {
          // An empty remote id falls back to the local device name.
          return _device.RemoteClientDeviceId;
        }
        return _device.Name;
      }
    }

    /// <summary>
    /// Gets textual description of this device.
    /// </summary>
    public string Description
    {
      get
      {
        return _device.Description;
      }
    }

    /// <summary>
    /// Gets audio format of the device
    /// </summary>
    public AudioFormat Format
    {
      get
      {
        // A new snapshot is built on every read, so changing the returned object does not affect
        // the device.
        var fmt = new AudioFormat();
        fmt.BitsPerSample = _device.BitsPerSample;
        fmt.Channels = _device.Channels;
        fmt.SamplesPerSecond = _device.SamplesPerSecond;
        return fmt;
      }
    }

    /// <summary>
    /// Gets or sets value indicating whether audio device is muted.
    /// </summary>
    protected virtual bool IsMuted
    {
      get
      {
        var value = _device.Mixer.Mute;

        // An unknown mute state is reported as unmuted.
        if (!value.HasValue)
        {
          PELVOVANContainer.CurrentLog.Debug("Indeterminate audio device mute state encountered. Assuming unmuted");
          return false;
        }

        PELVOVANContainer.CurrentLog.Debug(String.Format("Device mute state is {0}", value.Value));
        return value.Value;
      }
    }
    #endregion

    /// <summary>
    /// Returns internal device
    /// </summary>
    /// <returns>The core audio device.</returns>
    internal Internal.Core.AudioDeviceEx ToCoreAudioDevice()
    {
      return _device;
    }
  }
}
