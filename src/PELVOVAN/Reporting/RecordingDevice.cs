using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Reporting.MicrophoneCalibration;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Represents an audio recording device, allows control over its parameters.
    /// All the settings are read when the device is loaded. In case of calibration
    /// the audio device has to be created again in order to work with the latest settings.
    /// </summary>
    [Serializable]
    public class RecordingDevice : AudioDevice, ISerializable
    {
        /// <summary>
        /// Creates a new instance of <see cref="RecordingDevice"/>.
        /// </summary>
        public RecordingDevice()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="RecordingDevice"/>. For settings that don't support
        /// deep modification, it represents a device based on the provided values.
        /// </summary>
        /// <param name="name">
        /// System's registered name for the device. The name is case sensitive.
        /// </param>
        /// <param name="description">Device's description. It's case sensitive</param>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// Thrown when the audio device doesn't exist or is disabled.
        /// </exception>
        public RecordingDevice(string name, string description)
            : base(GetRecordingDevice(name, description))
        {
            // Preset values are looked up by the name passed in, not the resolved device name, so
            // spelling must match the preset key.
            StaticMicrophoneCalibrationValues micStaticCalibration = StaticMicrophoneCalibrationValues.Get(name);
            if (micStaticCalibration != null)
            {
                base.ToCoreAudioDevice().Volume = micStaticCalibration.Volume;
                base.ToCoreAudioDevice().SNR = micStaticCalibration.SNR;
                // Marks the values as presets, so later readers can tell them apart from wizard or
                // cached calibration.
                base.ToCoreAudioDevice().CalibrationSource = CalibrationSources.HardcodedCalibration;
            }
        }

        internal RecordingDevice(AudioDeviceEx device)
            : base(device)
        {
            // For a remote client device the preset is keyed by the remote client device id;
            // otherwise by the local name.
            StaticMicrophoneCalibrationValues micStaticCalibration = StaticMicrophoneCalibrationValues.Get(
                string.IsNullOrEmpty(device.RemoteClientDeviceId) ? device.Name : device.RemoteClientDeviceId);

            // Presets apply only to uncalibrated devices, so values already loaded from the local
            // cache or a wizard are never overwritten.
            if (micStaticCalibration != null && device.CalibrationSource == CalibrationSources.Uncalibrated)
            {
                base.ToCoreAudioDevice().Volume = micStaticCalibration.Volume;
                base.ToCoreAudioDevice().SNR = micStaticCalibration.SNR;
                base.ToCoreAudioDevice().CalibrationSource = CalibrationSources.HardcodedCalibration;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordingDevice"/> class.
        /// </summary>
        /// <param name="info">The serialization info object.</param>
        /// <param name="context">The streaming context object.</param>
        protected RecordingDevice(SerializationInfo info, StreamingContext context)
            : this ((string)info.GetValue(Constants.NAME, typeof(string)),
                (string)info.GetValue(Constants.DESCRIPTION, typeof(string)))
        {
            // Runs after the chained constructor, so serialized values replace any preset applied
            // there.
            this.ToCoreAudioDevice().Volume = (int)info.GetValue(Constants.VOLUME, typeof(int));
            this.ToCoreAudioDevice().SNR = (int)info.GetValue(Constants.SNR, typeof(int));
            ToCoreAudioDevice().CalibrationSource = CalibrationSources.StaticCalibration;

            var machine = (string)info.GetValue(Constants.MachineName, typeof(string));
            string wtsClientName = null;
            try
            {
                // Older or damaged data without the client name field is rejected here instead of
                // failing later with a null reference.
                wtsClientName = (string)info.GetValue(Constants.RemoteClientName, typeof(string));
            }
            catch (SerializationException)
            {
                throw new PELVOVANInternalErrorException("RecordingDevice data is corrupted.");
            }

            // With no remote session both machine and client name must match; inside a remote
            // session only the client name is compared, since the session host may differ.
            if (string.IsNullOrEmpty(WTSInfo.WTSClientName))
            {
                if (!machine.Equals(Environment.MachineName) || !wtsClientName.Equals(WTSInfo.WTSClientName))
                {
                    throw new PELVOVANAudioDeviceException(AudioDeviceExceptionReasons.CalibrationDataSetOnAnotherMachine,
                        (string)info.GetValue(Constants.NAME, typeof(string)),
                        (string)info.GetValue(Constants.DESCRIPTION, typeof(string)),
                        DeviceTypes.AudioInput,
                        wtsClientName);
                }
            }
            else
            {
                if (!wtsClientName.Equals(WTSInfo.WTSClientName))
                {
                    throw new PELVOVANAudioDeviceException(AudioDeviceExceptionReasons.CalibrationDataSetOnAnotherMachine,
                        (string)info.GetValue(Constants.NAME, typeof(string)),
                        (string)info.GetValue(Constants.DESCRIPTION, typeof(string)),
                        DeviceTypes.AudioInput,
                        wtsClientName);
                }
            }

            // Only logs that the serialized value overrides the preset; the preset itself is not
            // applied.
            var micStaticCalibration = StaticMicrophoneCalibrationValues.Get(ToCoreAudioDevice().Name);
            if (micStaticCalibration != null)
            {
                PELVOVANContainer.CurrentLog.Info(String.Format("{0} volume value was set to [{1}], which is overwritten by value [{2}] received from the backend.",
                    ToCoreAudioDevice().Name, micStaticCalibration.Volume, ToCoreAudioDevice().Volume));
            }
        }

        /// <summary>
        /// Gets the calibration type for the microphone.
        /// </summary>
        /// <value>Values between 0, 1, 2 or 3.</value>
        public int Calibration
        {
            get
            {
                // Numeric value of CalibrationSources, kept as int for the public API.
                return (int)ToCoreAudioDevice().CalibrationSource;
            }
        }

        /// <summary>
        /// Gets the volume. Range [0,100].
        /// </summary>
        /// <value>Valid values between 0 and 100.</value>
        public int Volume
        {
            get
            {
                return ToCoreAudioDevice().Volume;
            }
        }

        /// <summary>
        /// Gets the signal to noise ratio (SNR) of the microphone. Range [0,100].
        /// </summary>
        /// <value>Valid values between 0 and 100.</value>
        public int SNR
        {
            get
            {
                return ToCoreAudioDevice().SNR;
            }
        }

        /// <summary>
        /// Gets the mute state. <see langword="True"/> when sound is muted, 
        /// otherwise <see langword="False"/>.
        /// </summary>
        /// <value>
        /// When <see langword="True"/>, mutes the sound; 
        /// otherwise <see langword="False"/> is muted.
        /// </value>
        /// <remarks>Not supported in this version, set functionality doesn't work.</remarks>
        public bool Mute
        {
            get
            {
                return IsMuted;
            }
            set
            {
                throw new PELVOVANInternalErrorException(
                    "Setting the Mute property is not supported in this version.");
            }
        }

        /// <summary>
        /// Gets a list of devices that comply with PELVOVAN.
        /// </summary>
        /// <value>A list representing PELVOVAN-compliant recording devices; otherwise empty.</value>
        /// <exception cref="PELVOVANInternalErrorException">Thrown when an internal error occurs.</exception>
        public static IEnumerable<RecordingDevice> EnumerateCompliantDevices()
        {
            try
            {
                return SoundControl.Instance.GetCompliantDevices(DeviceType.AudioInput).
                    Select(device => new RecordingDevice(device));
            }
            catch (Exception exception)
            {
                PELVOVANContainer.CurrentLog.Error("EnumerateCompliantDevices failed with error:", exception);
                throw;
            }
        }

        /// <summary>
        /// Stores the standalone calibration data for the target recording device
        /// in a local cache folder at a location detected by PELVOVAN. It enables
        /// storing the microphone calibration data between sessions.
        /// </summary>
        /// <param name="recordingDevice">The recording device for which the data should be stored.</param>
        /// <param name="userName">The user name under which the calibration data should be stored.</param>
        /// <exception cref="PELVOVANInvalidArgumentException">
        /// Thrown when userName is null or empty or when recordingDevice is null.
        /// </exception>
        public static void StoreStandaloneCalibrationDataInLocalCache(RecordingDevice recordingDevice, string userName)
        {
            // Both arguments are checked together, so the message cannot say which one failed.
            if (string.IsNullOrEmpty(userName) || recordingDevice == null)
            {
                throw new PELVOVANInvalidArgumentException(
                    string.Format(
                        "StoreStandaloneCalibrationDataInLocalCache cannot be called with got invalid argument[UserName:{0}];[{1}].",
                        userName,
                        recordingDevice),
                    InvalidArgumentExceptionReasons.NullOrEmpty);
            }

            InputDeviceCalibrationData record = new InputDeviceCalibrationData();
            record.Device = recordingDevice.ToCoreAudioDevice();
            record.DeviceName = recordingDevice.Name;
            record.Description = recordingDevice.Description;
            record.SNR = recordingDevice.SNR;
            record.Volume = recordingDevice.Volume;
            record.MachineName = Environment.MachineName;
            record.WTSClientName = WTSInfo.WTSClientName;

            // The user calibration is loaded first so existing records for other devices are kept
            // when saving.
            UserAudioCalibration userCalibration = UserAudioCalibration.Load(userName, Guid.Empty);
            userCalibration.SetInputDeviceCalibrationData(record);

            // These are cleared after the record is added, which relies on the record being held
            // by reference inside userCalibration.
            record.UserGuid = Guid.Empty;
            record.UserName = string.Empty;
            userCalibration.Save(userName);
        }

        /// <summary>
        /// Retrieves the standalone calibration data from the local cache folder to
        /// a recording device with given parameters. 
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="recordingDeviceName">Name of the recording device.</param>
        /// <param name="deviceDescription">The device description.</param>
        /// <returns>
        /// RecordingDevice represented by given parameters with calibration source set to StandaloneCalibration.
        /// </returns>
        /// <exception cref="PELVOVANInvalidArgumentException">
        /// Thrown if device recording name is null or empty or if user name is null or empty.
        /// </exception>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// Thrown if standalone calibration data for given arguments do not exist.
        /// </exception>
        public static RecordingDevice RetrieveCalibrationDataFromLocalCache(string userName,
            string recordingDeviceName, string deviceDescription)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(recordingDeviceName))
            {
                throw new PELVOVANInvalidArgumentException(
                    string.Format(
                        "RetrieveCalibrationDataFromLocalCache got invalid argument User Name [{0}] or device name[{1}].",
                        userName,
                        recordingDeviceName),
                    InvalidArgumentExceptionReasons.NullOrEmpty);
            }

            try
            {
                UserAudioCalibration userCalibration = UserAudioCalibration.Load(userName, Guid.Empty);

                // Name and description are compared case sensitively and the first match wins.
                foreach (InputDeviceCalibrationData device in userCalibration.Devices)
                {
                    if (device.DeviceName == recordingDeviceName
                        && device.Description == deviceDescription)
                    {
                        // The device must still be present; a missing device throws NotAvailable
                        // even when cached data exists.
                        AudioDeviceEx deviceEx =
                            GetRecordingDevice(recordingDeviceName, deviceDescription);
                        deviceEx.SNR = device.SNR;
                        deviceEx.Volume = device.Volume;
                        deviceEx.CalibrationSource = CalibrationSources.StandaloneCalibration;

                        // CalibrationSource is already StandaloneCalibration, so the constructor
                        // will not replace these values with presets.
                        RecordingDevice recType = new RecordingDevice(deviceEx);
                        return recType;
                    }
                }

                // Thrown inside the try, so it is also logged by the catch below before reaching
                // the caller.
                throw new PELVOVANAudioDeviceException(
                    string.Format(
                    "Calibration data not found for user [{0}], recording device [{1}] with description [{2}].",
                    userName,
                    recordingDeviceName,
                    deviceDescription));
            }
            catch (Exception exception)
            {
                PELVOVANContainer.CurrentLog.Error("RetrieveCalibrationDataFromLocalCache failed with error:", exception);
                throw;
            }
        }

        /// <summary>
        /// Performs the PELVOVAN microphone calibration via calibration wizard.
        /// This method opens a calibration wizard workflow for calibrating 
        /// the provided recording device.
        /// </summary>
        /// <param name="recordingDevice">Name of the recording device.
        /// Cannot be null.</param>
        /// <returns>
        /// This method returns different values depending whether calibration was performed
        /// or not:
        /// - (1) MicrophoneCalibrationResult.Aborted
        /// - (2) MicrophoneCalibrationResult.Calibrated
        /// - (3) MicrophoneCalibrationResult.Failed from the setup form, failed from the setup code
        /// - (4) MicrophoneCalibrationResult.CanceledByUser
        /// </returns>
        public static MicrophoneCalibrationResult DoPELVOVANMicrophoneCalibration(RecordingDevice recordingDevice)
        {
            // Defaults the wizard UI to en_US.
            return DoPELVOVANMicrophoneCalibration(recordingDevice, UILanguages.en_US);
        }

        /// <summary>
        /// Performs the PELVOVAN microphone calibration via calibration wizard.
        /// This method opens a calibration wizard workflow for calibrating 
        /// the provided recording device.
        /// </summary>
        /// <param name="recordingDevice">Name of the recording device.
        /// Cannot be null.</param>
        /// <param name="uiLanguage">Language to be used in UI.
        /// The default is en-US.</param>
        /// <returns>
        /// This method returns different values depending whether calibration was performed
        /// or not:
        /// - (1) MicrophoneCalibrationResult.Aborted
        /// - (2) MicrophoneCalibrationResult.Calibrated
        /// - (3) MicrophoneCalibrationResult.Failed from the setup form, failed from the setup code
        /// - (4) MicrophoneCalibrationResult.CanceledByUser
        /// </returns>
        public static MicrophoneCalibrationResult DoPELVOVANMicrophoneCalibration(RecordingDevice recordingDevice, UILanguages uiLanguage)
        {
            try
            {
                PELVOVANContainer.CurrentLog.Info(
                    string.Format(
                    "DoPELVOVANMicrophoneCalibration with parameters: Name[{0}] Volume[{1}] SNR[{2}]",
                    recordingDevice.Name,
                    recordingDevice.Volume,
                    recordingDevice.SNR));

                AudioDeviceEx audioDevice = recordingDevice.ToCoreAudioDevice();

                int volume;
                int snr;
                // The public enum is converted to the internal one by member name, so both enums
                // must keep identical names or Enum.Parse throws.
                var calibrationResult = MicrophoneSetup.RunCalibrationWizard(audioDevice, out volume, out snr,
                    (PELVOVAN.Internal.Common.UILanguages)Enum.Parse(typeof(PELVOVAN.Internal.Common.UILanguages), uiLanguage.ToString()), null);

                // The wizard output is stored and marked StaticCalibration whatever the result,
                // including aborted or cancelled runs.
                audioDevice.Volume = volume;
                audioDevice.SNR = snr;
                audioDevice.CalibrationSource = CalibrationSources.StaticCalibration;

                switch (calibrationResult)
                {
                    case MicrophoneCalibration.MicrophoneCalibrationResult.Calibrated:
                        return MicrophoneCalibrationResult.Calibrated;

                    case MicrophoneCalibration.MicrophoneCalibrationResult.NotCalibrated:
                        return MicrophoneCalibrationResult.NotCalibrated;

                    case MicrophoneCalibration.MicrophoneCalibrationResult.Aborted:
                        return MicrophoneCalibrationResult.Aborted;

                    case MicrophoneCalibration.MicrophoneCalibrationResult.Failed:
                        return MicrophoneCalibrationResult.Failed;

                    case MicrophoneCalibration.MicrophoneCalibrationResult.Canceled:
                        return MicrophoneCalibrationResult.CanceledByUser;

                    case MicrophoneCalibration.MicrophoneCalibrationResult.ManuallySet:
                        return MicrophoneCalibrationResult.ManuallySet;

                    default:
                        PELVOVANContainer.CurrentLog.Warn(
                            String.Format("The calibration type [{0}] is not supported in the public API.",
                            calibrationResult));
                        // Unmapped internal values are cast by number, so the two enums must keep
                        // matching numeric values.
                        return (MicrophoneCalibrationResult)calibrationResult;
                }
            }
            catch (Exception exception)
            {
                PELVOVANContainer.CurrentLog.Error("DoPELVOVANMicrophoneCalibration failed with error:", exception);
                throw;
            }
        }

        /// <summary>
        /// Gets the microphone calibration settings from internal PELVOVAN settings store.
        /// This method is not calibrating the device, it will only read device settings from
        /// the the PELVOVAN settings store.
        /// </summary>
        /// <param name="recordingDevice">Name of the recording device.
        /// Cannot be null.</param>
        /// <returns>
        /// This method returns different values depending whether the settings are available
        /// or not.
        /// - (1) If static PELVOVAN values are present then microphone calibration is considered completed 
        /// and the relevant values are placed in the recording device. Calibration source will
        /// be MicrophoneCalibrationSource.StaticCalibration.
        /// - (2) If static PELVOVAN values are not retrieved, the settings are not applied. Consumer
        ///  will have to use calibration wizard to properly set calibration values.
        ///  The MicrophoneCalibrationResult.NotCalibrated will be returned.
        /// </returns>
        public static MicrophoneCalibrationResult GetPELVOVANRecommendedMicrophoneCalibration(RecordingDevice recordingDevice)
        {
            // recordingDevice is dereferenced here without a null check, so a null argument throws
            // NullReferenceException.
            PELVOVANContainer.CurrentLog.Info(String.Format(
                "GetPELVOVANMicrophoneCalibration with parameters: Name[{0}] Volume[{1}] SNR[{2}]",
                recordingDevice.Name,
                recordingDevice.Volume,
                recordingDevice.SNR));

            StaticMicrophoneCalibrationValues staticCalibration =
                StaticMicrophoneCalibrationValues.Get(recordingDevice.Name);

            if (staticCalibration != null)
            {
                var device = recordingDevice.ToCoreAudioDevice();
                device.Volume = staticCalibration.Volume;
                device.SNR = staticCalibration.SNR;
                // The preset supplies its own calibration source number, which is cast directly to
                // CalibrationSources.
                device.CalibrationSource = (CalibrationSources)staticCalibration.Calibration;
                return MicrophoneCalibrationResult.RecommendedSetting;
            }

            // The device is left unchanged when no preset exists for its name.
            return MicrophoneCalibrationResult.RecommendedSettingNotAvailable;
        }

        /// <summary>
        /// Checks if a device is enabled. Throws an exception if the device is not enabled.
        /// </summary>
        /// <param name="name">
        /// System's registered name for the device. Name is case sensitive.
        /// </param>
        /// <param name="description">Device's description. It's case sensitive.</param>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// Thrown when the device is not enabled.
        /// </exception>
        public static void ValidateRecordingDevice(string name, string description)
        {
            if (!SoundControl.Instance.ValidateRecordingDevice(name, description))
            {
                throw new PELVOVANAudioDeviceException(
                        AudioDeviceExceptionReasons.NotAvailable,
                        name,
                        description,
                        DeviceTypes.AudioInput);
            }
        }

        /// <summary>
        /// Populates a <see langword="SerializationInfo" /> with the data needed to serialize 
        /// the target object.
        /// </summary>
        /// <param name="info">The serialization info object.</param>
        /// <param name="context">The streaming context object.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(Constants.VOLUME, this.Volume);
            info.AddValue(Constants.SNR, this.SNR);
            info.AddValue(Constants.NAME, this.Name);
            info.AddValue(Constants.DESCRIPTION, this.Description);
            info.AddValue(Constants.FORMAT, this.Format);
            // Machine and client name are written so the deserializing constructor can refuse data
            // from another machine.
            info.AddValue(Constants.MachineName, Environment.MachineName);
            info.AddValue(Constants.CALIBRATION, this.Calibration);
            // Must always be written; deserialization treats its absence as corrupt data.
            info.AddValue(Constants.RemoteClientName, WTSInfo.WTSClientName);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("RecordingDevice with Calibration:[{0}] Volume:[{1}] SNR:[{2}]  Mute:[{3}]",
                this.Calibration, this.Volume, this.SNR, this.Mute);
        }

        /// <summary>
        /// Overwrites calibration with fixed values, marked as StaticCalibration.
        /// </summary>
        internal void SetTestCalibrationData()
        {
            ToCoreAudioDevice().CalibrationSource = CalibrationSources.StaticCalibration;
            ToCoreAudioDevice().Volume = 18;
            ToCoreAudioDevice().SNR = 40;

            PELVOVANContainer.CurrentLog.Info(string.Format(
                "Set test calibration data for device:[Name:{0}] [Description:{1}] SNR:[{2}] Volume:[{3}]",
                Name, Description, Volume, SNR));
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        /// <exception cref="PELVOVANAudioDeviceException">
        /// No Recording Device with the given name found on the system, or the the properties
        /// of the device with the given name don't match the specified description.
        /// </exception>
        private static AudioDeviceEx GetRecordingDevice(string name, string description)
        {
            // A null result is turned into NotAvailable so callers never receive a null device.
            var device = SoundControl.Instance.GetRecordingDevice(name, description);

            if (device == null)
            {
                throw new PELVOVANAudioDeviceException(
                        AudioDeviceExceptionReasons.NotAvailable,
                        name,
                        description,
                        DeviceTypes.AudioInput);
            }

            return device;
        }
    }
}
