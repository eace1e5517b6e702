/*
 * Controls a device's volume through the mixer the device supplies, optionally paired with an
 * AudioMixerVc for a remote device. In remote mode, reads prefer the remote volume, and writes
 * first reset the local volume to the stored value and then set the remote one; in local mode,
 * both go straight to the device mixer. Local mixer failures are logged and give -1 on read, but
 * are rethrown as PELVOVANAudioSourceException on write. EnumerateMixers separately lists the
 * interface names of the system's mixers through the multimedia API.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common;
using NAudio;
using NAudio.Wave;
using PELVOVAN.Internal.Core.Exceptions;

namespace PELVOVAN.Internal.Core {
	public sealed class AudioMixer {
		const uint DrvQueryDeviceInterfaceSize = 2066;
		const uint DrvQueryDeviceInterface = 2065;

		readonly IAudioMixer cap_mixer;
		readonly AudioMixerVc cap_mixerVc;
		/// <summary>
		/// Assigned only by the remote constructor and read only when cap_mixerVc exists.
		/// </summary>
		readonly int cap_localDeviceVolume = -1;

		public AudioMixer(IAudioDevice device) {
			cap_mixer = device.GetMixer();
		}

		public AudioMixer(IAudioDevice device, string remoteDeviceId, int localDeviceVolume)
			: this(device)
		{
		  cap_mixerVc = new AudioMixerVc(remoteDeviceId, device.Type == AudioDeviceTypes.AudioInput ? DeviceType.AudioInput : DeviceType.AudioOutput);
          cap_localDeviceVolume = localDeviceVolume;
		}

		public int Volume {
			get {
				var vol = _getRemoteVolume();
				// A value of -1 means there is no remote link or the remote type is unknown. For
				// example, a remote volume of 70 returns 70, while no link returns the local mixer
				// volume.
				if (vol == -1) {
					vol = GetLocalVolume();
				}

				return vol;
			}
			set {
				if (cap_mixerVc != null) {
					//Restore default local volume to be able to set per Endpoint Session volume
					try {
						// A failure here only logs a warning, so the remote volume is still set.
						_setLocalVolume(cap_localDeviceVolume);
					}
					catch {
                        PELVOVANContainer.CurrentLog.Warn(string.Format("AudioDevice {0} does not support setting per Endpoint Session volume", DeviceName));
					}
					
					cap_mixerVc.Volume = value;
				    PELVOVANContainer.CurrentLog.Info(string.Format("VC set volume {0}", cap_mixerVc));
				}
				else {
					_setLocalVolume(value);
				}
			    // The volume logged is read back from the device, not the requested value.
			    PELVOVANContainer.CurrentLog.Info(string.Format("Volume is now: DeviceName = {0}, Mute = {1} ; Volume = {2}", cap_mixer.DeviceName, cap_mixer.Mute, GetLocalVolume()));
			}
		}

		public bool? Mute {
			get {
				return cap_mixer.Mute;
			}
		}

		public string DeviceName {
			get {
				return cap_mixer.DeviceName;
			}
		}

		public static IEnumerable<string> EnumerateMixers() {
			var deviceList = new List<string>();

			var numMixers = MixerInterop.mixerGetNumDevs();

			for (int mixerId = 0; mixerId < numMixers; mixerId++) {
				var mixerCaps = new MixerInterop.MIXERCAPS();
				var result = MixerInterop.mixerGetDevCaps(
					new IntPtr(mixerId),
					ref mixerCaps,
					Marshal.SizeOf(mixerCaps));

				int messageSize = 0;
				// Holds four bytes for the int written by the first message; that int becomes the
				// byte size of the buffer for the second message.
				var messageBuff = Marshal.AllocHGlobal(Marshal.SizeOf(messageSize));

				result = MixerInterop.mixerMessage(
					new IntPtr(mixerId),
					DrvQueryDeviceInterfaceSize,
					messageBuff,
					IntPtr.Zero);

				// On a failure the buffer is freed and this mixer is skipped, so the list can hold
				// fewer names than there are mixers.
				if (result != MmResult.NoError) {
                    PELVOVANContainer.CurrentLog.Error(String.Format(
						"Error getting device interface size for id {0}. Error is: {1}",
						mixerId,
						result.ToString()));
					
					Marshal.FreeHGlobal(messageBuff);
					continue;
				}

				messageSize = Marshal.ReadInt32(messageBuff);
				Marshal.FreeHGlobal(messageBuff);
				messageBuff = IntPtr.Zero;

				messageBuff = Marshal.AllocHGlobal(messageSize);

				result = MixerInterop.mixerMessage(
					new IntPtr(mixerId),
					DrvQueryDeviceInterface,
					messageBuff,
					new IntPtr(messageSize));

				if (result != MmResult.NoError) {
                    PELVOVANContainer.CurrentLog.Error(String.Format(
						"Error getting device interface size for id {0}. Error is: {1}",
						mixerId,
						result.ToString()));
					Marshal.FreeHGlobal(messageBuff);
					continue;
				}

				// The filled buffer is read as a null-terminated string in the platform's default
				// character set.
				var interfaceName = Marshal.PtrToStringAuto(messageBuff);
				deviceList.Add(interfaceName);

				Marshal.FreeHGlobal(messageBuff);
				messageBuff = IntPtr.Zero;
			}

			return deviceList;
		}

        /// <summary>
        /// Returns the device mixer volume, or -1 after logging when the read fails, whatever the
        /// exception type.
        /// </summary>
        public int GetLocalVolume()
        {
            var vol = -1;
            try
            {
                vol = cap_mixer.Volume;
                PELVOVANContainer.CurrentLog.Debug(string.Format("Local Volume {0}", vol));
            }
            catch (MmException error)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Unable to get mixer controls volume. Error: {0}", error.Result), error);
            }
            catch (PelvovanControlNotFoundException)
            {
                PELVOVANContainer.CurrentLog.Error("Device doesn't supply mixer controls for volume.");

            }
            catch (PelvovanDeviceNotFoundException)
            {
                PELVOVANContainer.CurrentLog.Error("Device unable to mix.");
            }
            catch (Exception error)
            {
                PELVOVANContainer.CurrentLog.Error("Error getting volume.", error);
            }

            return vol;
        }

		/// <summary>
		/// Builds the text by querying both mixers, so it triggers device reads and their logging.
		/// </summary>
		public override string ToString() {
			return string.Format("Local Volume settings: {0}; Remote Volume settings: {1}",
				_getLocalMixerVolumeSettings(),
				_getRemoteMixerVolumeSettings());
		}

		string _getLocalMixerVolumeSettings() {
			return string.Format("DeviceName = {0}, Mute = {1} ; Volume = {2}", 
				cap_mixer.DeviceName, cap_mixer.Mute, GetLocalVolume());
		}

		string _getRemoteMixerVolumeSettings() {
			if (cap_mixerVc == null) {
				return "Volume Control link isn't available.";
			}

			return string.Format("Mute = {0} ; Volume = {1}", cap_mixerVc.Mute, cap_mixerVc.Volume);
		}

		/// <summary>
		/// Returns -1 without a remote link; otherwise it returns whatever the link reports.
		/// </summary>
		int _getRemoteVolume() {
			var vol = -1;

            if (cap_mixerVc != null)
            {
				vol = cap_mixerVc.Volume;
                PELVOVANContainer.CurrentLog.Debug(string.Format("Remote Volume {0}", vol));
            }

            return vol;
		}

		/// <summary>
		/// Every failure, including one while reading the current volume for the log line, becomes
		/// a PELVOVANAudioSourceException. MmException and unknown errors map to Error, a missing
		/// control maps to NotSuitable, and a missing device maps to NotAvailable.
		/// </summary>
		void _setLocalVolume(int volume) {
			try {
				PELVOVANContainer.CurrentLog.Info(string.Format("AudioMixer mixer.Volume is {0}. Setting Volume to {1}", cap_mixer.Volume, volume));
				cap_mixer.Volume = volume;
			}
			catch (MmException error) {
                PELVOVANContainer.CurrentLog.Error(string.Format("Unable to set mixer control volume. Error: {0}", error.Result));
				throw new PELVOVANAudioSourceException("Mixer failed when trying to set volume", PELVOVANAudioSourceException.AudioSourceExceptionReasons.Error);
            }
            catch (PelvovanControlNotFoundException)
            {
                throw new PELVOVANAudioSourceException("Device doesn't supply mixer controls for volume.", PELVOVANAudioSourceException.AudioSourceExceptionReasons.NotSuitable);
            }
            catch (PelvovanDeviceNotFoundException)
            {
                throw new PELVOVANAudioSourceException("Device unable to mix.", PELVOVANAudioSourceException.AudioSourceExceptionReasons.NotAvailable);
            }
            catch (Exception error)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Error setting volume. Error: {0}", error.Message));
                throw new PELVOVANAudioSourceException("Error trying to set volume", PELVOVANAudioSourceException.AudioSourceExceptionReasons.Error);
            }
        }
    }
}
