/*
 * Adapts an IAudioDevice into an AudioDevice, copying its identity, state and sample rate and
 * fixing the format at 16-bit mono. A non-empty RemoteClientDeviceId switches the device into a
 * remote mode: Name then reports that id, and Mixer builds an AudioMixer that also drives a
 * virtual-channel volume link. Wave-in index and DirectSound id lookups are forwarded to the
 * wrapped device, which a copy made by the second constructor shares with its source.
 */
using System;
using System.Management;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core {
    internal sealed class AudioDeviceEx : AudioDevice {
        private readonly IAudioDevice m_baseDevice;
        private string _remoteClientDeviceId;
        private string _wavePname;

        /// <summary>
        /// Input base devices become AudioInput, and every other type becomes AudioOutput.
        /// </summary>
        internal AudioDeviceEx(IAudioDevice baseDevice)
            : base(baseDevice.Type == AudioDeviceTypes.AudioInput ? DeviceType.AudioInput : DeviceType.AudioOutput) {
            m_baseDevice = baseDevice;

            _setWavePname(baseDevice.WavePname);
            BitsPerSample = 16;
            Channels = 1;
            SNR = 0;

            CalibrationSource = CalibrationSources.None;
            Description = baseDevice.Description;
            ID = baseDevice.Id;
            Name = baseDevice.Name;
            State = baseDevice.IsActive
                        ? global::NAudio.CoreAudioApi.DeviceState.Active
                        : global::NAudio.CoreAudioApi.DeviceState.Disabled;
            SamplesPerSecond = baseDevice.SamplingRate;

            // Starts empty, so Name and Mixer behave as for a local device until a remote id is
            // assigned.
            RemoteClientDeviceId = String.Empty;
        }

        internal AudioDeviceEx(AudioDeviceEx audioDevice)
            : base(audioDevice.DeviceType) {
            m_baseDevice = audioDevice.m_baseDevice;

            _setWavePname(audioDevice.WavePname);
            BitsPerSample = audioDevice.BitsPerSample;
            CalibrationSource = audioDevice.CalibrationSource;
            Channels = audioDevice.Channels;
            Description = audioDevice.Description;
            ID = audioDevice.ID;
            Name = audioDevice.Name;
            SNR = audioDevice.SNR;
            SamplesPerSecond = audioDevice.SamplesPerSecond;
            State = audioDevice.State;
            Volume = audioDevice.Volume;
            RemoteClientDeviceId = audioDevice.RemoteClientDeviceId;
        }

        /// <summary>
        /// Builds a device of unknown type that carries only a name and a description. The remote
        /// id stays null, which Name and Mixer treat the same as empty.
        /// </summary>
        internal AudioDeviceEx(string name, string description) : base(DeviceType.Unknown) {
            Name = name;
            Description = description;
        }

        public string RemoteClientDeviceId {
            get { return _remoteClientDeviceId; }
            set { _remoteClientDeviceId = value; }
        }

        /// <summary>
        /// Returns the same value for every device.
        /// </summary>
        public InputDeviceType Quality {
            get {
                return InputDeviceType.Microphone16kHz;
            }
        }

        public override string Name {
            get {
                if (!String.IsNullOrEmpty(RemoteClientDeviceId))
                {
                    return RemoteClientDeviceId;
                }

                return base.Name;
            }
            set {
                base.Name = value;
            }
        }

      public AudioMixer Mixer {
            get {
                // Without a remote id, the mixer controls only the wrapped device's local volume.
                if (string.IsNullOrEmpty(RemoteClientDeviceId))
                {
                  return new AudioMixer(m_baseDevice);
                }

                // The WMI query runs only when the OS version is 6.1, because && stops at the
                // first false test.
                bool isWin7 = (Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1) && _checkIfOS32BitsWin7();

                int localDeviceVolume = 50;
                if (!isWin7)
                {
                  //On Win7 32bits best localy volume is 50 for recordings
                  localDeviceVolume = 100;
                }

                //On Win8 and above we should have the correct local volume as 100
                int remoteDeviceVolume = DeviceType == DeviceType.AudioInput ? localDeviceVolume : 100;

                string mixerSetup = string.Format(@"Creating mixer for device {0}, type is {1},  remoteDeviceVolume {2}, isWin7 {3}", 
                  RemoteClientDeviceId, DeviceType.ToString(), remoteDeviceVolume, isWin7);
                PELVOVANContainer.CurrentLog.Info(mixerSetup);

                // An input device on a 32-bit 6.1 system passes 50, and input devices elsewhere
                // pass 100; output devices always pass 100. AudioMixer stores this value as the
                // local volume to restore before each remote volume change. A new mixer is built
                // on every read of this property.
                return new AudioMixer(m_baseDevice, RemoteClientDeviceId, remoteDeviceVolume);
            }
        }

        public string WavePname {
            get {
                return _wavePname;
            }
        }

        void _setWavePname(string wavePname) {
            _wavePname = wavePname;
        }

        public int GetWaveInIndex() {
            return m_baseDevice.GetWaveInIndex();
        }

        public Guid GetDirectSoundOutGuid() {
            return m_baseDevice.GetDirectSoundId();
        }

        /// <summary>
        /// Reads the first Win32_OperatingSystem object from WMI and reports whether its
        /// OSArchitecture text contains "32"; an empty result gives false.
        /// </summary>
        private static bool _checkIfOS32BitsWin7() 
        {
          using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
          {
            ManagementObjectCollection collection = searcher.Get();

            foreach (ManagementObject queryObj in collection)
            {
              return Convert.ToString(queryObj.GetPropertyValue("OSArchitecture")).Contains("32");
            }

            collection.Dispose();
          }

          return false;
        }
    }
}
