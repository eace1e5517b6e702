using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using OBTAFEN.SpMikeCtrl;
using ReportingControlDevices.Interfaces;

namespace ReportingControlDevices
{
    /// <summary>
    /// Wraps the SpeechMike device control: its button events are raised as SpMikeButtonEvent, and
    /// the record and playback lights follow RecordingIndicator and PlaybackIndicator.
    /// </summary>
    public class SpeechMikeCtrl : ISpeechMikeCtrl
    {
        private const int RecordLed = 0;
        private const int PlaybackLed = 1;

        private SpeechMikeControl _control;
        private bool _recordingIndicator;
        private bool _playbackIndicator;

        /// <summary>
        /// Throws when the device control cannot be created or initialized (driver missing).
        /// </summary>
        public SpeechMikeCtrl()
        {
            _control = new SpeechMikeControl();
            _control.Initialize(false);
            _control.SpmEventButton += SpMikeSpmEventButton;
        }

        public event EventHandler<SpMikeButtonEventArgs> SpMikeButtonEvent;

        /// <summary>
        /// On: a second record or play press stops, and releases send nothing. Off: each press
        /// sends its own event and releasing play, wind or record sends Stop.
        /// </summary>
        public bool PlayAndRecordToggleModeOn { get; set; }

        public int NumberOfDevices
        {
            get { return _control[spmDeviceID.spmAllDevices]; }
        }

        public bool RecordingIndicator
        {
            get { return _recordingIndicator; }
            set
            {
                _recordingIndicator = value;
                SetLed(RecordLed, value);
            }
        }

        public bool PlaybackIndicator
        {
            get { return _playbackIndicator; }
            set
            {
                _playbackIndicator = value;
                SetLed(PlaybackLed, value);
            }
        }

        /// <summary>
        /// One line per device library found (the device control assembly), or a not-found line.
        /// </summary>
        public static string GetDeviceDllsString()
        {
            var sb = new StringBuilder();
            foreach (DllInfo dll in GetDeviceDlls())
            {
                sb.AppendFormat("{0} Folder={1} FileVersion={2} ProductVersion={3}", dll.FileName, dll.Folder, dll.FileVersion, dll.ProductVersion).AppendLine();
            }
            if (sb.Length == 0)
            {
                sb.Append("SpeechMike files not found");
            }
            return sb.ToString();
        }

        public static List<DllInfo> GetDeviceDlls()
        {
            var dlls = new List<DllInfo>();
            string location = typeof(SpeechMikeControl).Assembly.Location;
            if (!string.IsNullOrEmpty(location) && File.Exists(location))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(location);
                dlls.Add(new DllInfo(Path.GetDirectoryName(location), Path.GetFileName(location), versionInfo.FileVersion, versionInfo.ProductVersion));
            }
            return dlls;
        }

        /// <summary>
        /// The number of devices, then one line per device.
        /// </summary>
        public string GetDeviceDetailsString()
        {
            var sb = new StringBuilder();
            int count = NumberOfDevices;
            sb.AppendFormat("For {0} device(s)", count);
            for (int i = 0; i < count; i++)
            {
                CSpmDeviceInfo info = _control.get_DeviceInfo(i);
                sb.AppendLine().AppendFormat("{0}:DeviceTypeName={1} LFHNumber={2} InstanceID={3} SerialNumber={4} FirmwareVersion={5}", i, info.DeviceTypeName, info.LFHNumber, info.InstanceID, info.SerialNumber, info.FirmwareVersion);
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when every attached device names itself a SpeechMike; the names of the others are
        /// added to details.
        /// </summary>
        public bool AreZentevikDevicesCompliant(ref string details)
        {
            bool compliant = true;
            for (int i = 0; i < NumberOfDevices; i++)
            {
                string name = _control.get_DeviceInfo(i).DeviceTypeName ?? string.Empty;
                if (name.IndexOf("SpeechMike", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    compliant = false;
                    details += name + Environment.NewLine;
                }
            }
            return compliant;
        }

        /// <summary>
        /// Called by the device control for each button event.
        /// </summary>
        public void SpMikeSpmEventButton(int deviceId, spmControlDeviceEvent eventId)
        {
            SpMikeEventId? id = MapButton(eventId);
            EventHandler<SpMikeButtonEventArgs> handler = SpMikeButtonEvent;
            if (id.HasValue && handler != null)
            {
                handler(this, new SpMikeButtonEventArgs { EventId = id.Value });
            }
        }

        /// <summary>
        /// The event a button sends, or null when it sends none.
        /// </summary>
        internal SpMikeEventId? MapButton(spmControlDeviceEvent button)
        {
            switch (button)
            {
                case spmControlDeviceEvent.RecordPressed:
                    return PlayAndRecordToggleModeOn && _recordingIndicator ? SpMikeEventId.Stop : SpMikeEventId.Record;
                case spmControlDeviceEvent.PlayPressed:
                case spmControlDeviceEvent.PlayStopPressed:
                    return PlayAndRecordToggleModeOn && _playbackIndicator ? SpMikeEventId.Stop : SpMikeEventId.Play;
                case spmControlDeviceEvent.ForwardPressed:
                    return SpMikeEventId.FastForward;
                case spmControlDeviceEvent.RewindPressed:
                    return SpMikeEventId.FastRewind;
                case spmControlDeviceEvent.RecordReleased:
                case spmControlDeviceEvent.PlayReleased:
                case spmControlDeviceEvent.PlayStopReleased:
                case spmControlDeviceEvent.ForwardReleased:
                case spmControlDeviceEvent.RewindReleased:
                    if (PlayAndRecordToggleModeOn) { return null; }
                    return SpMikeEventId.Stop;
                case spmControlDeviceEvent.EolReleased:
                    return SpMikeEventId.EOL;
                case spmControlDeviceEvent.InsertPressed:
                    return SpMikeEventId.InsOvr;
                case spmControlDeviceEvent.F1Pressed:
                    return SpMikeEventId.F1;
                case spmControlDeviceEvent.F2Pressed:
                    return SpMikeEventId.F2;
                case spmControlDeviceEvent.F3Pressed:
                    return SpMikeEventId.F3;
                case spmControlDeviceEvent.F4Pressed:
                    return SpMikeEventId.F4;
                default:
                    return null;
            }
        }

        public void Dispose()
        {
            if (_control == null)
                return;

            try
            {
                _control.SpmEventButton -= SpMikeSpmEventButton;
                _control.Deactivate();
                _control.Deinitialize();
            }
            finally
            {
                _control = null;
            }
        }

        private void SetLed(int led, bool on)
        {
            for (int i = 0; i < NumberOfDevices; i++)
            {
                _control.SetLED(i, led, LedType.Steady, on ? LedState.On : LedState.Off);
            }
        }
    }
}
