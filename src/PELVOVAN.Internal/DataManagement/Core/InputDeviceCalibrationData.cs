using System;
using System.Xml.Serialization;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// The calibration of one input device for a user, as measured on a machine or terminal
    /// client.
    /// </summary>
    [Serializable]
    public class InputDeviceCalibrationData
    {
        /// <summary>
        /// The device measured; not stored (records are found again by DeviceName and Description).
        /// </summary>
        [XmlIgnore]
        public AudioDevice Device { get; set; }

        public string DeviceName { get; set; }

        public string Description { get; set; }

        public int SNR { get; set; }

        public int Volume { get; set; }

        public string MachineName { get; set; }

        public string WTSClientName { get; set; }

        public Guid UserGuid { get; set; }

        public string UserName { get; set; }
    }
}
