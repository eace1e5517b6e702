/*
 * Holds the descriptive and format settings of one audio device: its type, identity, state,
 * channel count, sample rate, bit depth, volume, SNR and calibration source. All of these are
 * plain settable properties except the device type, which is fixed at construction; ToString joins
 * most of them into one line for logging.
 */
using System;
using PELVOVAN.Internal.Common;
using NAudio.CoreAudioApi;

namespace PELVOVAN.Internal.Core {
    /// <summary>
    /// Candidate for primary interface to Audio Device
    /// </summary>
    [Serializable]
    public class AudioDevice {
        private DeviceType _deviceType;
        /// <summary>
        /// Creates an instance of Audio Device
        /// WARNING: Not recommended to be instantiated explicitly. Use the factory to enumerate devices
        /// </summary>
        /// <param name="deviceType"></param>
        public AudioDevice(DeviceType deviceType) {
            _setDeviceType(deviceType);
            // Volume and SNR start at -1 until a caller or subclass sets them; AudioDeviceEx, for
            // example, sets SNR to 0.
            Volume = -1;
            SNR = -1;
            CalibrationSource = CalibrationSources.None;
        }

        public String ID { get; set; }

        /// <summary>
        /// Virtual so AudioDeviceEx can report its remote client id instead of the stored name.
        /// </summary>
        public virtual String Name { get; set; }

        public String Description { get; set; }

        /// <summary>
        /// Read-only; it can be set only through the constructor.
        /// </summary>
        public DeviceType DeviceType {
            get { return _deviceType; }
        }

        private void _setDeviceType(DeviceType dtype) {
            _deviceType = dtype;
        }

        public DeviceState State { get; set; }

        public int Channels { get; set; }

        public int SamplesPerSecond { get; set; }

        public int BitsPerSample { get; set; }

        public int Volume { get; set; }

        public int SNR { get; set; }

        public CalibrationSources CalibrationSource { get; set; }

        public override string ToString() {
            // Channels and State are left out of the text.
            return string.Format("Name: {0}, " +
                                            "Description: {1}, " +
                                            "ID: {2}, " +
                                            "BitsPerSample: {3}, " +
                                            "SamplesPerSecond: {4}, " +
                                            "Volume: {5}, " +
                                            "SNR: {6}, " +
                                            "CalibSource: {7}",
                                                this.Name,
                                                this.Description,
                                                this.ID,
                                                this.BitsPerSample,
                                                this.SamplesPerSecond,
                                                this.Volume,
                                                this.SNR,
                                                this.CalibrationSource);
        }
    }
}
