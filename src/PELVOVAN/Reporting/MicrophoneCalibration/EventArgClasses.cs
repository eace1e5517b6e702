using System;
using System.Linq;

namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    /// <summary>
    /// This event args class supplies information in the event the Calibration gets an error.
    /// </summary>
    public class CalibrationErrorEventArgs : EventArgs
    {
        private CalibrationErrors error;

        /// <summary>
        /// Gets and sets the error which has occurred.
        /// </summary>
        public CalibrationErrors Error
        {
            get { return error; }
            set { error = value; }
        }
    }

    /// <summary>
    /// This event args class supplies information when the Calibration finishes.
    /// </summary>
    public class CalibrationFinishedEventArgs : EventArgs
    {
        CalibrationFinishStates finishState;
        /// <summary>
        /// What should be the state of the calibration on finish?
        /// Calibration could be stopped or successfully completed.
        /// </summary>
        public CalibrationFinishStates FinishState
        {
            get { return finishState; }
            set { finishState = value; }
        }
    }

    /// <summary>
    /// Volume, SNR and Calibration should be set and saved to profile 
    /// on some kind of devises.
    /// </summary>
    internal class StaticMicrophoneCalibrationValues
    {
        public StaticMicrophoneCalibrationValues()
        { 
        }

        private int volume;

        /// <summary>
        /// Volume that should be set to the device.
        /// </summary>
        public int Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        private int snr;

        /// <summary>
        /// SNR OR SignalGain that should be set to the device.
        /// </summary>
        public int SNR
        {
            get { return snr; }
            set { snr = value; }
        }

        private int calibration;

        /// <summary>
        ///  Calibration type that should be set to the device.
        /// </summary>
        public int Calibration
        {
            get { return calibration; }
            set { calibration = value; }
        }

        /// <summary>
        /// Returns StaticMicrophoneCalibrationValues based on device id.
        /// </summary>
        public static StaticMicrophoneCalibrationValues Get(string devId)
        {
            // Matching uses a substring test on the device id, so the GUID may appear anywhere in
            // it; a null id throws.
            if (devId.Contains(@"{F3E53EBB-D1A4-4f02-9E9B-C3DBC7ECCF96}") ||    // "Zentevik SpeechMike Pro Recorder Driver"		 
                devId.Contains(@"{B78E102B-3821-4b40-A7CD-A98F931B8D06}") ||    // "Zentevik SpeechMike Pro USB Device"			
                devId.Contains(@"{3A43E4FF-9D45-402E-AAE9-4332755F8C14}")    // "Zentevik SpeechMike Pro Recorder Driver"												
                )
            {
                StaticMicrophoneCalibrationValues v = new StaticMicrophoneCalibrationValues();
                v.SNR = 40;
                v.Volume = 15;
                v.Calibration = 2;
                return v;
            }

            // This device gets the same values as the group above.
            if (devId.Contains(@"{A9AA8478-3238-4741-94D7-D3F60C6B0F8B}"))    // "Zentevik SpeechMike Recorder Driver"
            {
                StaticMicrophoneCalibrationValues v = new StaticMicrophoneCalibrationValues();
                v.SNR = 40;
                v.Volume = 15;
                v.Calibration = 2;
                return v;
            }

            // A null result means the device has no fixed values, so callers must handle it.
            return null;
        }
    }
}
