using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// The input device calibrations of one user, kept in the local cache folder
    /// (one file per user name, one record per device and terminal client).
    /// </summary>
    public class UserAudioCalibration
    {
        private UserAudioCalibration(string userName, Guid userGuid, List<InputDeviceCalibrationData> devices)
        {
            UserName = userName;
            UserGuid = userGuid;
            Devices = devices;
        }

        public string UserName { get; }

        public Guid UserGuid { get; }

        public List<InputDeviceCalibrationData> Devices { get; }

        /// <summary>
        /// Loads the calibrations of a user; none stored gives an empty set.
        /// </summary>
        public static UserAudioCalibration Load(string userName, Guid userGuid)
        {
            var devices = new List<InputDeviceCalibrationData>();
            string fileName = GetFileName(userName);
            if (File.Exists(fileName))
            {
                using (var stream = File.OpenRead(fileName))
                {
                    devices = (List<InputDeviceCalibrationData>)Serializer.Deserialize(stream);
                }
            }
            return new UserAudioCalibration(userName, userGuid, devices);
        }

        /// <summary>
        /// Loads the calibrations of a user (same as <see cref="Load(string, Guid)"/>).
        /// </summary>
        public static UserAudioCalibration Load(Guid userGuid, string userName)
        {
            return Load(userName, userGuid);
        }

        /// <summary>
        /// Adds the record, replacing the one stored for the same device and terminal client.
        /// </summary>
        public void SetInputDeviceCalibrationData(InputDeviceCalibrationData record)
        {
            record.UserGuid = UserGuid;
            record.UserName = UserName;
            Devices.RemoveAll(d => d.DeviceName == record.DeviceName && d.Description == record.Description && d.WTSClientName == record.WTSClientName);
            Devices.Add(record);
        }

        /// <summary>
        /// Whether a record is stored for the device; an empty client name matches any client.
        /// </summary>
        public bool ContainsCalibrationData(AudioDevice device, string wtsClientName)
        {
            return GetInputDeviceCalibrationData(device, wtsClientName) != null;
        }

        /// <summary>
        /// The record stored for the device (an empty client name matches any client), or null.
        /// </summary>
        public InputDeviceCalibrationData GetInputDeviceCalibrationData(AudioDevice device, string wtsClientName)
        {
            return Devices.FirstOrDefault(d => d.DeviceName == device.Name && d.Description == device.Description
                && (string.IsNullOrEmpty(wtsClientName) || d.WTSClientName == wtsClientName));
        }

        /// <summary>
        /// Stores the calibrations under the given user name.
        /// </summary>
        public void Save(string userName)
        {
            string fileName = GetFileName(userName);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var stream = File.Create(fileName))
            {
                Serializer.Serialize(stream, Devices);
            }
        }

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<InputDeviceCalibrationData>));

        private static string GetFileName(string userName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                userName = userName.Replace(c, '_');
            }
            return Path.Combine(CommonConfiguration.LocalCachePath, "Calibration", userName + ".xml");
        }
    }
}
