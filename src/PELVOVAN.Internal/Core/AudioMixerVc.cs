/*
 * Gets and sets a remote device's volume over a virtual channel, choosing recording or playback
 * calls by device type. The channel opens in the constructor; if opening fails, the error is
 * logged and the proxy, id and type are left unset.
 */
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Core
{
  public sealed class AudioMixerVc
  {
    readonly string _id;
    readonly DeviceType _type;
    readonly VirtualChannelProxy _proxy;

    public AudioMixerVc(string id, DeviceType type)
    {
      PELVOVANContainer.CurrentLog.Debug(string.Format("Setting up virtual channel to talk to audio device {0}", id));
      _proxy = new VirtualChannelProxy();
      try
      {
        _proxy.Open();
        _id = id;
        _type = type;
      }
      catch (Exception error)
      {
        PELVOVANContainer.CurrentLog.Error("Failed to open link to audio render components", error);
        _proxy = null;
      }
    }

    public int Volume {
      get {
        switch (_type) {
        case DeviceType.AudioInput:
          return _proxy.GetRecordingVolume(_id);

        case DeviceType.AudioOutput:
          return _proxy.GetPlaybackVolume(_id);

        // Any type other than input or output reads as -1, which AudioMixer treats as no remote
        // volume; setting the volume for such a type throws.
        default:
          return -1;
        }
      }
      set {
        switch (_type) {
        case DeviceType.AudioInput:
          _proxy.SetRecordingVolume(_id, value);
          return;

        case DeviceType.AudioOutput:
          _proxy.SetPlaybackVolume(_id, value);
          return;

        default:
          throw new PELVOVANExceptionBase(string.Format("AudioMixerVc : SetVolume: Unknown device type ({0})", _type), null, true);
        }
      }
    }

    /// <summary>
    /// Always reports not muted, and assignments are ignored.
    /// </summary>
    public bool? Mute {
      get {
        return false;
      }
      set {
      }
    }

    public override string ToString() {
      return string.Format("Id: {0}, Type: {1}, Volume: {2}, Mute: {3}", _id, _type, Volume, Mute);
    }
  }
}
