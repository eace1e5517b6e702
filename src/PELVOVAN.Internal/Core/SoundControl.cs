/*
 * Keeps one process-wide record of the current audio input and playback output, chosen from the
 * recording and playback lists that a PelvovanCompliantAudioDevices object reports. The lazily
 * created singleton builds that list once, and if its Initialize throws, the list is dropped, so
 * every later call that goes through EnsureInitialized throws. Input is either a device, accepted
 * by SetAudioSource(AudioDeviceEx) after remote-session, membership and mute checks, or a file
 * path, accepted by the string overload; whichever succeeds leaves the other cleared. Lookups by
 * product name and description return new AudioDeviceEx wrappers, and Dispose releases the list
 * and clears the singleton so the next Instance access constructs a fresh one.
 */
namespace PELVOVAN.Internal.Core
{
    using PELVOVAN.Common;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Exceptions;
    using NAudio;
    using System;
    using System.Collections.Generic;
    using System.Windows;

    internal sealed partial class SoundControl : IDisposable
    {
        /// <summary>
        /// Read outside the lock in Instance; volatile keeps that unlocked read from using a stale
        /// cached value.
        /// </summary>
        private static volatile SoundControl instance;
        /// <summary>
        /// Null after a failed Initialize in the constructor or after Dispose; EnsureInitialized
        /// turns that null into an exception for the public methods that depend on it.
        /// </summary>
        private PelvovanCompliantAudioDevices compliantDevices;
        /// <summary>
        /// At most one of this and audioDevice is non-null: the device overload of SetAudioSource
        /// nulls this, and the file overload nulls audioDevice before checking the path.
        /// </summary>
        private AudioFileInfo audioSourceFile;
        private AudioDeviceEx audioDevice;
        /// <summary>
        /// Independent of the input fields and set only by SetPlaybackDevice, so it stays null
        /// until a playback device passes that method's checks.
        /// </summary>
        private AudioDeviceEx playbackDevice;
        /// <summary>
        /// Guards only singleton creation in Instance; no other member takes this lock.
        /// </summary>
        private static readonly object synObj = new object();

        /// <summary>
        /// Any exception from Initialize is logged and swallowed, so construction itself never
        /// fails on device enumeration; the list is disposed and nulled instead, and the failure
        /// surfaces later through EnsureInitialized.
        /// </summary>
        private SoundControl()
        {
            this.compliantDevices = new PelvovanCompliantAudioDevices();
            try
            {
                this.compliantDevices.Initialize();
            }
            catch
            {
                PELVOVANContainer.CurrentLog.Error(i("ATMAF4slvR8WoCIqtiQqx5t/G4ucFTUE5MfB1zAZZfzkv9yhSBJzWcoNRdXky6INm4359Yg6QBKnGQ=="));
                this.compliantDevices.Dispose();
                this.compliantDevices = null;
            }
        }

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static SoundControl Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (synObj)
                    {
                        if (instance == null)
                        {
                            instance = new SoundControl();
                        }
                    }
                }

                return instance;
            }
        }

        public bool IsFileAudioSource
        {
            get
            {
                return !(this.audioSourceFile == null);
            }
        }

        /// <summary>
        /// Throws when the input is a device or when nothing is set, so callers should test
        /// IsFileAudioSource first.
        /// </summary>
        public AudioFileInfo AudioSourceFile
        {
            get
            {
                if (!this.IsFileAudioSource)
                {
                    throw new PELVOVANInternalErrorException(i("ATMAF4slvR8WoCIqtiQqxyx7t/sEblPUwKOdocwsO5Qyyx4m//VRQTUA8zWU3j2g2Fu8FflySWQt0EFUkUkwsO5Qyyx4m//VRQTUA8zWUBwJRe/4t3yV5de+/iTxoU3Cr+9M="));
                }

                return this.audioSourceFile;
            }
        }

        /// <summary>
        /// Throws in two cases: the input is a file, or no input has been set at all.
        /// </summary>
        public AudioDeviceEx RecordingDevice
        {
            get
            {
                if (this.IsFileAudioSource)
                {
                    throw new PELVOVANInternalErrorException(i("ATMAF4slvR8WoCIqtiQqxyx7t/gSXGeg5LdL37tDX1UELH73/PlUuWJZEzB3ARMysvevhWVQRfRtAIWQVQ=="));
                }

                if (this.audioDevice == null)
                {
                    throw new PELVOVANInternalErrorException(i("ATMAF4slvR8WoCIqtiQqxyx7t/gSXGeg5LdL37tDX1UELGbOxKwROogZErmFlJxBhslCyhbl8mExoQ6AF6ow4Rk4"));
                }

                return this.audioDevice;
            }
        }

        /// <summary>
        /// Returns null until SetPlaybackDevice succeeds; unlike RecordingDevice it never throws.
        /// </summary>
        public AudioDeviceEx PlaybackDevice
        {
            get
            {
                return this.playbackDevice;
            }
        }

        /// <summary>
        /// Assigning false clears both input fields; assigning true changes nothing, so an input
        /// can only be chosen through SetAudioSource.
        /// </summary>
        public bool IsAudioInputSet
        {
            get
            {
                return this.audioDevice != null || this.audioSourceFile != null;
            }

            set
            {
                if (value == false)
                {
                    this.audioSourceFile = null;
                    this.audioDevice = null;
                }
            }
        }

        /// <summary>
        /// Every check runs before the fields are touched, so when any check throws, the previously
        /// chosen input stays in place.
        /// </summary>
        public void SetAudioSource(AudioDeviceEx device)
        {
            this.EnsureInitialized();

            var mixer = device.Mixer;
            PELVOVANContainer.CurrentLog.Info(string.Format(i("ATMAF4slvR8WoCIqtiQqxwU7srDwU8JUQMe22NZPZBSBldXAI0PKkrGte5daUJme5wJVHG/NGCNHELs/keqQ="), mixer));

            // The remote-session check applies only when the session is remote and the device list
            // reports no remote control type; the session is then accepted only if the environment
            // variable named by the i(...) call equals, ignoring case, the value from the second
            // i(...) call, otherwise an Error-reason exception is thrown.
            var isRemoteSession = SystemParameters.IsRemoteSession;
            if (isRemoteSession && compliantDevices.RemoteDeviceControlType == RemoteSessionType.None)
            {
                var pelvovanRemoteDesktopIgnoreThresholdValue = Environment.GetEnvironmentVariable(i("ATMAF4slvR8WoCIqtiQqx7m/XXXeeXXGPQ1cMDcolwVHq"));
                var isPelvovanRemoteDesktopEnvVariableSet = string.Equals(pelvovanRemoteDesktopIgnoreThresholdValue, i("ATMAF4slvR8WoCIqtiQqywVsULATQ2VyLWOYHXBN9sHXBN6i"), StringComparison.InvariantCultureIgnoreCase);
                if (isPelvovanRemoteDesktopEnvVariableSet)
                {
                    PELVOVANContainer.CurrentLog.Info(string.Format(i("ATMAF4slvR8WoCIqtiQqx5ulVcFILDnpuLJSGKVIHC+SgP1qKCPAyPmQtiZI6yYo21ZhW8S5C"), i("ATMAF4slvR8WoCIqtiQqx7m/XXXeeXXGPQ1cMDcolwVHq"), pelvovanRemoteDesktopIgnoreThresholdValue));
                }
                else
                {
                    throw new PELVOVANAudioSourceException(i("ATMAF4slvR8WoCIqtiQqx5bmHYZUwDeT3MGRYV0bS8e2N2YaqyPAyPmQti2rQoMsu2DLrfSxLi1/atrJqOhg="), PELVOVANAudioSourceException.AudioSourceExceptionReasons.Error);
                }
            }

            // Membership is decided by WavePname alone, so a device whose Name or Description
            // differs from the listed entry is still accepted if its WavePname matches.
            var compliantDevice = this.compliantDevices.RecordingDevices.Exists(matchDevice => matchDevice.WavePname == device.WavePname);
            if (!compliantDevice)
            {
                throw new PELVOVANAudioSourceException(string.Format(i("ATMAF4slvR8WoCIqtiQqxxXsoeAPmKTLBzg==z3RFi6i8GtToPwB22e228Wo8="), device.Name, device.Description), PELVOVANAudioSourceException.AudioSourceExceptionReasons.NotAvailable);
            }

            // Mute is nullable; null means the mute state is unknown and is treated as not muted.
            var isMuted = mixer.Mute;
            if (isMuted != null && (bool)isMuted)
            {
                var msg = string.Format(i("ATMAF4slvR8WoCIqtiQqxJjV6cAMsrzjmAYU55Rz/3UpuK4UlOuhzMlGBOeiCLi0xWBvVjZodJXaiNnxndspsO2o="), device.Name, device.Description);
                throw new PELVOVANAudioSourceException(msg, PELVOVANAudioSourceException.AudioSourceExceptionReasons.IsMuted);
            }

            // A device Volume of -1 leaves the mixer untouched; otherwise a differing level is
            // pushed to the mixer, e.g. mixer 40 and device 75 sets the mixer to 75, while device
            // -1 keeps 40.
            if (mixer.Volume != device.Volume && device.Volume != -1)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(i("ATMAF4slvR8WoCIqtiQqxxdze3C78OC53Q+chRF7b2Pm0a6APWmY2L9LM+Coe8GRbJdGTWpCulm0OsaJ9o0t314z2rFtMGo="), mixer.Volume, device.Volume));
                mixer.Volume = device.Volume;
                PELVOVANContainer.CurrentLog.Info(string.Format(i("ATMAF4slvR8WoCIqtiQqx5d2shhxHexnW/BOdEXzfQLbbT5GkaZTLedqA9VfUJ0SygVR+BGy"), mixer));
            }

            // Committing the device here also drops any file source chosen earlier.
            this.audioSourceFile = null;
            this.audioDevice = device;

            // The remote-client part of the log line is empty unless the device carries a
            // RemoteClientDeviceId.
            string remoteClientDetails = string.IsNullOrEmpty(this.audioDevice.RemoteClientDeviceId) ? string.Empty : string.Format(i("ATMAF4slvR8WoCIqtiQqx6cxSbpZ0ydbLk/+0Tl/7E/nolrOwyIUYBTu1CdtPuQCj8Ghi5iXSRnLp/4wmLSc="), this.audioDevice.RemoteClientDeviceId);
            PELVOVANContainer.CurrentLog.Info(string.Format(i("ATMAF4slvR8WoCIqtiQqx/jweZAygwLtr5vvl0gtN/HtRI4PtzsUp6Wxkgu1br22HVHzMhwhhmKRYfHt0GHux3S24o6I4ALWTcWIaU1AUKNRolLMOg=="), this.audioDevice.Name, this.audioDevice.Description, this.audioDevice.Volume, this.audioDevice.Mixer, remoteClientDetails));
        }

        /// <summary>
        /// Both inputs are cleared before the existence check, so a missing file leaves
        /// IsAudioInputSet false rather than keeping the old input. This overload does not call
        /// EnsureInitialized, so it works even when device enumeration failed.
        /// </summary>
        public void SetAudioSource(string sourceFilePath, InputDeviceType quality)
        {
            this.audioDevice = null;
            this.audioSourceFile = null;

            if (!System.IO.File.Exists(sourceFilePath))
            {
                var message = string.Format(i("ATMAF4slvR8WoCIqtiQqxxd272xsF7QQA3y3TfiXGfmePZ1NyNdYc/wD32Z1qN1Etonv3hFeetw=="), sourceFilePath);
                throw new PELVOVANAudioSourceException(message, PELVOVANAudioSourceException.AudioSourceExceptionReasons.NotAvailable);
            }

            // Only the path and quality are stored; the file is not opened or read here.
            this.audioSourceFile = new AudioFileInfo()
            {
                Path = sourceFilePath,
                Quality = quality,
            };
        }

        /// <summary>
        /// GetPlaybackDevice throws if the device list is unavailable; a device it cannot find
        /// leads to a plain Exception here, not a PELVOVANAudioSourceException.
        /// </summary>
        public void SetPlaybackDevice(string productName, string playbackInstanceId)
        {
            var playbackDevice = this.GetPlaybackDevice(productName, playbackInstanceId);
            if (playbackDevice == null)
            {
                throw new Exception(string.Format(i("ATMAF4slvR8WoCIqtiQqxzRd4ree7310cN/FTDvGStXcDmOWQoXMz4jMs4CvdB6FVEhusj5r4qRK/XVngxKlD5V40dTAZHNz4SA=="), productName, playbackInstanceId));
            }

            var mixer = playbackDevice.Mixer;
            // The exception filter lets the muted PELVOVANAudioSourceException thrown inside this
            // try pass straight out, while any other exception from reading the mixer goes to the
            // catch.
            try
            {
                if (mixer.Mute != null && (bool)mixer.Mute)
                {
                    var msg = string.Format(i("ATMAF4slvR8WoCIqtiQqxyecfWH4376bWgz03fRFpwtK8FwOZaWq4fFgJV0hLsxC1IAhgi/v2mJUCV1uhfFIY8ZQ="), productName, playbackInstanceId);
                    throw new PELVOVANAudioSourceException(msg, PELVOVANAudioSourceException.AudioSourceExceptionReasons.IsMuted);
                }
            }
            catch (Exception ex) when (!(ex is PELVOVANAudioSourceException))
            {
                /*
                 *  Bug-ID: RI4.1#41182
                 *  If user scews up his system and does not have Windows mixer at all then ignore and continue,
                 *  assuming we can play more SOUNDS and mute (real HW mixer) will be controlled through API calls.
                 */
                PELVOVANContainer.CurrentLog.Warn(i("ATMAF4slvR8WoCIqtiQqx5dqNnDqVBHKdsIo44W4k+H3HWi+1cGNdIcvEbYuXzL+WZ"), ex);
                // For SEHException or MmException the mute flag is read once more and a muted
                // device is still rejected; any other exception is only logged, and the device is
                // accepted.
                if ((ex is System.Runtime.InteropServices.SEHException) || (ex is MmException))
                {
                    if (mixer.Mute != null && mixer.Mute.Value)
                    {
                        var msg = string.Format(i("ATMAF4slvR8WoCIqtiQqxyecfWH4376bWgz03fRFpwtK8FwOZaWq4fFgJV0hLsxC1IAhgi/v2mJUCV1uhfFIY8ZQ="), productName, playbackInstanceId);
                        throw new PELVOVANAudioSourceException(msg, PELVOVANAudioSourceException.AudioSourceExceptionReasons.IsMuted);
                    }
                }
            }

            // Reached only when the device is not muted or its mute state could not be read.
            this.playbackDevice = playbackDevice;
        }

        /// <summary>
        /// Clears the static reference so Instance builds a new object next time; the input and
        /// playback fields on this object are left as they were.
        /// </summary>
        public void Dispose()
        {
            if (this.compliantDevices != null)
            {
                this.compliantDevices.Dispose();
                this.compliantDevices = null;
            }

            instance = null;
        }

        /// <summary>
        /// Any DeviceType other than AudioInput or AudioOutput throws ArgumentException.
        /// </summary>
        public IEnumerable<AudioDeviceEx> GetCompliantDevices(DeviceType deviceType)
        {
            this.EnsureInitialized();

            switch (deviceType)
            {
                case DeviceType.AudioInput:
                    return this.compliantDevices.RecordingDevices;
                case DeviceType.AudioOutput:
                    return this.compliantDevices.PlaybackDevices;
                default:
                    throw new ArgumentException(i("ATMAF4slvR8WoCIqtiQqxwNtsBWaXCLfQ8poy/fCbB9ce"));
            }
        }

        public AudioDeviceEx GetRecordingDevice(string productName, string instanceGuid)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(i("ATMAF4slvR8WoCIqtiQqx1ct3cMqSETbx4NX5WHBfuuBNii2vKWoZgiqYUX221Iqsk9cI77SF6/ZW48M5YWYo2wooD7edIA=="), productName, instanceGuid));

            this.EnsureInitialized();

            var searchedDeviceList = this.compliantDevices.RecordingDevices;
            // Under WTS remote control, productName is compared with RemoteClientDeviceId instead
            // of Name; instanceGuid is always compared with Description. Find returns the first
            // match, so duplicate entries resolve to the earliest one.
            var entry = (this.compliantDevices.RemoteDeviceControlType == RemoteSessionType.WTS) ? searchedDeviceList.Find(msg => msg.RemoteClientDeviceId == productName && msg.Description == instanceGuid) : searchedDeviceList.Find(device => device.Name == productName && device.Description == instanceGuid);
            if (entry == null)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(i("ATMAF4slvR8WoCIqtiQqx1ct3cMqSETbx4NX5WHBfuuBNiixOQzOwTYVjVOqbGtkfcgn1gHj0ng=="), productName, instanceGuid));

                return null;
            }

            // The caller gets a new wrapper built from the matched entry rather than the list
            // entry itself.
            return new AudioDeviceEx(entry);
        }

        public bool ValidateRecordingDevice(string productName, string instanceGuid)
        {
            // A miss is logged twice, once inside GetRecordingDevice and once here.
            AudioDeviceEx device = this.GetRecordingDevice(productName, instanceGuid);
            if (device == null)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(i("ATMAF4slvR8WoCIqtiQqx1ct3cMqSETbx4NX5WHBfuuBNiixOQzOwTYVjVOqbGtkfcgn1gHj0ng=="), productName, instanceGuid));
                return false;
            }

            return true;
        }

        public bool ValidatePlaybackDevice(string productName, string instanceGuid)
        {
            // Uses the same matching rules as GetPlaybackDevice, including the WTS switch to
            // RemoteClientDeviceId.
            AudioDeviceEx device = this.GetPlaybackDevice(productName, instanceGuid);
            if (device == null)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(i("ATMAF4slvR8WoCIqtiQqx1ct3cMqSETbx4NX5WGMjj3DguRMdAP0XxQt/GKVFlrkiFzx0=eAGNXLzte9uYu2A=="), productName, instanceGuid));
                return false;
            }

            return true;
        }

        public AudioDeviceEx GetPlaybackDevice(string productName, string instanceGuid)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(i("ATMAF4slvR8WoCIqtiQqx1ct3cMqSETbx4NX5WGMjj3DguRMdAP0XxQt/GKVFlrkiFzx0=eAGNXLzte9uYu2A=="), productName, instanceGuid));

            this.EnsureInitialized();

            var searchedDeviceList = this.compliantDevices.PlaybackDevices;
            // Same matching as GetRecordingDevice, applied to the playback list.
            var entry = (this.compliantDevices.RemoteDeviceControlType == RemoteSessionType.WTS) ? searchedDeviceList.Find(msg => msg.RemoteClientDeviceId == productName && msg.Description == instanceGuid) : searchedDeviceList.Find(device => device.Name == productName && device.Description == instanceGuid);
            if (entry == null)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(i("ATMAF4slvR8WoCIqtiQqx1ct3cMqSETbx4NX5WGMjj3DguRMdAP0XxQt/GKVFlrkiFzx0=eAGNXLzte9uYu2A=="), productName, instanceGuid));

                return null;
            }

            return new AudioDeviceEx(entry);
        }

        public AudioDeviceEx GetDefaultDevice(DeviceType deviceType)
        {
            this.EnsureInitialized();

            // The choice of default device is left entirely to the device list.
            return this.compliantDevices.GetDefaultDevice(deviceType);
        }

        public int GetWaveInIndex(AudioDeviceEx device)
        {
            this.EnsureInitialized();

            // The index comes from the device list, not from the device object itself.
            return this.compliantDevices.GetWaveInIndex(device);
        }

        public Guid GetDirectSoundOutGuid(AudioDeviceEx devcie)
        {
            this.EnsureInitialized();

            return this.compliantDevices.GetDirectSoundOutGuid(devcie);
        }

        /// <summary>
        /// Shared guard for the public methods that read the device list; it fails once the
        /// constructor dropped the list or Dispose released it.
        /// </summary>
        private void EnsureInitialized()
        {
            if (this.compliantDevices == null)
            {
                throw new PELVOVANInternalErrorException(i("ATMAF4slvR8WoCIqtiQqxxd4seQyXC/dmOY5vSAELYV2rPF/b5fJ5s61KCwWvicQCfhkXtBKDWCXCIk="));
            }
        }

        /// <summary>
        /// Holds the file path and quality captured when SetAudioSource(string, InputDeviceType)
        /// accepted the file.
        /// </summary>
        internal class AudioFileInfo
        {
            public string Path { get; set; }

            public InputDeviceType Quality { get; set; }
        }
    }
}
